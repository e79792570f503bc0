namespace SoltaNor.Ext.Objects
{
  partial class TypeSelector
  {
    private System.ComponentModel.IContainer components;

    protected override void Dispose(bool disposing)
    {
      if(disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TypeSelector));
      this.cmbAssembly = new System.Windows.Forms.ComboBox();
      this.lblAssembly = new System.Windows.Forms.Label();
      this.lblType = new System.Windows.Forms.Label();
      this.cmbType = new System.Windows.Forms.ComboBox();
      this.cmbNamespace = new System.Windows.Forms.ComboBox();
      this.lblNamespace = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // cmbAssembly
      // 
      resources.ApplyResources(this.cmbAssembly, "cmbAssembly");
      this.cmbAssembly.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbAssembly.FormattingEnabled = true;
      this.cmbAssembly.Name = "cmbAssembly";
      this.cmbAssembly.SelectedIndexChanged += new System.EventHandler(this.cmbAssembly_SelectedIndexChanged);
      // 
      // lblAssembly
      // 
      resources.ApplyResources(this.lblAssembly, "lblAssembly");
      this.lblAssembly.Name = "lblAssembly";
      // 
      // lblType
      // 
      resources.ApplyResources(this.lblType, "lblType");
      this.lblType.Name = "lblType";
      // 
      // cmbType
      // 
      resources.ApplyResources(this.cmbType, "cmbType");
      this.cmbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbType.FormattingEnabled = true;
      this.cmbType.Name = "cmbType";
      this.cmbType.SelectedIndexChanged += new System.EventHandler(this.cmbType_SelectedIndexChanged);
      // 
      // cmbNamespace
      // 
      resources.ApplyResources(this.cmbNamespace, "cmbNamespace");
      this.cmbNamespace.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbNamespace.FormattingEnabled = true;
      this.cmbNamespace.Name = "cmbNamespace";
      this.cmbNamespace.SelectedIndexChanged += new System.EventHandler(this.cmbNamespace_SelectedIndexChanged);
      // 
      // lblNamespace
      // 
      resources.ApplyResources(this.lblNamespace, "lblNamespace");
      this.lblNamespace.Name = "lblNamespace";
      // 
      // TypeSelector
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.lblNamespace);
      this.Controls.Add(this.lblType);
      this.Controls.Add(this.cmbNamespace);
      this.Controls.Add(this.lblAssembly);
      this.Controls.Add(this.cmbType);
      this.Controls.Add(this.cmbAssembly);
      this.MinimumSize = new System.Drawing.Size(80, 120);
      this.Name = "TypeSelector";
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.ComboBox cmbAssembly;
    private System.Windows.Forms.Label lblAssembly;
    private System.Windows.Forms.Label lblType;
    private System.Windows.Forms.ComboBox cmbType;
    private System.Windows.Forms.ComboBox cmbNamespace;
    private System.Windows.Forms.Label lblNamespace;
  }
}
