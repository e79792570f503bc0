/*
 * Provides a dock-panel window whose only content is its document's editor control, stretched to
 * fill the window. The icon comes from the same resource that Document.Icon returns.
 */
namespace SoltaNor.WinApp
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using SoltaNor.Core;
    using SoltaNor.Ext.Visual;
    using SoltaNor.Model;
    using SoltaNor.WinApp.Properties;
    using SoltaNor.WinApp.Tools;
    using WeifenLuo.WinFormsUI.Docking;

    internal class DocumentView : DockContent
    {
        private readonly Document doc;
        private IContainer components;

        public DocumentView(Document doc)
        {
            this.doc = doc;

            InitializeComponent();

            Icon = Resources.ico_DNProject;

            // Docking the control to fill the view makes it resize with the tab.
            Document.EditorControl.Dock = DockStyle.Fill;
            Controls.Add(Document.EditorControl);
        }

        public Document Document
        {
            get { return doc; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(426, 372);
            this.Name = "DocumentView";
            this.Text = "DocumentView";
            this.ResumeLayout(false);
        }
    }
}
