/*
 * Shows a list of command parameters on the left and the selected one in a property grid, where
 * its settings are edited in place. ShowDialog binds the caller's list before showing the form and
 * returns the form's dialog result.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using SoltaNor.Lib.Shell.Properties;

namespace SoltaNor.Lib.Shell
{
    /// <summary>
    /// Edits the parameters of an NCommand node (IsTrigger, IsVisible) in a property grid.
    /// </summary>
    public class CommandParameterConfigDialog : Form
    {
        private readonly ListBox lstParameters = new ListBox { Dock = DockStyle.Left, Width = 160 };
        private readonly PropertyGrid propertyGrid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false };
        private readonly Button btnOk = new Button { Dock = DockStyle.Bottom, Text = "OK", DialogResult = DialogResult.OK };

        public CommandParameterConfigDialog()
        {
            Text = Resources.CommandParameterConfigDialog_Text;
            Width = 460;
            Height = 320;
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(propertyGrid);
            Controls.Add(lstParameters);
            Controls.Add(btnOk);
            AcceptButton = btnOk;
            lstParameters.DisplayMember = "Name";
            // The grid gets the selected list item itself rather than a copy, so edits change the
            // objects in the caller's list directly.
            lstParameters.SelectedIndexChanged += (s, e) => propertyGrid.SelectedObject = lstParameters.SelectedItem;
        }

        public DialogResult ShowDialog(IWin32Window owner, List<NCommand.Parameter> parameters)
        {
            // Clearing the data source first makes the list bind afresh even when the same list
            // instance is passed again.
            lstParameters.DataSource = null;
            lstParameters.DataSource = parameters;
            return ShowDialog(owner);
        }
    }
}
