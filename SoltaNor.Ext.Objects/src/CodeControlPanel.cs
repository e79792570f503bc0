/*
 * A panel that copies the node's CodeName and CodeSource into two text boxes whenever a node is
 * assigned. It writes both values back only when the Compile button is clicked, so edits made in
 * between live only in the text boxes. The panel stays disabled until a non-null node is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SoltaNor.Ext.Objects
{
    /// <summary>
    /// The control panel of <see cref="NCode"/> nodes: edits the name of the static method and
    /// the source; applying the source compiles it.
    /// </summary>
    public class CodeControlPanel : UserControl
    {
        private readonly TextBox txtCodeName = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtCodeSource = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, AcceptsTab = true, AcceptsReturn = true, Font = new Font(FontFamily.GenericMonospace, 9f) };
        private readonly Button btnApply = new Button { Dock = DockStyle.Right, Text = "Compile", Width = 75 };
        private NCode node;

        public CodeControlPanel()
        {
            var top = new Panel { Dock = DockStyle.Top, Height = 24 };
            top.Controls.Add(txtCodeName);
            top.Controls.Add(btnApply);
            // Docked controls lay out from the last one added to the first. The label therefore
            // takes the left edge first, the button takes the right, and the name box fills what
            // remains.
            top.Controls.Add(new Label { Dock = DockStyle.Left, Text = "Method:", Width = 50, TextAlign = ContentAlignment.MiddleLeft });
            Controls.Add(txtCodeSource);
            // The top strip is added last so that it docks first, and the source box then fills
            // the space below it.
            Controls.Add(top);
            btnApply.Click += btnApply_Click;
            Dock = DockStyle.Fill;
            Enabled = false;
        }

        /// <summary>The node whose code is edited; null shows nothing.</summary>
        public NCode Node
        {
            get { return node; }
            set
            {
                // Assigning a node discards any unapplied text. Null disables the panel and
                // empties both boxes.
                node = value;
                Enabled = node != null;
                txtCodeName.Text = node != null ? node.CodeName : "";
                txtCodeSource.Text = node != null ? node.CodeSource : "";
            }
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            // With no node set there is nothing to write to, so the click does nothing. When a
            // node is set, both values are written back even if they are unchanged.
            if (node == null) return;
            node.CodeName = txtCodeName.Text;
            node.CodeSource = txtCodeSource.Text;
        }
    }
}
