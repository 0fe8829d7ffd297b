/*
 * A fixed-size, centred dialog holding one progress bar, which is a public field so the code
 * updating the toolbox can set its maximum and value. The bar at (12, 12) sized 360 by 23 leaves a
 * 12-pixel margin on every side of the 384 by 47 client area.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ToolboxManager
{
    /// <summary>
    /// The progress window shown while the toolbox is updated; Program sets its bar.
    /// </summary>
    public class Form1 : Form
    {
        public ProgressBar ToolboxProgressBar;

        public Form1()
        {
            ToolboxProgressBar = new ProgressBar();
            ToolboxProgressBar.Location = new Point(12, 12);
            ToolboxProgressBar.Size = new Size(360, 23);

            ClientSize = new Size(384, 47);
            Controls.Add(ToolboxProgressBar);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Visual Studio Toolbox Manager";
        }
    }
}
