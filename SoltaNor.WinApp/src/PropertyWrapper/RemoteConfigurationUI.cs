using System;
using System.Drawing;
using System.Windows.Forms;
using SoltaNor.Ext.Remoting;
using SoltaNor.WinApp.Properties;

namespace SoltaNor.WinApp.PropertyWrapper
{
    /// <summary>
    /// Panel below the web server settings: shows whether the current user may listen on the
    /// configured port (the HTTP URL reservation) and grants or deletes that permission through
    /// the permission manager.
    /// </summary>
    internal class RemoteConfigurationUI : UserControl
    {
        private readonly PermissionManager permissionManager;
        private readonly Label lblState;

        public RemoteConfigurationUI(PermissionManager permissionManager)
        {
            this.permissionManager = permissionManager;

            lblState = new Label { Dock = DockStyle.Top, Height = 40, Padding = new Padding(4) };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
            var btnCheck = new Button { Text = "Check", AutoSize = true };
            btnCheck.Click += (s, e) => Run(permissionManager.CheckPermission);
            var btnGrant = new Button { Text = "Grant", Image = Resources.img_UAC, ImageAlign = ContentAlignment.MiddleLeft, TextImageRelation = TextImageRelation.ImageBeforeText, AutoSize = true };
            btnGrant.Click += (s, e) => Run(permissionManager.GrantPermission);
            var btnDelete = new Button { Text = "Delete", Image = Resources.img_UAC, ImageAlign = ContentAlignment.MiddleLeft, TextImageRelation = TextImageRelation.ImageBeforeText, AutoSize = true };
            btnDelete.Click += (s, e) => Run(() => !permissionManager.DeletePermission());
            buttons.Controls.Add(btnCheck);
            buttons.Controls.Add(btnGrant);
            buttons.Controls.Add(btnDelete);

            Controls.Add(buttons);
            Controls.Add(lblState);
            Height = 80;
            Run(permissionManager.CheckPermission);
        }

        /// <summary>
        /// The action returns whether the permission is present afterwards. The manager runs
        /// netsh, so where that tool is missing the failure is shown instead.
        /// </summary>
        private void Run(Func<bool> action)
        {
            try
            {
                lblState.Text = action()
                    ? "The current user may listen on the web server's port."
                    : "The current user has no permission to listen on the web server's port.";
            }
            catch (Exception e)
            {
                lblState.Text = "The permission could not be checked: " + e.Message;
            }
        }
    }
}
