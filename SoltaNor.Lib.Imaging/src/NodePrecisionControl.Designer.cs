namespace SoltaNor.Lib.Imaging
{
	partial class NodePrecisionControl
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NodePrecisionControl));
			this.lblPrecision = new System.Windows.Forms.Label();
			this.cmbPrecision = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// lblPrecision
			// 
			resources.ApplyResources(this.lblPrecision, "lblPrecision");
			this.lblPrecision.Name = "lblPrecision";
			// 
			// cmbPrecision
			// 
			resources.ApplyResources(this.cmbPrecision, "cmbPrecision");
			this.cmbPrecision.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbPrecision.FormattingEnabled = true;
			this.cmbPrecision.Name = "cmbPrecision";
			this.cmbPrecision.SelectedIndexChanged += new System.EventHandler(this.CmbPrecisionSelectedIndexChanged);
			// 
			// NodePrecisionControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.cmbPrecision);
			this.Controls.Add(this.lblPrecision);
			this.Name = "NodePrecisionControl";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label lblPrecision;
		private System.Windows.Forms.ComboBox cmbPrecision;
	}
}
