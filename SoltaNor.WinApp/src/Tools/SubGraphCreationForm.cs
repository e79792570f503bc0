using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SoltaNor.WinApp.Tools
{
    /// <summary>
    /// Asks for the name and description of a new sub-graph module and for the names and order of
    /// its super ports, one list for the in-ports and one for the out-ports; the selected port is
    /// edited in the property grid.
    /// </summary>
    internal class SubGraphCreationForm : Form
    {
        private readonly TextBox txtName;
        private readonly TextBox txtDescription;
        private readonly ListBox lstInPorts;
        private readonly ListBox lstOutPorts;
        private readonly PropertyGrid propertyGrid;
        /// <summary>
        /// These start empty and are replaced through the setters. The form keeps the caller's list
        /// objects, so edits made in the grid change the caller's definitions.
        /// </summary>
        private IList<SuperPortCreationDefinition> inPortDefinitions = new List<SuperPortCreationDefinition>();
        private IList<SuperPortCreationDefinition> outPortDefinitions = new List<SuperPortCreationDefinition>();

        public SubGraphCreationForm()
        {
            Text = "Group to sub-graph";
            ClientSize = new Size(560, 420);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;

            // Rows: name, description, the super-port label, the lists next to the property grid
            // (taking all remaining height), and the buttons spanning both columns.
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 5, Padding = new Padding(6) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            table.RowStyles.Add(new RowStyle(SizeType.Absolute, 26));
            table.RowStyles.Add(new RowStyle(SizeType.Absolute, 52));
            table.RowStyles.Add(new RowStyle(SizeType.Absolute, 20));
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            table.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));

            txtName = new TextBox { Dock = DockStyle.Fill };
            txtDescription = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical };
            lstInPorts = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
            lstOutPorts = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
            propertyGrid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false, HelpVisible = false };
            // Selecting in one list clears the other, so the grid only ever edits a single
            // definition.
            lstInPorts.SelectedIndexChanged += (s, e) => SelectDefinition(lstInPorts, lstOutPorts);
            lstOutPorts.SelectedIndexChanged += (s, e) => SelectDefinition(lstOutPorts, lstInPorts);
            // An edit can change a name or SuperSortIndex, so both lists are rebuilt to show the
            // new text and order.
            propertyGrid.PropertyValueChanged += (s, e) => RefreshLists();

            var lists = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            lists.Panel1.Controls.Add(lstInPorts);
            lists.Panel1.Controls.Add(new Label { Text = "In-ports", Dock = DockStyle.Top, Height = 16 });
            lists.Panel2.Controls.Add(lstOutPorts);
            lists.Panel2.Controls.Add(new Label { Text = "Out-ports", Dock = DockStyle.Top, Height = 16 });

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
            var btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            // OK sets no DialogResult, so BtnOKClick can keep the dialog open when names are
            // invalid.
            var btnOK = new Button { Text = "OK" };
            btnOK.Click += BtnOKClick;
            buttons.Controls.Add(btnCancel);
            buttons.Controls.Add(btnOK);
            AcceptButton = btnOK;
            CancelButton = btnCancel;

            table.Controls.Add(new Label { Text = "Name", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft }, 0, 0);
            table.Controls.Add(txtName, 1, 0);
            table.Controls.Add(new Label { Text = "Description", Dock = DockStyle.Fill }, 0, 1);
            table.Controls.Add(txtDescription, 1, 1);
            table.Controls.Add(new Label { Text = "Super ports", Dock = DockStyle.Fill }, 0, 2);
            table.Controls.Add(lists, 0, 3);
            table.Controls.Add(propertyGrid, 1, 3);
            table.Controls.Add(buttons, 0, 4);
            table.SetColumnSpan(buttons, 2);
            Controls.Add(table);
        }

        public string GraphName
        {
            get { return txtName.Text; }
            set { txtName.Text = value; }
        }

        public string GraphDescription
        {
            get { return txtDescription.Text; }
            set { txtDescription.Text = value; }
        }

        public IList<SuperPortCreationDefinition> InPortDefinitions
        {
            get { return inPortDefinitions; }
            set { inPortDefinitions = value; RefreshLists(); }
        }

        public IList<SuperPortCreationDefinition> OutPortDefinitions
        {
            get { return outPortDefinitions; }
            set { outPortDefinitions = value; RefreshLists(); }
        }

        private void RefreshLists()
        {
            Fill(lstInPorts, inPortDefinitions);
            Fill(lstOutPorts, outPortDefinitions);
        }

        private static void Fill(ListBox lst, IEnumerable<SuperPortCreationDefinition> definitions)
        {
            // The selection is restored by reference and comes back only if the same object is
            // still in the definitions.
            var selected = lst.SelectedItem;
            lst.BeginUpdate();
            lst.Items.Clear();
            // OrderBy is stable, so definitions with equal SuperSortIndex keep their list order.
            foreach (var d in definitions.OrderBy(d => d.SuperSortIndex))
                lst.Items.Add(d);
            lst.SelectedItem = selected;
            lst.EndUpdate();
        }

        private void SelectDefinition(ListBox lst, ListBox other)
        {
            // ClearSelected on the other list raises its SelectedIndexChanged with nothing
            // selected. Returning here keeps that from clearing this list or the grid.
            if (lst.SelectedItem == null) return;
            other.ClearSelected();
            propertyGrid.SelectedObject = lst.SelectedItem;
        }

        /// <summary>
        /// The super ports of one side become the ports of the sub-graph node, so their names must
        /// be given and distinct.
        /// </summary>
        private void BtnOKClick(object sender, EventArgs e)
        {
            // On the first invalid side the message is shown and the dialog stays open. An empty
            // side passes.
            foreach (var definitions in new[] { inPortDefinitions, outPortDefinitions })
            {
                var names = definitions.Select(d => d.SuperPortName).ToList();
                // Each side is checked on its own, so one name may appear once among the in-ports
                // and once among the out-ports.
                if (names.Any(string.IsNullOrEmpty) || names.Distinct().Count() != names.Count)
                {
                    MessageBox.Show(this, "Each super port needs a name of its own.", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
            }
            // Setting DialogResult closes the modal dialog with OK.
            DialogResult = DialogResult.OK;
        }
    }
}
