namespace SoltaNor.WinApp.Cockpit
{
    partial class BaseCockpitInputControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BaseCockpitInputControl));
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.chkAutoPublish = new System.Windows.Forms.CheckBox();
            this.btnPublish = new System.Windows.Forms.Button();
            this.panelTitle.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelTitle
            // 
            resources.ApplyResources(this.panelTitle, "panelTitle");
            this.panelTitle.Controls.Add(this.btnPublish);
            this.panelTitle.Controls.Add(this.chkAutoPublish);
            this.toolTip.SetToolTip(this.panelTitle, resources.GetString("panelTitle.ToolTip"));
            this.panelTitle.Controls.SetChildIndex(this.chkAutoPublish, 0);
            this.panelTitle.Controls.SetChildIndex(this.btnPublish, 0);
			
			// 
            // panelContent
            // 
            resources.ApplyResources(this.panelContent, "panelContent");
            this.toolTip.SetToolTip(this.panelContent, resources.GetString("panelContent.ToolTip"));
			
            // 
            // chkAutoPublish
            // 
            resources.ApplyResources(this.chkAutoPublish, "chkAutoPublish");
            this.chkAutoPublish.BackColor = System.Drawing.SystemColors.Highlight;
            this.chkAutoPublish.Checked = true;
            this.chkAutoPublish.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkAutoPublish.Name = "chkAutoPublish";
            this.toolTip.SetToolTip(this.chkAutoPublish, resources.GetString("chkAutoPublish.ToolTip"));
            this.chkAutoPublish.UseVisualStyleBackColor = false;
            this.chkAutoPublish.CheckedChanged += new System.EventHandler(this.ChkAutoPublishCheckedChangedHandler);
            // 
            // btnPublish
            // 
            resources.ApplyResources(this.btnPublish, "btnPublish");
            this.btnPublish.Name = "btnPublish";
            this.toolTip.SetToolTip(this.btnPublish, resources.GetString("btnPublish.ToolTip"));
            this.btnPublish.UseVisualStyleBackColor = true;
            this.btnPublish.Click += new System.EventHandler(this.BtnPublishClickHandler);
            // 
            // BaseCockpitInputControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "BaseCockpitInputControl";
            this.toolTip.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.panelTitle.ResumeLayout(false);
            this.ResumeLayout(false);
        }
		

        #endregion
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.CheckBox chkAutoPublish;
        private System.Windows.Forms.Button btnPublish;
    }
}
