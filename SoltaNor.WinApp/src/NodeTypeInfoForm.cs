/*
 * ShowFor sets up the window for one node type and then shows it non-modally over the GUI host. It
 * fills the labels, asks NodeHelpFileGenerator for the path and remembers it in helpFile. It puts
 * either the file's text or the generated skeleton into the text box. SaveHelpFile writes the text
 * box to the remembered path, so ShowFor has to run before Save can be used.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.WinApp.Properties;

namespace SoltaNor.WinApp
{
    /// <summary>
    /// Shows what the node library knows about a node type and lets its help file be edited: the
    /// file at the help path of the type is loaded; a missing file starts from the generated
    /// skeleton and is written on Save.
    /// </summary>
    internal class NodeTypeInfoForm : Form
    {
        private readonly GUICore core;
        private readonly Label lblInfo;
        private readonly Label lblFile;
        private readonly TextBox txtHelp;
        private readonly Button btnSave;
        /// <summary>
        /// Set by ShowFor; null when the configuration has no help folder, and Save is then
        /// disabled.
        /// </summary>
        private string helpFile;

        public NodeTypeInfoForm(GUICore core)
        {
            this.core = core;
            ClientSize = new Size(600, 480);
            Icon = Resources.ico_Help;
            ShowInTaskbar = false;

            lblInfo = new Label { Dock = DockStyle.Top, Height = 76, Padding = new Padding(6) };
            lblFile = new Label { Dock = DockStyle.Top, Height = 22, Padding = new Padding(6, 0, 6, 0), AutoEllipsis = true };
            txtHelp = new TextBox
            {
                Dock = DockStyle.Fill,
                Multiline = true,
                ScrollBars = ScrollBars.Both,
                WordWrap = false,
                AcceptsTab = true,
                Font = new Font(FontFamily.GenericMonospace, 9f)
            };
            var panelButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32, FlowDirection = FlowDirection.RightToLeft };
            var btnClose = new Button { Text = "Close" };
            btnClose.Click += (s, e) => Close();
            btnSave = new Button { Text = "Save" };
            btnSave.Click += (s, e) => SaveHelpFile();
            // With RightToLeft flow the first button added sits at the right edge, so Close ends
            // up rightmost with Save to its left.
            panelButtons.Controls.Add(btnClose);
            panelButtons.Controls.Add(btnSave);

            // Docked controls are laid out from the end of the Controls collection, so the Fill
            // text box is added first and gets the space the top labels and bottom button panel
            // leave.
            Controls.Add(txtHelp);
            Controls.Add(lblFile);
            Controls.Add(lblInfo);
            Controls.Add(panelButtons);
            CancelButton = btnClose;
        }

        public void ShowFor(Type nodeType)
        {
            var wrapper = new NodeFactory.NodeTypeWrapper(nodeType);
            Text = wrapper.Caption;
            lblInfo.Text = string.Format("{0}\n{1}\n{2}\n{3}", wrapper.Caption, wrapper.Group, nodeType.FullName, wrapper.Description);

            var gen = new NodeHelpFileGenerator(nodeType);
            helpFile = gen.GenerateHelpFilePath(core);
            btnSave.Enabled = helpFile != null;
            if (helpFile != null && File.Exists(helpFile))
            {
                lblFile.Text = helpFile;
                try
                {
                    txtHelp.Text = File.ReadAllText(helpFile);
                }
                catch (Exception e)
                {
                    lblFile.Text = Resources.NodeTypeInfoForm_HelpFileError + " " + e.Message;
                    // A file that exists but cannot be read disables Save, so it is not
                    // overwritten with whatever the text box holds.
                    btnSave.Enabled = false;
                }
            }
            else
            {
                lblFile.Text = Resources.NodeTypeInfoForm_HelpFileNotFound + " " + helpFile;
                txtHelp.Text = gen.GenerateText();
            }
            Show(core.GuiHost);
        }

        private void SaveHelpFile()
        {
            try
            {
                // CreateDirectory also creates any missing nodes/assembly/namespace folders and
                // does nothing when they already exist.
                Directory.CreateDirectory(Path.GetDirectoryName(helpFile));
                File.WriteAllText(helpFile, txtHelp.Text);
                lblFile.Text = helpFile;
            }
            catch (Exception e)
            {
                MessageBox.Show(this, e.Message, Resources.ViewNodeLib_HelpFileWriteError, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }
    }
}
