/*
 * Shows a file cockpit element's path in a read-only text box and changes it only through a file
 * dialog. The dialog is built on each click from the element's current settings. Attaching shows
 * the value and subscribes to ValueChanged. An accepted dialog sends a new FileInfo with
 * UpdateValue, and the box text is set only in ExtValueChangedHandler.
 */
using System;
using System.IO;
using System.Windows.Forms;
using SoltaNor.Ext.Cockpit.Model;

namespace SoltaNor.WinApp.Cockpit
{
    /// <summary>
    /// Shows the chosen file; the button opens an open or save dialog, as the element's browse
    /// type says, with the element's filter, default extension and title.
    /// </summary>
    public class FileControl : BaseCockpitInputControl
    {
        private readonly TextBox txtValue;

        public FileControl()
        {
            var btnBrowse = new Button { Dock = DockStyle.Right, Width = 28, Text = "..." };
            btnBrowse.Click += BtnBrowseClickHandler;
            txtValue = new TextBox { Dock = DockStyle.Fill, ReadOnly = true };
            // The fill-docked box is added first so the right-docked button, laid out before it,
            // keeps its strip.
            panelContent.Controls.Add(txtValue);
            panelContent.Controls.Add(btnBrowse);
        }

        private FileCockpitExtension FileExt { get { return Extension as FileCockpitExtension; } }

        protected override void OnCockpitExtensionAttaching()
        {
            base.OnCockpitExtensionAttaching();
            if (FileExt == null) return;
            ExtValueChangedHandler(FileExt, EventArgs.Empty);
            BeginSyncedListeningToEvent(FileExt, "ValueChanged", ExtValueChangedHandler);
        }

        protected override void OnCockpitExtensionRemoving()
        {
            if (FileExt != null)
                EndSyncedListeningToEvent(FileExt, "ValueChanged", ExtValueChangedHandler);
            base.OnCockpitExtensionRemoving();
        }

        private void BtnBrowseClickHandler(object sender, EventArgs e)
        {
            if (FileExt == null) return;
            // Any browse type other than Save gets an open dialog, and the using block disposes
            // whichever dialog was made.
            using (FileDialog dlg = FileExt.BrowseType.Value == FileBrowseType.Save ? (FileDialog)new SaveFileDialog() : new OpenFileDialog())
            {
                dlg.Filter = FileExt.Filter.Value;
                dlg.DefaultExt = FileExt.DefaultExt.Value;
                dlg.Title = FileExt.Title.Value;
                // With a current file the dialog opens in its folder with its name filled in. For
                // example, C:\data\a.csv gives the folder C:\data and the name a.csv.
                if (FileExt.Value != null)
                {
                    dlg.InitialDirectory = FileExt.Value.DirectoryName;
                    dlg.FileName = FileExt.Value.Name;
                }
                // A cancelled dialog leaves the element unchanged.
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    FileExt.UpdateValue(new FileInfo(dlg.FileName));
            }
        }

        private void ExtValueChangedHandler(object sender, EventArgs e)
        {
            // A null value shows as an empty box.
            txtValue.Text = FileExt.Value != null ? FileExt.Value.FullName : "";
        }
    }
}
