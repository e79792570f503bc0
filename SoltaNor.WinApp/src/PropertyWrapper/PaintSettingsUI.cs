/*
 * Gives the paint settings editor a row to pick a system style and apply it, or to load or save a
 * .dynstyle file through file dialogs. GuiCore must be set to fill the style list and to locate
 * the styles folder the dialogs start in. PaintSettings must be set before any button is used,
 * since loading and saving work directly on it. After a successful load, the PropertyGrid controls
 * that sit directly in the parent are refreshed so they show the new values.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;

namespace SoltaNor.WinApp.PropertyWrapper
{
    /// <summary>
    /// Panel below the paint settings: applies one of the system style files, or loads and saves
    /// the paint settings as a style file (.dynstyle). Loading raises PaintSettings.Changed, so
    /// every editor repaints.
    /// </summary>
    internal class PaintSettingsUI : UserControl
    {
        private const string StyleFilter = "SoltaNor styles (*.dynstyle)|*.dynstyle|All files (*.*)|*.*";

        private readonly ComboBox cmbStyles;
        private GUICore guiCore;

        public PaintSettingsUI()
        {
            // DropDownList only lets the user pick a listed style, not type a name.
            cmbStyles = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
            var btnApply = new Button { Text = "Apply", AutoSize = true };
            btnApply.Click += (s, e) =>
            {
                // With no GuiCore or no system styles the list is empty, nothing is selected and
                // Apply does nothing.
                if (cmbStyles.SelectedItem != null)
                    LoadStyle(((StyleFile)cmbStyles.SelectedItem).Path);
            };
            var btnLoad = new Button { Text = "Load...", AutoSize = true };
            btnLoad.Click += BtnLoadClick;
            var btnSave = new Button { Text = "Save...", AutoSize = true };
            btnSave.Click += BtnSaveClick;

            var flow = new FlowLayoutPanel { Dock = DockStyle.Fill };
            flow.Controls.AddRange(new Control[] { cmbStyles, btnApply, btnLoad, btnSave });
            Controls.Add(flow);
            Height = 64;
        }

        public GUICore GuiCore
        {
            get { return guiCore; }
            set
            {
                guiCore = value;
                // Setting GuiCore again replaces the list rather than appending to it; null leaves
                // the list empty.
                cmbStyles.Items.Clear();
                if (guiCore != null)
                    cmbStyles.Items.AddRange(guiCore.SystemStyleFiles.Select(f => (object)new StyleFile(f)).ToArray());
            }
        }

        public PaintSettings PaintSettings { get; set; }

        private string StylesFolder
        {
            // Null without a GuiCore; the dialogs then open in their default folder, as they also
            // do when the styles folder does not exist.
            get { return guiCore != null ? Path.Combine(guiCore.Runtime.Configuration.SystemPath, "styles") : null; }
        }

        private void BtnLoadClick(object sender, EventArgs e)
        {
            using (var ofd = new OpenFileDialog { Filter = StyleFilter })
            {
                if (StylesFolder != null && Directory.Exists(StylesFolder))
                    ofd.InitialDirectory = StylesFolder;
                if (ofd.ShowDialog(this) == DialogResult.OK)
                    LoadStyle(ofd.FileName);
            }
        }

        private void BtnSaveClick(object sender, EventArgs e)
        {
            using (var sfd = new SaveFileDialog { Filter = StyleFilter, DefaultExt = "dynstyle" })
            {
                if (StylesFolder != null && Directory.Exists(StylesFolder))
                    sfd.InitialDirectory = StylesFolder;
                if (sfd.ShowDialog(this) != DialogResult.OK)
                    return;
                try
                {
                    PaintSettings.SaveToFile(sfd.FileName);
                }
                catch (Exception x)
                {
                    MessageBox.Show(this, x.Message, sfd.FileName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// The property grid beside this panel shows the same settings, so it is refreshed after
        /// loading.
        /// </summary>
        private void LoadStyle(string file)
        {
            try
            {
                PaintSettings.LoadFromFile(file);
            }
            catch (Exception x)
            {
                CoreTrace.Warning(0, "Loading the style file failed: " + file, x);
                MessageBox.Show(this, x.Message, file, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Returning here skips the grid refresh when nothing was loaded.
                return;
            }
            // Only grids directly in Parent.Controls are found; a grid nested deeper in the parent
            // is not refreshed.
            if (Parent != null)
                foreach (var grid in Parent.Controls.OfType<PropertyGrid>())
                    grid.Refresh();
        }

        private class StyleFile
        {
            public StyleFile(string path)
            {
                Path = path;
            }

            public string Path { get; private set; }

            public override string ToString()
            {
                // The combo box shows this text, so each style appears by file name without folder
                // or extension; for example, a path ending in dark.dynstyle shows as dark.
                return System.IO.Path.GetFileNameWithoutExtension(Path);
            }
        }
    }
}
