/*
 * A modal dialog that shows any object's properties in a grid; ShowFor binds the object and blocks
 * until the dialog closes.
 */
using System;
using System.Windows.Forms;

namespace SoltaNor.WinApp
{
    public partial class PropertyDialog : Form
    {
        public PropertyDialog()
        {
            InitializeComponent();
        }

        public void ShowFor(IWin32Window win, object obj)
        {
            propertyGrid.SelectedObject = obj;
            ShowDialog(win);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
            // Clearing the selection afterwards drops the grid's reference to the object it was
            // showing.
            propertyGrid.SelectedObject = null;
        }
    }
}
