/*
 * Wraps a HelpControl in a window whose bounds and state survive between runs. The constructor
 * reads position, size and state from the storage, with defaults of 100,100, 800x600 and Normal.
 * The closing handler writes the same HelpForm_* keys back, so the two ends must keep the key
 * names in step.
 */
using System.Drawing;
using System.Windows.Forms;
using SoltaNor.Persistence;
using SoltaNor.WinApp.Properties;

namespace SoltaNor.WinApp
{
    /// <summary>
    /// Main window of the help viewer mode (-h): a HelpControl filling the form. The window bounds
    /// are kept in the given storage, as TestForm does.
    /// </summary>
    internal class HelpForm : Form
    {
        private readonly IPropertyStorage ps;
        private readonly HelpControl helpControl;

        public HelpForm(IPropertyStorage ps)
        {
            this.ps = ps;
            Text = Resources.Help_Title;
            Icon = Resources.ico_Help;
            helpControl = new HelpControl { Dock = DockStyle.Fill };
            Controls.Add(helpControl);

            // Without Manual, Windows chooses the start position and the stored Location set on
            // the next line would be ignored.
            StartPosition = FormStartPosition.Manual;
            Location = new Point(ps.ReadPropertyAsInt32("HelpForm_X", 100), ps.ReadPropertyAsInt32("HelpForm_Y", 100));
            ClientSize = new Size(ps.ReadPropertyAsInt32("HelpForm_Width", 800), ps.ReadPropertyAsInt32("HelpForm_Height", 600));
            WindowState = ps.ReadPropertyAsEnum<FormWindowState>("HelpForm_WindowState", FormWindowState.Normal);
            FormClosing += HelpForm_FormClosing;
        }

        public HelpControl HelpControl
        {
            get { return helpControl; }
        }

        private void HelpForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A minimized state is never written; the state stored last stays, so the window does
            // not reopen minimized.
            if (WindowState != FormWindowState.Minimized)
                ps.WritePropertyEnum("HelpForm_WindowState", WindowState);
            // A maximized window's Location and ClientSize describe the maximized area, so bounds
            // are only written in the Normal state and a maximized window keeps the bounds stored
            // earlier.
            if (WindowState == FormWindowState.Normal)
            {
                ps.WriteProperty("HelpForm_Width", ClientSize.Width);
                ps.WriteProperty("HelpForm_Height", ClientSize.Height);
                ps.WriteProperty("HelpForm_X", Location.X);
                ps.WriteProperty("HelpForm_Y", Location.Y);
            }
        }
    }
}
