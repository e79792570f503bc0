namespace SoltaNor.Ext.Objects
{
    partial class MethodSelector
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblMethod = new global::System.Windows.Forms.Label();
            this.cmbMethod = new global::System.Windows.Forms.ComboBox();
            this.typeSelector = new global::SoltaNor.Ext.Objects.TypeSelector();
            this.SuspendLayout();
            // 
            // lblMethod
            // 
            this.lblMethod.AutoSize = true;
            this.lblMethod.Enabled = false;
            this.lblMethod.Location = new global::System.Drawing.Point(0, 120);
            this.lblMethod.Name = "lblMethod";
            this.lblMethod.Size = new global::System.Drawing.Size(52, 13);
            this.lblMethod.TabIndex = 0;
            this.lblMethod.Text = "Methode:";
            // 
            // cmbMethod
            // 
            this.cmbMethod.Anchor = ((global::System.Windows.Forms.AnchorStyles)(((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Left) 
            | global::System.Windows.Forms.AnchorStyles.Right)));
            this.cmbMethod.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbMethod.Enabled = false;
            this.cmbMethod.FormattingEnabled = true;
            this.cmbMethod.Location = new global::System.Drawing.Point(3, 136);
            this.cmbMethod.Name = "cmbMethod";
            this.cmbMethod.Size = new global::System.Drawing.Size(194, 21);
            this.cmbMethod.TabIndex = 1;
            this.cmbMethod.SelectedIndexChanged += new global::System.EventHandler(this.cmbMethod_SelectedIndexChanged);
            // 
            // typeSelector
            // 
            this.typeSelector.Dock = global::System.Windows.Forms.DockStyle.Top;
            this.typeSelector.Location = new global::System.Drawing.Point(0, 0);
            this.typeSelector.MinimumSize = new global::System.Drawing.Size(80, 120);
            this.typeSelector.Name = "typeSelector";
            this.typeSelector.Size = new global::System.Drawing.Size(200, 120);
            this.typeSelector.TabIndex = 2;
            this.typeSelector.Type = null;
            this.typeSelector.TypeSelected += new global::System.EventHandler(this.typeSelector_TypeSelected);
            // 
            // MethodSelector
            // 
            this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.typeSelector);
            this.Controls.Add(this.cmbMethod);
            this.Controls.Add(this.lblMethod);
            this.MinimumSize = new global::System.Drawing.Size(80, 160);
            this.Name = "MethodSelector";
            this.Size = new global::System.Drawing.Size(200, 160);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private global::System.Windows.Forms.Label lblMethod;
        private global::System.Windows.Forms.ComboBox cmbMethod;
        private TypeSelector typeSelector;
    }
}
