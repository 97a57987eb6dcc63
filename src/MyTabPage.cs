/*
 * Provides a panel that serves as one page, with a caption set through Text, an optional header
 * icon, and its own stored TabIndex.
 */
using System.Drawing;
using System.Windows.Forms;

namespace UR
{
    public class MyTabPage : Panel
    {
        private Image imgIcon;
        private int iTabIndex;
        public MyTabPage(string sName)
        {
            this.Text = sName;
        }

        public MyTabPage()
        {
        }

        public Image IconImg
        {
            set { imgIcon = value; }
            get { return imgIcon; }
        }

        /// <summary>
        /// Declared with new, this hides Control.TabIndex and keeps its value in a separate field.
        /// </summary>
        public new int TabIndex
        {
            get { return iTabIndex; }
            set { iTabIndex = value; }
        }
    }
}
