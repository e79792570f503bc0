using System.Windows.Forms;

namespace SoltaNor.WinApp
{
    /// <summary>
    /// Borderless form hosted as a child control so it can act as an MDI container inside another
    /// window.
    /// </summary>
    class MdiContainerPanel : Form
    {
        public MdiContainerPanel()
        {
            InitializeComponent();
            // Must leave top-level mode before being added as a child control; Windows Forms
            // rejects adding a top-level form to a control.
            SetTopLevel(false);
            Visible = true;
        }

        #region Windows Form Designer generated code
        // <summary>
        // Required method for Designer support - do not modify
        // the contents of this method with the code editor.
        // </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // MdiContainerPanel
            // 
            this.ClientSize = new System.Drawing.Size(400, 300);
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.IsMdiContainer = true;
            this.Name = "MdiContainerPanel";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
        }
        #endregion
    }
}
