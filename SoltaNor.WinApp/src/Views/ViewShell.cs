/*
 * Hosts the application's GraphicalShell in a bottom-docked view when the core provides one as an
 * asset. The control and the shell are linked both ways: the control is told to use the shell and
 * the shell is given the control, after which the buffer window is moved to position 0, 0. Without
 * a shell asset, the view stays empty and a warning is traced.
 */
using WeifenLuo.WinFormsUI.Docking;
using SoltaNor.Core;
using de.torriren.shell;

namespace SoltaNor.WinApp.Views
{
    /// <summary>
    /// The view to display the application shell
    /// </summary>
    internal class ViewShell : AbstractView
    {
        public const string ID = "View.Shell";

        public override string ViewId
        {
            get { return ID; }
        }

        /// <summary>
        /// Stays null when the core has no GraphicalShell asset.
        /// </summary>
        private readonly GraphicalShellControl shellControl;

        /// <summary>
        /// Creates a new instance of the view
        /// </summary>
        /// <param name="core"></param>
        public ViewShell(GUICore core)
            : base(ViewPosition.Bottom)
        {
            Text = Properties.Resources.Shell_Title;
            Icon = (System.Drawing.Icon)de.torriren.shell.Properties.Resources.ApplicationCoreShell;

            var shell = core.GetAsset<GraphicalShell>();
            if (shell != null)
            {
                shellControl = new GraphicalShellControl();
                shellControl.BorderStyle = System.Windows.Forms.BorderStyle.None;
                shellControl.Dock = System.Windows.Forms.DockStyle.Fill;
                shellControl.UseShell(shell);
                shell.GraphicalShellControl = shellControl;
                // Runs only after both sides of the link are set, and before the control is added
                // to the view.
                shell.MoveBufferWindowPosition(0, 0);
                Controls.Add(shellControl);
                CoreTrace.Verbose(733, Properties.Resources.ViewShell_ApplicationCoreShellInitialization);
            }
            else
                CoreTrace.Warning(734, Properties.Resources.ViewShell_ApplicationCoreShellInitializationFailed);
        }
    }
}
