/*
 * Shows a directory cockpit element's folder in a read-only text box and lets the user change it
 * only through a folder dialog. Attaching shows the current value and subscribes to ValueChanged.
 * An accepted dialog sends a new DirectoryInfo with UpdateValue. The box text is set only in
 * ExtValueChangedHandler, not from the dialog.
 */
using System;
using System.IO;
using System.Windows.Forms;
using SoltaNor.Ext.Cockpit.Model;

namespace SoltaNor.WinApp.Cockpit
{
    /// <summary>
    /// Shows the chosen folder; the button opens a folder dialog.
    /// </summary>
    public class DirectoryControl : BaseCockpitInputControl
    {
        private readonly TextBox txtValue;

        public DirectoryControl()
        {
            var btnBrowse = new Button { Dock = DockStyle.Right, Width = 28, Text = "..." };
            btnBrowse.Click += BtnBrowseClickHandler;
            txtValue = new TextBox { Dock = DockStyle.Fill, ReadOnly = true };
            // The fill-docked box is added before the right-docked button. WinForms lays out
            // docked controls from the last added to the first, so the button takes its strip and
            // the box fills the rest.
            panelContent.Controls.Add(txtValue);
            panelContent.Controls.Add(btnBrowse);
        }

        private DirectoryCockpitExtension DirectoryExt { get { return Extension as DirectoryCockpitExtension; } }

        protected override void OnCockpitExtensionAttaching()
        {
            base.OnCockpitExtensionAttaching();
            if (DirectoryExt == null) return;
            ExtValueChangedHandler(DirectoryExt, EventArgs.Empty);
            BeginSyncedListeningToEvent(DirectoryExt, "ValueChanged", ExtValueChangedHandler);
        }

        protected override void OnCockpitExtensionRemoving()
        {
            if (DirectoryExt != null)
                EndSyncedListeningToEvent(DirectoryExt, "ValueChanged", ExtValueChangedHandler);
            base.OnCockpitExtensionRemoving();
        }

        private void BtnBrowseClickHandler(object sender, EventArgs e)
        {
            if (DirectoryExt == null) return;
            using (var dlg = new FolderBrowserDialog())
            {
                // With a current folder the dialog starts there; otherwise it keeps its default
                // start folder.
                if (DirectoryExt.Value != null)
                    dlg.SelectedPath = DirectoryExt.Value.FullName;
                // A cancelled dialog leaves the element unchanged.
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    DirectoryExt.UpdateValue(new DirectoryInfo(dlg.SelectedPath));
            }
        }

        private void ExtValueChangedHandler(object sender, EventArgs e)
        {
            // A null value shows as an empty box.
            txtValue.Text = DirectoryExt.Value != null ? DirectoryExt.Value.FullName : "";
        }
    }
}
