/*
 * Tests MyTabControl through a subclass that calls the control's protected mouse raisers directly
 * and renders it with DrawToBitmap. Each test then checks pixel colours, page positions and
 * selection state. Expected positions come from helpers that rebuild the layout the assertions
 * rely on. Headers start at x 5 and run one after another, each as wide as its measured text plus
 * 10, plus 8 + icon width + 2 when an icon is set. Card height is the font's measured height plus
 * 5, raised to the next odd number. Parallel runs are disabled for the assembly because several
 * tests show real forms, pump the message loop and, in one case, read the screen.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UR.Tests
{
    /// <summary>
    /// The control as a hosting program drives it: the mouse comes in through the control's own
    /// event raisers, and the paint through DrawToBitmap.
    /// </summary>
    public class TestTabControl : MyTabControl
    {
        /// <summary>
        /// Counts SelectedIndexChanged raisings, so tests can assert that a click selects exactly
        /// once and that a selection made in code raises nothing.
        /// </summary>
        public int m_nChanged = 0;

        public TestTabControl()
        {
            this.SelectedIndexChanged += delegate { m_nChanged++; };
        }

        /// <summary>
        /// Coordinates are in the control's client space; no window or real pointer is needed.
        /// </summary>
        public void ClickAt(int x, int y)
        {
            this.OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        public void MoveTo(int x, int y)
        {
            this.OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
        }

        /// <summary>
        /// Several tests call this only for its side effect. SelectedTabIsNullUntilAPageIsSelected
        /// shows that the first paint is what selects page 0.
        /// </summary>
        public Bitmap PaintToBitmap()
        {
            Bitmap bmp = new Bitmap(this.Width, this.Height);
            this.DrawToBitmap(bmp, new Rectangle(0, 0, this.Width, this.Height));
            return bmp;
        }

        /// <summary>The forward arrow panel is the first child that is no page, the back one the second.</summary>
        public Panel Arrow(bool bForward)
        {
            // If a non-page child is not a Panel, Cast throws; if fewer than two non-page children
            // exist, ElementAt throws.
            return this.Controls.Cast<Control>().Where(c => !(c is MyTabPage)).Cast<Panel>().ElementAt(bForward ? 0 : 1);
        }
    }

    /// <summary>
    /// Every test builds a fresh control, so no state carries over between tests.
    /// </summary>
    public class MyTabControlTests
    {
        /// <summary>
        /// Used both as the control's CardFont in Make and by the measuring helpers, so the
        /// expected header positions match what the control lays out.
        /// </summary>
        static readonly Font s_font = new Font(FontFamily.GenericSansSerif, 9);
        /// <summary>
        /// The colour sampled on an arrow while it can still scroll; a grey arrow means it cannot.
        /// </summary>
        static readonly Color s_colArrow = Color.FromArgb(194, 203, 166);

        /// <summary>
        /// Height is fixed at 200. Pages are titled "Page 1" onward, named "p1" onward and added
        /// through Controls, not TabPages. Nothing is laid out until the first paint.
        /// </summary>
        static TestTabControl Make(int nWidth, int nPages)
        {
            TestTabControl tabs = new TestTabControl();
            tabs.Size = new Size(nWidth, 200);
            tabs.CardFont = s_font;
            for (int i = 1; i <= nPages; i++)
            {
                MyTabPage page = new MyTabPage("Page " + i);
                page.Name = "p" + i;
                tabs.Controls.Add(page);
            }
            return tabs;
        }

        /// <summary>
        /// A single solid colour, so the first pixel found with that colour marks the icon's left
        /// edge.
        /// </summary>
        static Bitmap Icon(Color col)
        {
            Bitmap bmp = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(col);
            }
            return bmp;
        }

        /// <summary>A header's width as the control lays it out: text, 10 pixels, and the icon's share.</summary>
        static int HeaderWidth(MyTabPage page, Font font)
        {
            using (Bitmap bmp = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                // Example: text measuring 40.7 truncates to 40; a 16-pixel icon adds 8 + 16 + 2 =
                // 26, giving 40 + 26 + 10 = 76.
                int nIcon = page.IconImg == null ? 0 : 8 + page.IconImg.Width + 2;
                return (int)g.MeasureString(page.Text, font).Width + nIcon + 10;
            }
        }

        /// <summary>Where header nIndex starts when nothing is scrolled.</summary>
        static int HeaderLeft(MyTabControl tabs, int nIndex)
        {
            // A 5-pixel margin plus the widths of all earlier headers; with widths 60 and 70,
            // header 2 starts at 135. An index equal to the page count gives the point just past
            // the last header.
            return 5 + tabs.TabPages.Take(nIndex).Sum(p => HeaderWidth(p, s_font));
        }

        static int HeaderMiddle(MyTabControl tabs, int nIndex)
        {
            return HeaderLeft(tabs, nIndex) + HeaderWidth(tabs.TabPages[nIndex], s_font) / 2;
        }

        static int CardHeight(Font font)
        {
            using (Bitmap bmp = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                int nHeight = (int)g.MeasureString("0", font).Height + 5;
                // Forces an odd height: 14.6 truncates to 14, plus 5 gives 19, which stays; 15
                // plus 5 gives 20, which becomes 21.
                return nHeight % 2 == 0 ? nHeight + 1 : nHeight;
            }
        }

        static bool Same(Color col, Color colExpected)
        {
            // Compares ARGB values because Color equality also compares the colour's name, so
            // Color.Red would not equal the same pixel read back from a bitmap.
            return col.ToArgb() == colExpected.ToArgb();
        }

        static Color ArrowColor(TestTabControl tabs, bool bForward)
        {
            Panel pnl = tabs.Arrow(bForward);
            // The arrow panel is a child, so its bounds are already in the control's client space,
            // the same space the bitmap uses.
            return tabs.PaintToBitmap().GetPixel(pnl.Left + 2, pnl.Top + 2);
        }

        static void RaiseOn(Control ctl, string sMethod, EventArgs e)
        {
            // The arrow panels are plain Panels, so their protected raisers are reached through
            // reflection. A misspelt method name makes GetMethod return null and Invoke throw.
            typeof(Control).GetMethod(sMethod, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ctl, new object[] { e });
        }

        static void ClickArrow(TestTabControl tabs, bool bForward)
        {
            RaiseOn(tabs.Arrow(bForward), "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0));
        }

        /// <summary>Shows the control in a form and lets its paint messages through.</summary>
        static Form Show(Control ctl)
        {
            // The form's client area is exactly the control's size, and the caller disposes the
            // form.
            Form form = new Form();
            form.ClientSize = ctl.Size;
            form.Controls.Add(ctl);
            form.Show();
            Pump();
            return form;
        }

        static void Pump()
        {
            // About 200 milliseconds of DoEvents rounds, so queued paint and layout messages are
            // handled before the next assertion.
            for (int i = 0; i < 10; i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void PagesAddedAsControlsGetAHeaderEachWithTextAndIcon()
        {
            TestTabControl tabs = Make(400, 3);
            MyTabPage page0 = tabs.TabPages[0];
            page0.IconImg = Icon(Color.Red);
            // The cast reads the base Control.TabIndex. The asserts at the end show that setting
            // the page's own TabIndex to 7 leaves this base value unchanged.
            int nControlTabIndex = ((Control)page0).TabIndex;
            page0.TabIndex = 7;

            Bitmap bmp = tabs.PaintToBitmap();
            int nHeight = CardHeight(s_font);
            // Half the card height gives a row that passes through both the icon and the header
            // text.
            int nRow = nHeight / 2;
            Assert.Equal(3, tabs.TabCount);
            Assert.Equal(0, tabs.SelectedIndex);
            Assert.Equal(0, tabs.m_nChanged);
            // The icon after an 8 pixel margin, then the text after a 2 pixel gap.
            int nIconX = Enumerable.Range(0, 100).First(x => Same(bmp.GetPixel(x, nRow), Color.Red));
            Assert.Equal(5 + 8, nIconX);
            int nRight = HeaderLeft(tabs, 1);
            // Past the icon's 16 pixels and the 2-pixel gap, some pixel before the next header
            // must be dark, which is the text.
            Assert.Contains(Enumerable.Range(nIconX + 18, nRight - nIconX - 18), x => bmp.GetPixel(x, nRow).GetBrightness() < 0.3);
            // The selected header's top row is green and the unselected ones ControlDark. Past the
            // last header only the background shows.
            Assert.True(Same(bmp.GetPixel(HeaderMiddle(tabs, 0), 0), Color.Green));
            Assert.True(Same(bmp.GetPixel(HeaderMiddle(tabs, 1), 0), SystemColors.ControlDark));
            Assert.True(Same(bmp.GetPixel(HeaderMiddle(tabs, 2), 0), SystemColors.ControlDark));
            Assert.True(Same(bmp.GetPixel(HeaderLeft(tabs, 3) + 5, nRow), SystemColors.Control));
            // Every page sits at x 5, 8 pixels below the header strip.
            Assert.All(tabs.TabPages, p => Assert.Equal(new Point(5, nHeight + 8), p.Location));
            Assert.Equal(0, tabs.Controls.GetChildIndex(page0));
            Assert.Equal(7, page0.TabIndex);
            Assert.Equal(nControlTabIndex, ((Control)page0).TabIndex);
        }

        [Fact]
        public void PagesAddedThroughTabPagesGetOneHeaderEach()
        {
            TestTabControl tabs = Make(400, 0);
            tabs.TabPages.Add(new MyTabPage("A") { Name = "a" });
            tabs.TabPages.Add(new MyTabPage("B") { Name = "b" });
            MyTabPage pageBoth = new MyTabPage("C");
            tabs.Controls.Add(pageBoth);
            // A page added both through Controls and through TabPages must still produce one
            // header, with no fourth header after the third.
            tabs.TabPages.Add(pageBoth);
            Bitmap bmp = tabs.PaintToBitmap();

            Assert.Equal(3, tabs.TabCount);
            Assert.Same(tabs, tabs.TabPages[1].Parent);
            Assert.True(Same(bmp.GetPixel(HeaderLeft(tabs, 3) + 5, 10), SystemColors.Control));
            tabs.ClickAt(HeaderMiddle(tabs, 1), 10);
            Assert.Equal(1, tabs.SelectedIndex);
        }

        [Fact]
        public void RemovedPagesLeaveNoHeaderBehind()
        {
            // At width 250, six headers overflow, so the forward arrow starts with a non-empty
            // size.
            TestTabControl tabs = Make(250, 6);
            tabs.PaintToBitmap();
            Panel pnlForward = tabs.Arrow(true);
            Point ptArrow = new Point(pnlForward.Left + 2, pnlForward.Top + 2);
            int xRemoved = HeaderMiddle(tabs, 4);
            Assert.NotEqual(Size.Empty, pnlForward.Size);

            // Removing from the highest index down keeps each TabPages[i] pointing at a remaining
            // page while the list shrinks.
            for (int i = 5; i >= 3; i--)
            {
                tabs.Controls.Remove(tabs.TabPages[i]);
            }
            Bitmap bmp = tabs.PaintToBitmap();
            Assert.Equal(3, tabs.TabCount);
            Assert.Equal(Size.Empty, pnlForward.Size);
            Assert.Equal(Size.Empty, tabs.Arrow(false).Size);
            Assert.True(Same(bmp.GetPixel(ptArrow.X, ptArrow.Y), SystemColors.Control));
            // Clicking where header 4 used to be must select nothing.
            tabs.ClickAt(xRemoved, 10);
            Assert.Equal(0, tabs.SelectedIndex);
        }

        [Fact]
        public void ClickOnAHeaderSelectsItsPageOnce()
        {
            TestTabControl tabs = Make(400, 3);
            tabs.PaintToBitmap();

            // These three clicks change nothing: a click below the header strip, a click on the
            // already selected header, and a click past the last header.
            tabs.ClickAt(HeaderMiddle(tabs, 1), 120);
            tabs.ClickAt(HeaderMiddle(tabs, 0), 10);
            tabs.ClickAt(HeaderLeft(tabs, 3) + 10, 10);
            Assert.Equal(0, tabs.SelectedIndex);
            Assert.Equal(0, tabs.m_nChanged);

            tabs.ClickAt(HeaderMiddle(tabs, 2), 10);
            Assert.Equal(2, tabs.SelectedIndex);
            Assert.Equal(1, tabs.m_nChanged);
            Assert.Same(tabs.TabPages[2], tabs.SelectedTab);
            // Selecting a page brings it to child index 0, and its header's top row turns green.
            Assert.Equal(0, tabs.Controls.GetChildIndex(tabs.TabPages[2]));
            Assert.True(Same(tabs.PaintToBitmap().GetPixel(HeaderMiddle(tabs, 2), 0), Color.Green));
        }

        [Fact]
        public void HoverHighlightsAHeaderUntilThePointerLeavesIt()
        {
            TestTabControl tabs = Make(250, 6);
            tabs.PaintToBitmap();
            int x = HeaderMiddle(tabs, 1);
            Panel pnlForward = tabs.Arrow(true);
            // Three ways the highlight must end: a mouse-leave event, moving to row 1 of the same
            // column, and moving onto the forward arrow.
            Action[] aLeave =
            {
                () => RaiseOn(tabs, "OnMouseLeave", EventArgs.Empty),
                () => tabs.MoveTo(x, 1),
                () => tabs.MoveTo(pnlForward.Left + 3, pnlForward.Top + 3),
            };
            foreach (Action leave in aLeave)
            {
                tabs.MoveTo(x, 10);
                Bitmap bmp = tabs.PaintToBitmap();
                // While hovered, the header's top row is YellowGreen and row 2 has a red channel
                // below 220. After leaving, these return to ControlDark and a red channel above
                // 230.
                Assert.True(Same(bmp.GetPixel(x, 0), Color.YellowGreen));
                Assert.True(bmp.GetPixel(x, 2).R < 220);
                leave();
                bmp = tabs.PaintToBitmap();
                Assert.True(Same(bmp.GetPixel(x, 0), SystemColors.ControlDark));
                Assert.True(bmp.GetPixel(x, 2).R > 230);
            }
        }

        [Fact]
        public void ArrowsScrollTheHeadersWhileTheyOverflow()
        {
            TestTabControl tabs = Make(250, 6);
            using (Form form = Show(tabs))
            {
                Panel pnlForward = tabs.Arrow(true);
                Panel pnlBack = tabs.Arrow(false);
                // The forward arrow sits flush 5 pixels from the right edge, with the back arrow
                // directly to its left. Back starts grey because nothing is scrolled yet.
                Assert.Equal(tabs.Width - 5, pnlForward.Right);
                Assert.Equal(pnlForward.Left, pnlBack.Right);
                Assert.True(Same(ArrowColor(tabs, false), Color.LightGray));
                Assert.True(Same(ArrowColor(tabs, true), s_colArrow));

                // Forward: the second header starts where the first did; the arrow click selects nothing.
                ClickArrow(tabs, true);
                Pump();
                Assert.Equal(0, tabs.SelectedIndex);
                Assert.True(Same(ArrowColor(tabs, false), s_colArrow));
                tabs.ClickAt(5 + HeaderWidth(tabs.TabPages[1], s_font) / 2, 10);
                Assert.Equal(1, tabs.SelectedIndex);

                ClickArrow(tabs, false);
                Pump();
                Assert.True(Same(ArrowColor(tabs, false), Color.LightGray));
                tabs.ClickAt(HeaderMiddle(tabs, 0), 10);
                Assert.Equal(0, tabs.SelectedIndex);

                // Hovering the forward arrow paints it LightCoral.
                RaiseOn(pnlForward, "OnMouseHover", EventArgs.Empty);
                Assert.True(Same(ArrowColor(tabs, true), Color.LightCoral));
                RaiseOn(pnlForward, "OnMouseLeave", EventArgs.Empty);

                int nClicks = 0;
                while (!Same(ArrowColor(tabs, true), Color.LightGray) && nClicks < 6)
                {
                    ClickArrow(tabs, true);
                    Pump();
                    nClicks++;
                }
                // Grey once the headers from the first visible one fit; a further click moves nothing.
                Assert.Equal(Enumerable.Range(0, 6).First(k => tabs.TabPages.Skip(k).Sum(p => HeaderWidth(p, s_font)) < tabs.Width - 10), nClicks);
                ClickArrow(tabs, true);
                Pump();
                Assert.Equal(0, tabs.SelectedIndex);
                // After nClicks steps, header nClicks starts at x 5.
                tabs.ClickAt(5 + HeaderWidth(tabs.TabPages[nClicks], s_font) / 2, 10);
                Assert.Equal(nClicks, tabs.SelectedIndex);

                // Wide again: the arrows go, and the screen shows the headers back at their home places.
                form.ClientSize = new Size(1000, 200);
                tabs.Width = 1000;
                Pump();
                Assert.Equal(Size.Empty, pnlForward.Size);
                Assert.Equal(Size.Empty, pnlBack.Size);
                // Copies the control's top row from the screen, so the check covers what the
                // window itself painted after the resize, not a fresh DrawToBitmap.
                Bitmap bmpScreen = new Bitmap(tabs.Width, 1);
                using (Graphics g = Graphics.FromImage(bmpScreen))
                {
                    g.CopyFromScreen(tabs.PointToScreen(Point.Empty), Point.Empty, bmpScreen.Size);
                }
                Assert.True(Same(bmpScreen.GetPixel(HeaderMiddle(tabs, nClicks), 0), Color.Green));
                tabs.ClickAt(HeaderMiddle(tabs, 1), 10);
                Assert.Equal(1, tabs.SelectedIndex);
            }
        }

        [Fact]
        public void SelectingInCodeRepaintsTheControl()
        {
            TestTabControl tabs = Make(400, 4);
            using (Form form = Show(tabs))
            {
                Assert.Equal(0, tabs.Controls.GetChildIndex(tabs.TabPages[0]));
                // Selecting in code brings the page to the front once the messages are pumped.
                tabs.SelectedIndex = 2;
                Pump();
                Assert.Equal(0, tabs.Controls.GetChildIndex(tabs.TabPages[2]));

                tabs.SelectTab("p4");
                Pump();
                Assert.Equal(3, tabs.SelectedIndex);
                Assert.Equal(0, tabs.Controls.GetChildIndex(tabs.TabPages[3]));

                // "P1" differs from "p1" only by case and "none" matches no name; neither call
                // changes the selection. No change event is counted for any selection made in
                // code.
                tabs.SelectTab("P1");
                tabs.SelectTab("none");
                Assert.Equal(3, tabs.SelectedIndex);
                Assert.Equal(0, tabs.m_nChanged);
            }
        }

        [Fact]
        public void SelectedTabIsNullUntilAPageIsSelected()
        {
            Assert.Null(new MyTabControl().SelectedTab);
            TestTabControl tabs = Make(400, 2);
            Assert.Equal(-1, tabs.SelectedIndex);
            Assert.Null(tabs.SelectedTab);
            tabs.PaintToBitmap();
            Assert.Same(tabs.TabPages[0], tabs.SelectedTab);
        }

        [Fact]
        public void LookSettingsAreUsedByTheNextPaint()
        {
            TestTabControl tabs = Make(600, 2);
            Font font = new Font(FontFamily.GenericSansSerif, 20);
            // Each gradient gets two equal colours, so the fill is one solid colour and a single
            // pixel can be checked against it.
            tabs.TabActiveBgColor1 = Color.Red;
            tabs.TabActiveBgColor2 = Color.Red;
            tabs.TabDeactiveBgColor1 = Color.Blue;
            tabs.TabDeactiveBgColor2 = Color.Blue;
            tabs.BorderActiveColor = Color.Yellow;
            tabs.BorderDeactiveColor = Color.Magenta;
            tabs.CardsGap = 2;
            tabs.CardFont = font;

            Bitmap bmp = tabs.PaintToBitmap();
            int nHeight = CardHeight(font);
            // The larger font moves the pages down to its own card height plus 8.
            Assert.Equal(nHeight + 8, tabs.TabPages[0].Top);
            int x1 = 5 + HeaderWidth(tabs.TabPages[0], font);
            // Three pixels inside each header at mid height shows its fill colour. Ten pixels in
            // on the top row shows its border colour.
            Assert.True(Same(bmp.GetPixel(5 + 3, nHeight / 2), Color.Red));
            Assert.True(Same(bmp.GetPixel(x1 + 3, nHeight / 2), Color.Blue));
            Assert.True(Same(bmp.GetPixel(5 + 10, 0), Color.Yellow));
            Assert.True(Same(bmp.GetPixel(x1 + 10, 0), Color.Magenta));
        }
    }
}
