namespace SoltaNor.Lib.Imaging.Levels
{
    partial class PhotoTransferFunctionControl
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
            this.chkAutoUpdate = new System.Windows.Forms.CheckBox();
            this.btnActivate = new System.Windows.Forms.Button();
            this.npcBlack = new SoltaNor.Ext.Visual.Controls.NumericParameterControl();
            this.npcWhite = new SoltaNor.Ext.Visual.Controls.NumericParameterControl();
            this.bpcInvert = new SoltaNor.Ext.Visual.Controls.BooleanParameterControl();
            this.npcLow = new SoltaNor.Ext.Visual.Controls.NumericParameterControl();
            this.npcMid = new SoltaNor.Ext.Visual.Controls.NumericParameterControl();
            this.npcHigh = new SoltaNor.Ext.Visual.Controls.NumericParameterControl();
            this.npcGamma = new SoltaNor.Ext.Visual.Controls.NumericParameterControl();
            this.npcContrast = new SoltaNor.Ext.Visual.Controls.NumericParameterControl();
            this.npcBrightness = new SoltaNor.Ext.Visual.Controls.NumericParameterControl();
            this.npcIntensity = new SoltaNor.Ext.Visual.Controls.NumericParameterControl();
            this.SuspendLayout();
            // 
            // chkAutoUpdate
            // 
            this.chkAutoUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkAutoUpdate.AutoSize = true;
            this.chkAutoUpdate.Checked = true;
            this.chkAutoUpdate.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkAutoUpdate.Location = new System.Drawing.Point(3, 306);
            this.chkAutoUpdate.Name = "chkAutoUpdate";
            this.chkAutoUpdate.Size = new System.Drawing.Size(133, 17);
            this.chkAutoUpdate.TabIndex = 10;
            this.chkAutoUpdate.Text = "automatisch Aktivieren";
            this.chkAutoUpdate.UseVisualStyleBackColor = true;
            // 
            // btnActivate
            // 
            this.btnActivate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnActivate.Location = new System.Drawing.Point(188, 302);
            this.btnActivate.Name = "btnActivate";
            this.btnActivate.Size = new System.Drawing.Size(73, 23);
            this.btnActivate.TabIndex = 11;
            this.btnActivate.Text = "Aktivieren";
            this.btnActivate.UseVisualStyleBackColor = true;
            this.btnActivate.Click += new System.EventHandler(this.btnActivate_Click);
            // 
            // npcBlack
            // 
            this.npcBlack.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.npcBlack.Caption = "Schwarz";
            this.npcBlack.DefaultValue = 0;
            this.npcBlack.Location = new System.Drawing.Point(3, 243);
            this.npcBlack.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.npcBlack.Maximum = 1;
            this.npcBlack.Minimum = -1;
            this.npcBlack.Name = "npcBlack";
            this.npcBlack.Port = null;
            this.npcBlack.Size = new System.Drawing.Size(255, 30);
            this.npcBlack.Step = 0.01;
            this.npcBlack.TabIndex = 8;
            this.npcBlack.Value = 0;
            this.npcBlack.ValueChanged += new System.EventHandler(this.ParameterValueChanged);
            // 
            // npcWhite
            // 
            this.npcWhite.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.npcWhite.Caption = "Weiß";
            this.npcWhite.DefaultValue = 0;
            this.npcWhite.Location = new System.Drawing.Point(3, 123);
            this.npcWhite.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.npcWhite.Maximum = 1;
            this.npcWhite.Minimum = -1;
            this.npcWhite.Name = "npcWhite";
            this.npcWhite.Port = null;
            this.npcWhite.Size = new System.Drawing.Size(255, 30);
            this.npcWhite.Step = 0.01;
            this.npcWhite.TabIndex = 4;
            this.npcWhite.Value = 0;
            this.npcWhite.ValueChanged += new System.EventHandler(this.ParameterValueChanged);
            // 
            // bpcInvert
            // 
            this.bpcInvert.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.bpcInvert.Caption = "Invertieren";
            this.bpcInvert.DefaultValue = false;
            this.bpcInvert.Location = new System.Drawing.Point(3, 273);
            this.bpcInvert.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.bpcInvert.Name = "bpcInvert";
            this.bpcInvert.Port = null;
            this.bpcInvert.Size = new System.Drawing.Size(255, 30);
            this.bpcInvert.TabIndex = 9;
            this.bpcInvert.Value = false;
            this.bpcInvert.ValueChanged += new System.EventHandler(this.ParameterValueChanged);
            // 
            // npcLow
            // 
            this.npcLow.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.npcLow.Caption = "Tiefen";
            this.npcLow.DefaultValue = 0;
            this.npcLow.Location = new System.Drawing.Point(3, 213);
            this.npcLow.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.npcLow.Maximum = 1;
            this.npcLow.Minimum = -1;
            this.npcLow.Name = "npcLow";
            this.npcLow.Port = null;
            this.npcLow.Size = new System.Drawing.Size(255, 30);
            this.npcLow.Step = 0.01;
            this.npcLow.TabIndex = 7;
            this.npcLow.Value = 0;
            this.npcLow.ValueChanged += new System.EventHandler(this.ParameterValueChanged);
            // 
            // npcMid
            // 
            this.npcMid.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.npcMid.Caption = "Mitten";
            this.npcMid.DefaultValue = 0;
            this.npcMid.Location = new System.Drawing.Point(3, 183);
            this.npcMid.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.npcMid.Maximum = 1;
            this.npcMid.Minimum = -1;
            this.npcMid.Name = "npcMid";
            this.npcMid.Port = null;
            this.npcMid.Size = new System.Drawing.Size(255, 30);
            this.npcMid.Step = 0.01;
            this.npcMid.TabIndex = 6;
            this.npcMid.Value = 0;
            this.npcMid.ValueChanged += new System.EventHandler(this.ParameterValueChanged);
            // 
            // npcHigh
            // 
            this.npcHigh.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.npcHigh.Caption = "Höhen";
            this.npcHigh.DefaultValue = 0;
            this.npcHigh.Location = new System.Drawing.Point(3, 153);
            this.npcHigh.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.npcHigh.Maximum = 1;
            this.npcHigh.Minimum = -1;
            this.npcHigh.Name = "npcHigh";
            this.npcHigh.Port = null;
            this.npcHigh.Size = new System.Drawing.Size(255, 30);
            this.npcHigh.Step = 0.01;
            this.npcHigh.TabIndex = 5;
            this.npcHigh.Value = 0;
            this.npcHigh.ValueChanged += new System.EventHandler(this.ParameterValueChanged);
            // 
            // npcGamma
            // 
            this.npcGamma.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.npcGamma.Caption = "Gamma";
            this.npcGamma.DefaultValue = 1;
            this.npcGamma.Location = new System.Drawing.Point(3, 3);
            this.npcGamma.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.npcGamma.Maximum = 4;
            this.npcGamma.Minimum = 0;
            this.npcGamma.Name = "npcGamma";
            this.npcGamma.Port = null;
            this.npcGamma.Size = new System.Drawing.Size(255, 30);
            this.npcGamma.Step = 0.1;
            this.npcGamma.TabIndex = 0;
            this.npcGamma.Value = 1;
            this.npcGamma.ValueChanged += new System.EventHandler(this.ParameterValueChanged);
            // 
            // npcContrast
            // 
            this.npcContrast.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.npcContrast.Caption = "Kontrast";
            this.npcContrast.DefaultValue = 0;
            this.npcContrast.Location = new System.Drawing.Point(3, 93);
            this.npcContrast.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.npcContrast.Maximum = 1;
            this.npcContrast.Minimum = -1;
            this.npcContrast.Name = "npcContrast";
            this.npcContrast.Port = null;
            this.npcContrast.Size = new System.Drawing.Size(255, 30);
            this.npcContrast.Step = 0.01;
            this.npcContrast.TabIndex = 3;
            this.npcContrast.Value = 0;
            this.npcContrast.ValueChanged += new System.EventHandler(this.ParameterValueChanged);
            // 
            // npcBrightness
            // 
            this.npcBrightness.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.npcBrightness.Caption = "Helligkeit";
            this.npcBrightness.DefaultValue = 0;
            this.npcBrightness.Location = new System.Drawing.Point(3, 63);
            this.npcBrightness.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.npcBrightness.Maximum = 1;
            this.npcBrightness.Minimum = -1;
            this.npcBrightness.Name = "npcBrightness";
            this.npcBrightness.Port = null;
            this.npcBrightness.Size = new System.Drawing.Size(255, 30);
            this.npcBrightness.Step = 0.01;
            this.npcBrightness.TabIndex = 2;
            this.npcBrightness.Value = 0;
            this.npcBrightness.ValueChanged += new System.EventHandler(this.ParameterValueChanged);
            // 
            // npcIntensity
            // 
            this.npcIntensity.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.npcIntensity.Caption = "Intensität";
            this.npcIntensity.DefaultValue = 0;
            this.npcIntensity.Location = new System.Drawing.Point(3, 33);
            this.npcIntensity.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.npcIntensity.Maximum = 1;
            this.npcIntensity.Minimum = -1;
            this.npcIntensity.Name = "npcIntensity";
            this.npcIntensity.Port = null;
            this.npcIntensity.Size = new System.Drawing.Size(255, 30);
            this.npcIntensity.Step = 0.01;
            this.npcIntensity.TabIndex = 1;
            this.npcIntensity.Value = 0;
            this.npcIntensity.ValueChanged += new System.EventHandler(this.ParameterValueChanged);
            // 
            // PhotoTransferFunctionControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.npcIntensity);
            this.Controls.Add(this.npcBlack);
            this.Controls.Add(this.npcWhite);
            this.Controls.Add(this.bpcInvert);
            this.Controls.Add(this.npcLow);
            this.Controls.Add(this.npcMid);
            this.Controls.Add(this.npcHigh);
            this.Controls.Add(this.npcGamma);
            this.Controls.Add(this.npcContrast);
            this.Controls.Add(this.btnActivate);
            this.Controls.Add(this.chkAutoUpdate);
            this.Controls.Add(this.npcBrightness);
            this.MinimumSize = new System.Drawing.Size(261, 256);
            this.Name = "PhotoTransferFunctionControl";
            this.Size = new System.Drawing.Size(261, 328);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private SoltaNor.Ext.Visual.Controls.NumericParameterControl npcBrightness;
        private System.Windows.Forms.CheckBox chkAutoUpdate;
        private System.Windows.Forms.Button btnActivate;
        private SoltaNor.Ext.Visual.Controls.NumericParameterControl npcContrast;
        private SoltaNor.Ext.Visual.Controls.NumericParameterControl npcGamma;
        private SoltaNor.Ext.Visual.Controls.NumericParameterControl npcHigh;
        private SoltaNor.Ext.Visual.Controls.NumericParameterControl npcMid;
        private SoltaNor.Ext.Visual.Controls.NumericParameterControl npcLow;
        private SoltaNor.Ext.Visual.Controls.BooleanParameterControl bpcInvert;
        private SoltaNor.Ext.Visual.Controls.NumericParameterControl npcWhite;
        private SoltaNor.Ext.Visual.Controls.NumericParameterControl npcBlack;
        private SoltaNor.Ext.Visual.Controls.NumericParameterControl npcIntensity;
    }
}
