/*
 * Draws a tab strip by hand above a set of MyTabPage panels, shows the selected page, and lets the
 * user switch pages and scroll the headers. Each paint measures and draws every header left to
 * right, starting at m_iStandardCardStartPoint, and stores each header's rectangle by index in
 * m_dicIndexRectTabs. The mouse handlers hit-test against those stored rectangles, so they always
 * act on the layout of the last paint. When the headers overflow the strip, two small panels sit
 * over painted arrow buttons to catch hover and clicks, and each scroll moves the start point by
 * one header's width and repaints. The file also holds a settings class that exposes one shared
 * instance.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Windows.Forms;

namespace UR
{
    public class MyTabControl : UserControl
    {
        /// <summary>
        /// The control raises this only from setSelectedByClickLocation, after a click changes the
        /// selection; setting SelectedIndex or calling SelectTab does not raise it.
        /// </summary>
        public event EventHandler SelectedIndexChanged;
        /// <summary>
        /// These colours, the border colours and the gap are read only while painting, so a value
        /// set through the write-only properties below shows at the next repaint.
        /// </summary>
        private Color _TabDeactiveBgColor1 = Color.FromArgb(240, 240, 200);
        private Color _TabDeactiveBgColor2 = Color.FromArgb(170, 170, 130);
        private Color _TabActiveBgColor1 = Color.FromArgb(255, 255, 255);
        private Color _TabActiveBgColor2 = Color.FromArgb(200, 200, 160);
        private Color _TabHoverBgColor1 = Color.FromArgb(200, 200, 160);
        private Color _TabHoverBgColor2 = Color.White;
        private Color _BorderActiveColor = Color.Green;
        private Color _BorderHoverColor = Color.YellowGreen;
        private Color _BorderDeactiveColor = SystemColors.ControlDark;
        /// <summary>
        /// Half of this value is the inset of each header's cut corners, in pixels; with 8, every
        /// corner is cut back by 4.
        /// </summary>
        private int _CardsGap = 8;
        private Font m_fontCard = new Font("MS UI Gothic", 9);
        /// <summary>
        /// Maps a page index to the header rectangle drawn for it in the last paint; scrolling and
        /// hit testing read it, and they loop over indices 0 to Count-1, so they rely on the keys
        /// running from 0 without gaps.
        /// </summary>
        Dictionary<int, Rectangle> m_dicIndexRectTabs = new Dictionary<int, Rectangle>();
        List<MyTabPage> m_lTabPages = new List<MyTabPage>();
        /// <summary>
        /// The stored value is only a starting point, because DrawControl measures the card font
        /// and replaces it on every paint.
        /// </summary>
        private int m_iCardHeight = 30;
        /// <summary>
        /// -1 means no selection; the first paint that finds pages present changes it to 0.
        /// </summary>
        int m_iSelectedIndex = -1;
        private int m_iHoveredIndex = -1;
        /// <summary>
        /// The x at which DrawTab draws the next header; after the last header it wraps back to
        /// m_iStandardCardStartPoint for the next paint.
        /// </summary>
        private int m_iStartPos = 5;
        private bool m_bScrollBtn = false;
        Rectangle m_recRetreat = new Rectangle();
        Rectangle m_recForward = new Rectangle();
        /// <summary>
        /// The x of the first header: 5 when unscrolled, and lower (negative) once the headers have
        /// been scrolled forward.
        /// </summary>
        int m_iStandardCardStartPoint = 5;
        private bool m_bRetreatMouseHovered = false;
        private bool m_bForwardMouseHovered = false;
        /// <summary>
        /// These panels cover the two scroll-button rectangles, so hover and clicks there go to
        /// them and not to the control; they have zero size whenever no scrolling is needed.
        /// </summary>
        private Panel m_pnlRetreat = new Panel();
        private Panel m_pnlForward = new Panel();

        public MyTabControl()
        {
            // UserPaint, AllPaintingInWmPaint and DoubleBuffer together let OnPaint draw the whole
            // surface in one buffered pass, and ResizeRedraw is needed because the page area and
            // the header overflow both depend on the size.
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            InitializeComponent();
            InitializeCustom();
        }

        /// <summary>
        /// The ControlAdded handler is wired before the two panels are added; because they are
        /// plain Panels and not MyTabPage, they never enter the page list.
        /// </summary>
        private void InitializeCustom()
        {
            // With zero size the panels catch no input until DrawScrollButton gives them the
            // button rectangles.
            m_pnlForward.Size = new Size(0, 0);
            m_pnlRetreat.Size = new Size(0, 0);
            this.MouseClick += new MouseEventHandler(MyTabControl_MouseClick);
            this.MouseMove += new MouseEventHandler(MyTabControl_MouseMove);
            this.MouseLeave += new EventHandler(MyTabControl_MouseLeave);
            this.ControlAdded += new ControlEventHandler(MyTabControl_ControlAdded);
            this.ControlRemoved += new ControlEventHandler(MyTabControl_ControlRemoved);
            this.AutoSize = false;
            // Subscribing this empty handler keeps the event delegate non-null, so the direct
            // raise in setSelectedByClickLocation never meets a null event.
            this.SelectedIndexChanged += new EventHandler(MyTabControl_SelectedIndexChanged);
            this.Controls.Add(m_pnlForward);
            this.Controls.Add(m_pnlRetreat);
            m_pnlForward.MouseHover += new EventHandler(pnlForward_MouseHover);
            m_pnlRetreat.MouseHover += new EventHandler(pnlRetreat_MouseHover);

            m_pnlForward.MouseLeave += new EventHandler(pnlForward_MouseLeave);
            m_pnlRetreat.MouseLeave += new EventHandler(pnlRetreat_MouseLeave);

            m_pnlForward.MouseClick += new MouseEventHandler(pnlForward_MouseClick);
            m_pnlRetreat.MouseClick += new MouseEventHandler(pnlRetreat_MouseClick);
            // Transparent panels let the arrows that DrawScrollButton paints on the control show
            // through them.
            m_pnlForward.BackColor = Color.Transparent;
            m_pnlRetreat.BackColor = Color.Transparent;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            DrawControl(e.Graphics);
        }

        internal void DrawControl(Graphics g)
        {
            // A page added as a control and then to TabPages as well keeps only its first entry.
            HashSet<MyTabPage> setListed = new HashSet<MyTabPage>();
            // HashSet.Add returns false for a page already seen, so RemoveAll drops each later
            // duplicate and keeps the first one in place.
            m_lTabPages.RemoveAll(page => !setListed.Add(page));
            if (m_lTabPages.Count > 0 && m_iSelectedIndex == -1)
            {
                m_iSelectedIndex = 0;
            }
            Rectangle recCtrlBounds = new Rectangle(new Point(0, 0), this.Size);
            // The header height is the font's line height plus 5, forced to be odd: a measured 13
            // gives 18, which becomes 19, while a measured 12 gives 17, which stays.
            m_iCardHeight = (int)g.MeasureString("0", m_fontCard).Height + 5;
            if (m_iCardHeight / 2 * 2 == m_iCardHeight)
            {
                m_iCardHeight++;
            }
            // The page area starts 7 pixels below the headers, and the pages themselves are placed
            // one pixel further in, at (5, height + 8).
            Rectangle recPageArea = new Rectangle(4, m_iCardHeight + 7, this.Size.Width - 8, this.Size.Height - m_iCardHeight - 11);
            Brush brush = new SolidBrush(SystemColors.Control);
            g.FillRectangle(brush, recCtrlBounds);
            brush.Dispose();

            int nBorderWidth = SystemInformation.Border3DSize.Width;
            Pen pen = new Pen(_BorderActiveColor);
            // The border is drawn outside the page area by the system 3D border width on every
            // side.
            recPageArea.Inflate(nBorderWidth, nBorderWidth);
            g.DrawRectangle(pen, recPageArea);
            pen.Dispose();

            // The clip region saved here is put back once every header has been drawn, and then
            // disposed.
            Region rgnOld = g.Clip;

            for (int i = 0; i < m_lTabPages.Count; i++)
            {
                // Pages are re-positioned and re-parented on every paint, so a page added only to
                // TabPages still becomes a child here; ControlAdded then finds it listed already.
                m_lTabPages[i].Location = new Point(5, m_iCardHeight + 8);
                if (!this.Controls.Contains(m_lTabPages[i]))
                {
                    this.Controls.Add(m_lTabPages[i]);
                }
                DrawTab(g, m_lTabPages[i], i);
            }

            g.Clip = rgnOld;
            rgnOld.Dispose();
            // Two rectangles in the selected page's back colour cover the inner pixels just inside
            // the border, then BringToFront raises the page above the other pages stacked at the
            // same location.
            if (m_iSelectedIndex != -1 && getTabPage(m_iSelectedIndex) != null)
            {
                MyTabPage objTab = getTabPage(m_iSelectedIndex);
                pen = new Pen(objTab.BackColor);
                recPageArea.Offset(1, 1);
                recPageArea.Width = recPageArea.Width - 2;
                recPageArea.Height = recPageArea.Height - 2;
                g.DrawRectangle(pen, recPageArea);
                recPageArea.Width = recPageArea.Width - 1;
                recPageArea.Height = recPageArea.Height - 1;
                g.DrawRectangle(pen, recPageArea);
                pen.Dispose();
                objTab.BringToFront();
            }
            // This sums the widths stored by the DrawTab calls above; ControlRemoved drops the
            // last index's entry for each page removed, so only the pages left are counted.
            int nAreaWidth = 0;
            foreach (Rectangle item in m_dicIndexRectTabs.Values)
            {
                nAreaWidth += item.Width;
            }
            Rectangle recCardArea = new Rectangle(5, 0, this.Size.Width - 10, m_iCardHeight);
            // The widths come from the header rectangles just drawn. With a control 300 wide the
            // strip is 290, so headers totalling 285 give 295 > 290 and the scroll buttons appear.
            if (nAreaWidth + 10 > recCardArea.Width)
            {
                m_bScrollBtn = true;
                DrawScrollButton(recCardArea, g);
            }
            else
            {
                // This paint drew the headers still scrolled, so the reset is painted once more.
                if (m_iStandardCardStartPoint != 5)
                {
                    this.Invalidate();
                }
                // With no overflow, the start points go back to 5 and the panels shrink to zero,
                // so a scroll position left over from a wider tab set is dropped.
                m_bScrollBtn = false;
                m_iStandardCardStartPoint = 5;
                m_iStartPos = 5;
                m_pnlForward.Size = new Size(0, 0);
                m_pnlRetreat.Size = new Size(0, 0);
            }
        }

        internal void DrawScrollButton(Rectangle recCardArea, Graphics g)
        {
            // Each button is a square of half the header height plus 3; for a height of 19 that is
            // 12, with retreat 24 and forward 12 pixels in from the strip's right edge.
            int nButtonWidth = recCardArea.Height / 2 + 3;
            m_recRetreat = new Rectangle(recCardArea.X + recCardArea.Width - nButtonWidth * 2, recCardArea.Y +
                recCardArea.Height - nButtonWidth + 3, nButtonWidth, nButtonWidth);
            m_recForward = new Rectangle(recCardArea.X + recCardArea.Width - nButtonWidth, recCardArea.Y +
                recCardArea.Height - nButtonWidth + 3, nButtonWidth, nButtonWidth);

            // The panels are moved onto the painted buttons on every overflowing paint, so they
            // follow resizes.
            m_pnlRetreat.Size = m_recRetreat.Size;
            m_pnlRetreat.Location = m_recRetreat.Location;
            m_pnlForward.Size = m_recForward.Size;
            m_pnlForward.Location = m_recForward.Location;

            Brush brush;
            // Retreat shows grey while the strip is unscrolled, because nothing lies to its left;
            // otherwise it shows coral under the mouse and green-grey when not.
            if (m_iStandardCardStartPoint == 5)
            {
                brush = new SolidBrush(Color.LightGray);
            }
            else
            {
                if (m_bRetreatMouseHovered)
                {
                    brush = new SolidBrush(Color.LightCoral);
                }
                else
                {
                    brush = new SolidBrush(Color.FromArgb(194, 203, 166));
                }
            }
            g.FillRectangle(brush, m_recRetreat);
            // The header drawn at x 5 is the first one fully shown; the widths from it to the end
            // decide whether forward can move, using the same test as dealCardForward. If no
            // header sits at 5, forward keeps the retreat colour.
            foreach (int index in m_dicIndexRectTabs.Keys)
            {
                if (m_dicIndexRectTabs[index].X == 5)
                {
                    brush.Dispose();
                    int nWidth = 0;
                    for (int i = index; i < m_dicIndexRectTabs.Count; i++)
                    {
                        nWidth += m_dicIndexRectTabs[i].Width;
                    }
                    if (nWidth < this.Width - 10)
                    {
                        brush = new SolidBrush(Color.LightGray);
                    }
                    else
                    {
                        if (m_bForwardMouseHovered)
                        {
                            brush = new SolidBrush(Color.LightCoral);
                        }
                        else
                        {
                            brush = new SolidBrush(Color.FromArgb(194, 203, 166));
                        }
                    }
                    break;
                }
            }
            g.FillRectangle(brush, m_recForward);
            brush.Dispose();
            Pen pen = new Pen(Color.FromArgb(234, 243, 206));
            g.DrawRectangle(pen, m_recRetreat);
            g.DrawRectangle(pen, m_recForward);
            pen.Dispose();

            // Each arrow is a white chevron inset 4 pixels: retreat points left from its right
            // side, and forward points right.
            Point[] pts = new Point[3];
            pts[0] = new Point(m_recRetreat.Right - 4, m_recRetreat.Top + 4);
            pts[1] = new Point(m_recRetreat.Left + 4, m_recRetreat.Top + nButtonWidth / 2);
            pts[2] = new Point(m_recRetreat.Right - 4, m_recRetreat.Top + nButtonWidth - 4);
            pen = new Pen(Color.White);
            g.DrawLines(pen, pts);

            pts[0] = new Point(m_recForward.Left + 4, m_recForward.Top + 4);
            pts[1] = new Point(m_recForward.Right - 4, m_recForward.Top + nButtonWidth / 2);
            pts[2] = new Point(m_recForward.Left + 4, m_recForward.Top + nButtonWidth - 4);
            g.DrawLines(pen, pts);
            pen.Dispose();
        }

        /// <summary>
        /// Builds the header rectangle at m_iStartPos, records it for hit testing, advances
        /// m_iStartPos, then paints the background, the cut corners, the border, the icon and the
        /// text.
        /// </summary>
        internal void DrawTab(Graphics g, MyTabPage tabPage, int nIndex)
        {
            Rectangle recBounds = new Rectangle();
            RectangleF recStringBounds = new RectangleF();
            recBounds.X = m_iStartPos;
            recStringBounds.X = m_iStartPos + 5;
            recStringBounds.Width = g.MeasureString(tabPage.Text, m_fontCard).Width;
            recStringBounds.Height = g.MeasureString(tabPage.Text, m_fontCard).Height + 10;

            int nIconLeftMargin = 8;
            int nIconAndTextGap = 2;
            Image imgIcon = tabPage.IconImg;
            int nIconTotalWidth = 0;
            if (imgIcon != null)
            {
                // An icon adds its width plus an 8 margin and a 2 gap: a 16-pixel icon with
                // 40-pixel text gives 26 + 40 + 10 = 76 for the header width.
                nIconTotalWidth = nIconLeftMargin + imgIcon.Width + nIconAndTextGap;
                recStringBounds.X += nIconTotalWidth;
            }

            recBounds.Width = (int)(recStringBounds.Width) + nIconTotalWidth + 10;
            recBounds.Height = m_iCardHeight + 5;
            // Any rectangle from an earlier paint is replaced, so the dictionary keeps one entry
            // per index.
            if (m_dicIndexRectTabs.ContainsKey(nIndex))
            {
                m_dicIndexRectTabs.Remove(nIndex);
            }
            m_dicIndexRectTabs.Add(nIndex, recBounds);
            // After the last page, the position wraps back to the scroll start, so the next paint
            // lays the headers out again from there.
            if (nIndex == m_lTabPages.Count - 1)
            {
                m_iStartPos = m_iStandardCardStartPoint;
            }
            else
            {
                m_iStartPos = recBounds.X + recBounds.Width;
            }

            bool bSelected = (m_iSelectedIndex == nIndex);
            bool bHovered = (m_iHoveredIndex == nIndex);
            Brush brush;
            // The fill gives the selected state priority over hover, whereas the border below
            // gives hover priority over selected.
            if (bSelected)
                brush = new LinearGradientBrush(recBounds, _TabActiveBgColor1, _TabActiveBgColor2,
                    LinearGradientMode.Vertical);
            else
                if (bHovered)
                    brush = new LinearGradientBrush(recBounds, _TabHoverBgColor1, _TabHoverBgColor2,
                        LinearGradientMode.Vertical);
                else
                    brush = new LinearGradientBrush(recBounds, _TabDeactiveBgColor1, _TabDeactiveBgColor2,
                        LinearGradientMode.Vertical);

            g.FillRectangle(brush, recBounds);
            brush.Dispose();
            brush = new SolidBrush(SystemColors.Control);

            // These two six-point curves are filled with the control colour over the header's left
            // and right edges, cutting back its corners by half the gap.
            Point[] myPoints = new Point[6];
            myPoints[0] = new Point(recBounds.Left, recBounds.Bottom - 1);
            myPoints[1] = new Point(recBounds.Left + _CardsGap / 2, recBounds.Bottom - _CardsGap / 2);
            myPoints[2] = new Point(recBounds.Left + _CardsGap / 2, recBounds.Top + _CardsGap / 2);
            myPoints[3] = new Point(recBounds.Left + _CardsGap / 2 + 1, recBounds.Top);
            myPoints[4] = new Point(recBounds.Left, recBounds.Top);
            myPoints[5] = new Point(recBounds.Left, recBounds.Bottom - 1);
            g.FillClosedCurve(brush, myPoints);
            myPoints[0] = new Point(recBounds.Right - _CardsGap / 2 - 1, recBounds.Top);
            myPoints[1] = new Point(recBounds.Right - _CardsGap / 2, recBounds.Top + _CardsGap / 2);
            myPoints[2] = new Point(recBounds.Right - _CardsGap / 2, recBounds.Bottom - _CardsGap / 2);
            myPoints[3] = new Point(recBounds.Right, recBounds.Bottom - 2);
            myPoints[4] = new Point(recBounds.Right, recBounds.Top);
            myPoints[5] = new Point(recBounds.Right - _CardsGap / 2 - 1, recBounds.Top);
            g.FillClosedCurve(brush, myPoints);
            brush.Dispose();


            // The border traces the left side, the top and the right side along the cut corners
            // and leaves the bottom edge open.
            myPoints = new Point[8];
            myPoints[0] = new Point(recBounds.Left, recBounds.Bottom);
            myPoints[1] = new Point(recBounds.Left + _CardsGap / 2, recBounds.Bottom - _CardsGap / 2);
            myPoints[2] = new Point(recBounds.Left + _CardsGap / 2, recBounds.Top + _CardsGap / 2);
            myPoints[3] = new Point(recBounds.Left + _CardsGap / 2 + 1, recBounds.Top);
            myPoints[4] = new Point(recBounds.Right - _CardsGap / 2 - 1, recBounds.Top);
            myPoints[5] = new Point(recBounds.Right - _CardsGap / 2, recBounds.Top + _CardsGap / 2);
            myPoints[6] = new Point(recBounds.Right - _CardsGap / 2, recBounds.Bottom - _CardsGap / 2);
            myPoints[7] = new Point(recBounds.Right, recBounds.Bottom);

            Pen penBorder;
            if (bHovered)
                penBorder = new Pen(_BorderHoverColor);
            else
                if (bSelected)
                    penBorder = new Pen(_BorderActiveColor);
                else
                    penBorder = new Pen(_BorderDeactiveColor);
            g.DrawLines(penBorder, myPoints);
            penBorder.Dispose();
            // For the selected header, a line in the active lower colour covers the bottom edge so
            // the header joins the page area below it.
            if (bSelected)
            {
                Pen pen = new Pen(_TabActiveBgColor2);
                g.DrawLine(pen, recBounds.Left + 1, recBounds.Bottom, recBounds.Right - 2, recBounds.Bottom);
                pen.Dispose();
            }

            if (imgIcon != null)
            {
                Rectangle recImg = new Rectangle(recBounds.X + nIconLeftMargin, recBounds.Y + 1, imgIcon.Width, imgIcon.Height);
                // This centres the icon vertically: the header Y plus (header height − icon
                // height) / 2, so a 24-high header and a 16-high icon put it 4 pixels down.
                recImg.Y += (recBounds.Height - imgIcon.Height) / 2 - 1;
                g.DrawImage(imgIcon, recImg);
            }

            StringFormat strFormat = new StringFormat();
            strFormat.Alignment = StringAlignment.Center;
            strFormat.LineAlignment = StringAlignment.Center;
            brush = new SolidBrush(tabPage.ForeColor);
            g.DrawString(tabPage.Text, m_fontCard, brush, recStringBounds, strFormat);
            brush.Dispose();
            strFormat.Dispose();
        }

        /// <summary>
        /// Returns null for any index outside the list, including -1, so callers can pass the
        /// current selection unchecked.
        /// </summary>
        internal MyTabPage getTabPage(int iTabIndex)
        {
            if (iTabIndex >= 0 && iTabIndex < m_lTabPages.Count)
            {
                return m_lTabPages[iTabIndex];
            }
            else
                return null;
        }

        private void MyTabControl_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Adding a page as a child control registers it unless it is already listed, then repaints
        /// so its header appears.
        /// </summary>
        private void MyTabControl_ControlAdded(object sender, ControlEventArgs e)
        {
            if (e.Control is MyTabPage)
            {
                MyTabPage tabPage = (MyTabPage)e.Control;
                if (!m_lTabPages.Contains(tabPage))
                {
                    m_lTabPages.Add(tabPage);
                }
                this.Invalidate();
            }
        }

        private void MyTabControl_ControlRemoved(object sender, ControlEventArgs e)
        {
            if (e.Control is MyTabPage)
            {
                MyTabPage tabPage = (MyTabPage)e.Control;
                m_lTabPages.Remove(tabPage);
                // Dropping the key equal to the new count removes the highest index, leaving one
                // rectangle for each page still present.
                m_dicIndexRectTabs.Remove(m_lTabPages.Count);
                this.Invalidate();
            }
        }

        /// <summary>
        /// Hover over a scroll button clears header hover; otherwise the pointer is tested against
        /// the header row band and then against each header, and the control repaints whenever
        /// hover changes or the pointer leaves the row.
        /// </summary>
        private void MyTabControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_bScrollBtn)
            {
                // The button test reaches 5 pixels below each button, so a pointer just under it
                // still counts as over the button.
                if (e.X > m_recRetreat.X && e.X < m_recRetreat.X + m_recRetreat.Width
                    && e.Y > m_recRetreat.Y && e.Y < m_recRetreat.Y + m_recRetreat.Height + 5)
                {
                    m_iHoveredIndex = -1;
                    this.Invalidate();
                    return;
                }
                if (e.X > m_recForward.X && e.X < m_recForward.X + m_recForward.Width
                    && e.Y > m_recForward.Y && e.Y < m_recForward.Y + m_recForward.Height + 5)
                {
                    m_iHoveredIndex = -1;
                    this.Invalidate();
                    return;
                }
            }
            if (m_dicIndexRectTabs.Count == 0)
            {
                return;
            }

            // The row band is taken from header 0 and starts 3 pixels below its top; every header
            // shares the same Y and height.
            if (e.Y < m_dicIndexRectTabs[0].Y + 3 || e.Y > m_dicIndexRectTabs[0].Y + m_dicIndexRectTabs[0].Height)
            {
                m_iHoveredIndex = -1;
                this.Invalidate();
                return;
            }
            int iTabIndexOld = m_iHoveredIndex;
            for (int i = 0; i < m_dicIndexRectTabs.Count; i++)
            {
                Rectangle recTab = m_dicIndexRectTabs[i];

                // Both edges are strict, so a pointer exactly on the border between two headers
                // matches neither, and the old hover stays as it was.
                if ((e.X > recTab.X) && (e.X < recTab.X + recTab.Width))
                {
                    if (m_iHoveredIndex != i)
                    {
                        m_iHoveredIndex = i;
                    }
                    break;
                }
            }
            if (m_iHoveredIndex == iTabIndexOld)
                return;
            this.Invalidate();
        }

        private void MyTabControl_MouseLeave(object sender, EventArgs e)
        {
            m_iHoveredIndex = -1;
            this.Invalidate();
        }

        private void MyTabControl_MouseClick(object sender, MouseEventArgs e)
        {
            // Clicks that land on a scroll button are ignored here, so they never change the
            // selection.
            if (m_bScrollBtn)
            {
                if (e.X > m_recRetreat.X && e.X < m_recRetreat.X + m_recRetreat.Width
                    && e.Y > m_recRetreat.Y && e.Y < m_recRetreat.Y + m_recRetreat.Height)
                {
                    return;
                }
                if (e.X > m_recForward.X && e.X < m_recForward.X + m_recForward.Width
                     && e.Y > m_recForward.Y && e.Y < m_recForward.Y + m_recForward.Height)
                {
                    return;
                }
            }
            setSelectedByClickLocation(e.Location);
        }

        /// <summary>
        /// Works like the hover test, but the band has no 3-pixel offset. With headers at x 5
        /// (width 60) and x 65 (width 80), a click at x 65 is inside neither and changes nothing; a
        /// click that changes the selection brings the page forward and raises
        /// SelectedIndexChanged.
        /// </summary>
        private void setSelectedByClickLocation(Point pClickLocation)
        {
            if (m_dicIndexRectTabs.Count == 0)
            {
                return;
            }

            if (pClickLocation.Y < m_dicIndexRectTabs[0].Y || pClickLocation.Y > m_dicIndexRectTabs[0].Y + m_dicIndexRectTabs[0].Height)
            {
                return;
            }
            int iTabIndexOld = m_iSelectedIndex;
            for (int i = 0; i < m_dicIndexRectTabs.Count; i++)
            {
                Rectangle recTab = m_dicIndexRectTabs[i];
                if ((pClickLocation.X > recTab.X) && (pClickLocation.X < recTab.X + recTab.Width))
                {
                    if (m_iSelectedIndex != i)
                    {
                        m_iSelectedIndex = i;
                    }
                    break;
                }
            }
            if (m_iSelectedIndex == iTabIndexOld)
                return;
            if (getTabPage(m_iSelectedIndex) != null)
            {
                getTabPage(m_iSelectedIndex).BringToFront();
                this.SelectedIndexChanged(this, new EventArgs());
            }
            this.Invalidate();
        }

        /// <summary>
        /// MouseHover fires after the pointer rests on the panel, so the coral highlight comes
        /// slightly after the pointer arrives.
        /// </summary>
        private void pnlForward_MouseHover(object sender, EventArgs e)
        {
            if (m_bScrollBtn)
            {
                m_bForwardMouseHovered = true;
                m_bRetreatMouseHovered = false;
                this.Invalidate();
            }
        }

        private void pnlRetreat_MouseHover(object sender, EventArgs e)
        {
            if (m_bScrollBtn)
            {
                m_bForwardMouseHovered = false;
                m_bRetreatMouseHovered = true;
                this.Invalidate();
            }
        }

        private void pnlForward_MouseClick(object sender, MouseEventArgs e)
        {
            if (m_bScrollBtn)
            {
                dealCardForward();
                this.Invalidate();
            }
            else
            {
                // The click is moved from panel coordinates into control coordinates, so it can
                // still select a header beneath the panel.
                Point pClickLocation = new Point(m_pnlForward.Location.X + e.X, m_pnlForward.Location.Y + e.Y);
                setSelectedByClickLocation(pClickLocation);
            }
        }

        private void pnlRetreat_MouseClick(object sender, MouseEventArgs e)
        {
            if (m_bScrollBtn)
            {
                dealCardRetreat();
                this.Invalidate();
            }
            else
            {
                Point pClickLocation = new Point(m_pnlRetreat.Location.X + e.X, m_pnlRetreat.Location.Y + e.Y);
                setSelectedByClickLocation(pClickLocation);
            }
        }

        private void pnlForward_MouseLeave(object sender, EventArgs e)
        {
            if (m_bScrollBtn)
            {
                m_bForwardMouseHovered = false;
                this.Invalidate();
            }
        }

        private void pnlRetreat_MouseLeave(object sender, EventArgs e)
        {
            if (m_bScrollBtn)
            {
                m_bRetreatMouseHovered = false;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Finds the header at x 5 and moves the start right by the width of the header before it,
        /// so that header lands at 5: widths 60 and 80 with start -55 give -55 + 60 = 5. At index 0
        /// it does nothing.
        /// </summary>
        private void dealCardRetreat()
        {
            foreach (int index in m_dicIndexRectTabs.Keys)
            {
                if (m_dicIndexRectTabs[index].X == 5)
                {
                    if (index == 0)
                    {
                        return;
                    }
                    m_iStandardCardStartPoint = m_iStandardCardStartPoint + m_dicIndexRectTabs[index - 1].Width;
                    // m_iStartPos is set too, because the next paint draws the first header at
                    // m_iStartPos.
                    m_iStartPos = m_iStandardCardStartPoint;
                    break;
                }
            }
        }

        /// <summary>
        /// Moves the start left by the width of the header at x 5, unless the headers from it to
        /// the end already fit in Width − 10. With width 200 and headers 60, 80 and 90, the first
        /// step gives 5 − 60 = −55; the next finds 170 &lt; 190 and stops.
        /// </summary>
        private void dealCardForward()
        {
            foreach (int index in m_dicIndexRectTabs.Keys)
            {
                if (m_dicIndexRectTabs[index].X == 5)
                {
                    int nWidth = 0;
                    for (int i = index; i < m_dicIndexRectTabs.Count; i++)
                    {
                        nWidth = nWidth + m_dicIndexRectTabs[i].Width;
                    }
                    if (nWidth < this.Width - 10)
                    {
                        return;
                    }
                    m_iStandardCardStartPoint = m_iStandardCardStartPoint - m_dicIndexRectTabs[index].Width;
                    m_iStartPos = m_iStandardCardStartPoint;
                    break;
                }
            }
        }

        private IContainer components = null;

        /// <summary>
        /// Disposes the components container when it exists, then hands off to the base class,
        /// which disposes the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "MyTabControl";
            this.Size = new Size(708, 516);
            this.ResumeLayout(false);
        }

        #region 成员字段

        /// <summary>
        /// These appearance properties have setters only and do not repaint; the change appears at
        /// the next paint.
        /// </summary>
        public Color TabDeactiveBgColor1
        {
            set { _TabDeactiveBgColor1 = value; }
        }
        public Color TabDeactiveBgColor2
        {
            set { _TabDeactiveBgColor2 = value; }
        }

        public Color TabActiveBgColor1
        {
            set { _TabActiveBgColor1 = value; }
        }

        public Color TabActiveBgColor2
        {
            set { _TabActiveBgColor2 = value; }
        }

        /// <summary>
        /// Returns the live list: adding a page here makes the next paint adopt it as a child, and
        /// removing one here leaves it as a child control.
        /// </summary>
        public List<MyTabPage> TabPages
        {
            get { return m_lTabPages; }
        }
        public Color BorderActiveColor
        {
            set { _BorderActiveColor = value; }
        }

        public Color BorderDeactiveColor
        {
            set { _BorderDeactiveColor = value; }
        }
        /// <summary>
        /// The value is not range-checked; an index with no page leaves no page brought forward and
        /// no selected header drawn.
        /// </summary>
        public int SelectedIndex
        {
            get { return m_iSelectedIndex; }
            // Setting this raises no event; it repaints the control, and that paint brings the new
            // page to the front.
            set { m_iSelectedIndex = value; this.Invalidate(); }
        }
        public int TabCount
        {
            get { return m_lTabPages.Count; }
        }

        public MyTabPage SelectedTab
        {
            // This gives null when nothing is selected or the index is out of range.
            get { return getTabPage(m_iSelectedIndex); }
        }

        public int CardsGap
        {
            set { _CardsGap = value; }
        }

        /// <summary>
        /// Names are compared with case-sensitive Equals; a match repaints the control, which brings
        /// its page to the front, and raises no event. If no name matches, nothing changes.
        /// </summary>
        public void SelectTab(string sName)
        {
            for (int i = 0; i < m_lTabPages.Count; i++)
            {
                if (m_lTabPages[i].Name.Equals(sName))
                {
                    m_iSelectedIndex = i;
                    this.Invalidate();
                    return;
                }
            }
        }

        /// <summary>
        /// A new font changes the header height too, because DrawControl measures it again on each
        /// paint.
        /// </summary>
        public Font CardFont
        {
            set { m_fontCard = value; }
        }
        #endregion
    }


    namespace Properties
    {
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
        internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
        {

            /// <summary>
            /// Synchronized wraps the single instance so that its members lock when used from more
            /// than one thread, and Default returns this one shared wrapper.
            /// </summary>
            private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

            public static Settings Default
            {
                get
                {
                    return defaultInstance;
                }
            }
        }
    }
}
