/*
 * Builds a 300 by 200 window whose only child is a docked MyTabControl holding six labelled pages,
 * and writes the index and text of the newly selected page to the console on each selection
 * change. The second page also carries a small drawn icon.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using UR;

namespace Example
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Form form = new Form();
            form.Text = "MyTabControl example";
            // Narrow enough that the six headers overflow and the scroll arrows show.
            form.ClientSize = new Size(300, 200);
            MyTabControl tabs = new MyTabControl();
            tabs.Dock = DockStyle.Fill;
            form.Controls.Add(tabs);

            // One bitmap is drawn once: steel blue with a gold circle inset 3 pixels. The loop
            // hands it only to page 2.
            Bitmap bmpIcon = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(bmpIcon))
            {
                g.Clear(Color.SteelBlue);
                g.FillEllipse(Brushes.Gold, 3, 3, 10, 10);
            }
            for (int i = 1; i <= 6; i++)
            {
                MyTabPage page = new MyTabPage("Page " + i);
                page.Name = "p" + i;
                // Each page is 10 pixels narrower and 40 shorter than the control and is anchored
                // on all four sides, so it resizes along with the control.
                page.Size = new Size(tabs.Width - 10, tabs.Height - 40);
                page.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                if (i == 2)
                {
                    page.IconImg = bmpIcon;
                }
                Label label = new Label();
                label.Text = "This is page " + i + ".";
                label.AutoSize = true;
                label.Location = new Point(10, 10);
                page.Controls.Add(label);
                tabs.Controls.Add(page);
            }
            // Selecting the second header, for example, prints "1 Page 2".
            tabs.SelectedIndexChanged += delegate
            {
                Console.WriteLine(tabs.SelectedIndex + " " + tabs.SelectedTab.Text);
            };
            Application.Run(form);
        }
    }
}
