namespace de.torriren.controls
{
    partial class PlotSurface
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
            // The GL buffers are freed while the display's context is current; once its handle is
            // gone they have gone with the context.
            Disposed -= Plot3D_Disposed;
            if (disposing && display.IsHandleCreated) { display.MakeCurrent(); Plot3D_Disposed(this, System.EventArgs.Empty); }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.lblHistMax = new System.Windows.Forms.Label();
            this.lblHighLimit = new System.Windows.Forms.Label();
            this.lblHistMin = new System.Windows.Forms.Label();
            this.cmColorScheme = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.lblLowLimit = new System.Windows.Forms.Label();
            this.tbHighLimit = new System.Windows.Forms.TrackBar();
            this.tbLowLimit = new System.Windows.Forms.TrackBar();
            this.tbScale = new System.Windows.Forms.TrackBar();
            this.lblScale = new System.Windows.Forms.Label();
            this.cmDisplaySettings = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiUseLight = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiUseSpecular = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiViewResetMove = new System.Windows.Forms.ToolStripMenuItem();
            this.lblTitle = new System.Windows.Forms.Label();
            this.radColorModeZ = new System.Windows.Forms.RadioButton();
            this.radColorModeData = new System.Windows.Forms.RadioButton();
            this.lblDynamic = new System.Windows.Forms.Label();
            this.chkToggleControls = new System.Windows.Forms.CheckBox();
            this.panelControls = new System.Windows.Forms.Panel();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.colorRuler = new de.torriren.controls.ColorRuler();
            this.histogram = new de.torriren.controls.VerticalHistogram();
            this.display = new de.torriren.controls.Display();
            System.Windows.Forms.ToolStripMenuItem tsmiViewTop = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem tsmiViewFront = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem tsmiViewPerspective = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem tsmiViewResetZoom = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.Label lblDynamicCaption = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.tbHighLimit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbLowLimit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbScale)).BeginInit();
            this.cmDisplaySettings.SuspendLayout();
            this.panelControls.SuspendLayout();
            this.SuspendLayout();
            // 
            // tsmiViewTop
            // 
            tsmiViewTop.Name = "tsmiViewTop";
            tsmiViewTop.Size = new System.Drawing.Size(169, 22);
            tsmiViewTop.Text = "Von oben";
            tsmiViewTop.Click += new System.EventHandler(this.ViewTop_Click);
            // 
            // tsmiViewFront
            // 
            tsmiViewFront.Name = "tsmiViewFront";
            tsmiViewFront.Size = new System.Drawing.Size(169, 22);
            tsmiViewFront.Text = "Von vorn";
            tsmiViewFront.Click += new System.EventHandler(this.ViewFront_Click);
            // 
            // tsmiViewPerspective
            // 
            tsmiViewPerspective.Name = "tsmiViewPerspective";
            tsmiViewPerspective.Size = new System.Drawing.Size(169, 22);
            tsmiViewPerspective.Text = "Perspektive";
            tsmiViewPerspective.Click += new System.EventHandler(this.ViewPerspective_Click);
            // 
            // tsmiViewResetZoom
            // 
            tsmiViewResetZoom.Name = "tsmiViewResetZoom";
            tsmiViewResetZoom.Size = new System.Drawing.Size(169, 22);
            tsmiViewResetZoom.Text = "Einpassen";
            tsmiViewResetZoom.Click += new System.EventHandler(this.ViewResetZoom_Click);
            // 
            // lblDynamicCaption
            // 
            lblDynamicCaption.AutoSize = true;
            lblDynamicCaption.Location = new System.Drawing.Point(137, 2);
            lblDynamicCaption.Name = "lblDynamicCaption";
            lblDynamicCaption.Size = new System.Drawing.Size(32, 13);
            lblDynamicCaption.TabIndex = 26;
            lblDynamicCaption.Text = "Dyn.:";
            // 
            // lblHistMax
            // 
            this.lblHistMax.BackColor = System.Drawing.SystemColors.Window;
            this.lblHistMax.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblHistMax.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblHistMax.Location = new System.Drawing.Point(27, 24);
            this.lblHistMax.Name = "lblHistMax";
            this.lblHistMax.Size = new System.Drawing.Size(105, 17);
            this.lblHistMax.TabIndex = 12;
            this.lblHistMax.Text = "100µm";
            this.lblHistMax.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblHighLimit
            // 
            this.lblHighLimit.BackColor = System.Drawing.SystemColors.Window;
            this.lblHighLimit.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblHighLimit.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblHighLimit.Location = new System.Drawing.Point(169, 23);
            this.lblHighLimit.Name = "lblHighLimit";
            this.lblHighLimit.Size = new System.Drawing.Size(53, 17);
            this.lblHighLimit.TabIndex = 16;
            this.lblHighLimit.Text = "100µm";
            this.lblHighLimit.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblHistMin
            // 
            this.lblHistMin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblHistMin.BackColor = System.Drawing.SystemColors.Window;
            this.lblHistMin.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblHistMin.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblHistMin.Location = new System.Drawing.Point(27, 553);
            this.lblHistMin.Name = "lblHistMin";
            this.lblHistMin.Size = new System.Drawing.Size(105, 17);
            this.lblHistMin.TabIndex = 14;
            this.lblHistMin.Text = "0µm";
            this.lblHistMin.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // cmColorScheme
            // 
            this.cmColorScheme.Name = "cmColorScheme";
            this.cmColorScheme.Size = new System.Drawing.Size(61, 4);
            // 
            // lblLowLimit
            // 
            this.lblLowLimit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblLowLimit.BackColor = System.Drawing.SystemColors.Window;
            this.lblLowLimit.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblLowLimit.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblLowLimit.Location = new System.Drawing.Point(169, 553);
            this.lblLowLimit.Name = "lblLowLimit";
            this.lblLowLimit.Size = new System.Drawing.Size(53, 17);
            this.lblLowLimit.TabIndex = 18;
            this.lblLowLimit.Text = "0µm";
            this.lblLowLimit.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tbHighLimit
            // 
            this.tbHighLimit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.tbHighLimit.Location = new System.Drawing.Point(130, 32);
            this.tbHighLimit.Maximum = 1000;
            this.tbHighLimit.Name = "tbHighLimit";
            this.tbHighLimit.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.tbHighLimit.Size = new System.Drawing.Size(45, 527);
            this.tbHighLimit.TabIndex = 15;
            this.tbHighLimit.TickFrequency = 50;
            this.tbHighLimit.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.tbHighLimit.Value = 1000;
            this.tbHighLimit.Scroll += new System.EventHandler(this.HighLimit_Scroll);
            // 
            // tbLowLimit
            // 
            this.tbLowLimit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.tbLowLimit.Location = new System.Drawing.Point(-1, 32);
            this.tbLowLimit.Maximum = 1000;
            this.tbLowLimit.Name = "tbLowLimit";
            this.tbLowLimit.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.tbLowLimit.Size = new System.Drawing.Size(45, 527);
            this.tbLowLimit.TabIndex = 11;
            this.tbLowLimit.TickFrequency = 50;
            this.tbLowLimit.Scroll += new System.EventHandler(this.LowLimit_Scroll);
            // 
            // tbScale
            // 
            this.tbScale.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbScale.Location = new System.Drawing.Point(755, 45);
            this.tbScale.Maximum = 200;
            this.tbScale.Minimum = 1;
            this.tbScale.Name = "tbScale";
            this.tbScale.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.tbScale.Size = new System.Drawing.Size(45, 549);
            this.tbScale.TabIndex = 21;
            this.tbScale.TickFrequency = 10;
            this.tbScale.TickStyle = System.Windows.Forms.TickStyle.Both;
            this.tbScale.Value = 50;
            this.tbScale.Scroll += new System.EventHandler(this.tbScale_Scroll);
            // 
            // lblScale
            // 
            this.lblScale.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblScale.BackColor = System.Drawing.SystemColors.Window;
            this.lblScale.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblScale.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblScale.Location = new System.Drawing.Point(754, 25);
            this.lblScale.Name = "lblScale";
            this.lblScale.Size = new System.Drawing.Size(45, 17);
            this.lblScale.TabIndex = 20;
            this.lblScale.Text = "1.0";
            this.lblScale.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.toolTip.SetToolTip(this.lblScale, "Klicken Sie doppelt, um die Z-Skalierung auf 1 zurückzusetzen");
            this.lblScale.DoubleClick += new System.EventHandler(this.lblScale_DoubleClick);
            // 
            // cmDisplaySettings
            // 
            this.cmDisplaySettings.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiUseLight,
            this.tsmiUseSpecular,
            this.toolStripSeparator1,
            tsmiViewTop,
            tsmiViewFront,
            tsmiViewPerspective,
            this.tsmiViewResetMove,
            tsmiViewResetZoom});
            this.cmDisplaySettings.Name = "cmDisplaySettings";
            this.cmDisplaySettings.Size = new System.Drawing.Size(170, 164);
            // 
            // tsmiUseLight
            // 
            this.tsmiUseLight.Checked = true;
            this.tsmiUseLight.CheckOnClick = true;
            this.tsmiUseLight.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsmiUseLight.Name = "tsmiUseLight";
            this.tsmiUseLight.Size = new System.Drawing.Size(169, 22);
            this.tsmiUseLight.Text = "Beleuchtung aktiv";
            this.tsmiUseLight.Click += new System.EventHandler(this.UseLight_CheckedChanged);
            // 
            // tsmiUseSpecular
            // 
            this.tsmiUseSpecular.Checked = true;
            this.tsmiUseSpecular.CheckOnClick = true;
            this.tsmiUseSpecular.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsmiUseSpecular.Name = "tsmiUseSpecular";
            this.tsmiUseSpecular.Size = new System.Drawing.Size(169, 22);
            this.tsmiUseSpecular.Text = "Glanzlichter";
            this.tsmiUseSpecular.Click += new System.EventHandler(this.UseSpecular_CheckedChanged);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(166, 6);
            // 
            // tsmiViewResetMove
            // 
            this.tsmiViewResetMove.Name = "tsmiViewResetMove";
            this.tsmiViewResetMove.Size = new System.Drawing.Size(169, 22);
            this.tsmiViewResetMove.Text = "Zentrieren";
            this.tsmiViewResetMove.Click += new System.EventHandler(this.ViewResetMove_Click);
            // 
            // lblTitle
            // 
            this.lblTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTitle.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(32, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(767, 20);
            this.lblTitle.TabIndex = 22;
            this.lblTitle.Text = "Titel";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // radColorModeZ
            // 
            this.radColorModeZ.AutoSize = true;
            this.radColorModeZ.Checked = true;
            this.radColorModeZ.Location = new System.Drawing.Point(0, 0);
            this.radColorModeZ.Name = "radColorModeZ";
            this.radColorModeZ.Size = new System.Drawing.Size(65, 17);
            this.radColorModeZ.TabIndex = 23;
            this.radColorModeZ.TabStop = true;
            this.radColorModeZ.Text = "Z-Achse";
            this.radColorModeZ.UseVisualStyleBackColor = true;
            this.radColorModeZ.CheckedChanged += new System.EventHandler(this.RadColorModeZ_CheckedChanged);
            // 
            // radColorModeData
            // 
            this.radColorModeData.AutoSize = true;
            this.radColorModeData.Location = new System.Drawing.Point(66, 0);
            this.radColorModeData.Name = "radColorModeData";
            this.radColorModeData.Size = new System.Drawing.Size(69, 17);
            this.radColorModeData.TabIndex = 24;
            this.radColorModeData.Text = "Alternativ";
            this.radColorModeData.UseVisualStyleBackColor = true;
            // 
            // lblDynamic
            // 
            this.lblDynamic.BackColor = System.Drawing.SystemColors.Window;
            this.lblDynamic.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblDynamic.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblDynamic.Location = new System.Drawing.Point(169, 0);
            this.lblDynamic.Name = "lblDynamic";
            this.lblDynamic.Size = new System.Drawing.Size(53, 17);
            this.lblDynamic.TabIndex = 25;
            this.lblDynamic.Text = "100µm";
            this.lblDynamic.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // chkToggleControls
            // 
            this.chkToggleControls.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkToggleControls.Location = new System.Drawing.Point(1, -1);
            this.chkToggleControls.Margin = new System.Windows.Forms.Padding(0);
            this.chkToggleControls.Name = "chkToggleControls";
            this.chkToggleControls.Size = new System.Drawing.Size(30, 22);
            this.chkToggleControls.TabIndex = 27;
            this.chkToggleControls.Text = "<<";
            this.chkToggleControls.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.chkToggleControls.UseVisualStyleBackColor = true;
            this.chkToggleControls.CheckedChanged += new System.EventHandler(this.chkToggleControls_CheckedChanged);
            // 
            // panelControls
            // 
            this.panelControls.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.panelControls.Controls.Add(this.radColorModeZ);
            this.panelControls.Controls.Add(lblDynamicCaption);
            this.panelControls.Controls.Add(this.lblDynamic);
            this.panelControls.Controls.Add(this.lblLowLimit);
            this.panelControls.Controls.Add(this.radColorModeData);
            this.panelControls.Controls.Add(this.lblHighLimit);
            this.panelControls.Controls.Add(this.lblHistMax);
            this.panelControls.Controls.Add(this.colorRuler);
            this.panelControls.Controls.Add(this.lblHistMin);
            this.panelControls.Controls.Add(this.histogram);
            this.panelControls.Controls.Add(this.tbHighLimit);
            this.panelControls.Controls.Add(this.tbLowLimit);
            this.panelControls.Location = new System.Drawing.Point(6, 25);
            this.panelControls.Name = "panelControls";
            this.panelControls.Size = new System.Drawing.Size(222, 573);
            this.panelControls.TabIndex = 28;
            // 
            // colorRuler
            // 
            this.colorRuler.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.colorRuler.BackColor = System.Drawing.Color.Black;
            this.colorRuler.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.colorRuler.ColorSource = null;
            this.colorRuler.ContextMenuStrip = this.cmColorScheme;
            this.colorRuler.Location = new System.Drawing.Point(170, 43);
            this.colorRuler.Name = "colorRuler";
            this.colorRuler.Size = new System.Drawing.Size(52, 504);
            this.colorRuler.TabIndex = 17;
            this.toolTip.SetToolTip(this.colorRuler, "Klicken Sie mit der rechten Maustaste, um ein Menü mit verschiedenen Farbpaletten" +
                    " einzublenden");
            // 
            // histogram
            // 
            this.histogram.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.histogram.BackColor = System.Drawing.Color.Black;
            this.histogram.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.histogram.ForeColor = System.Drawing.Color.White;
            this.histogram.Histogram = null;
            this.histogram.Location = new System.Drawing.Point(28, 44);
            this.histogram.Name = "histogram";
            this.histogram.Size = new System.Drawing.Size(105, 504);
            this.histogram.TabIndex = 13;
            this.toolTip.SetToolTip(this.histogram, "Klicken Sie doppelt, um das Histogramm automatisch anzupassen");
            this.histogram.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.Histogram_MouseDoubleClick);
            // 
            // display
            // 
            this.display.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.display.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(16)))), ((int)(((byte)(48)))));
            this.display.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.display.Location = new System.Drawing.Point(232, 25);
            this.display.Name = "display";
            this.display.PaintOnIdleTime = false;
            this.display.RenderScene = null;
            this.display.SceneSetup = null;
            this.display.Size = new System.Drawing.Size(517, 573);
            this.display.TabIndex = 19;
            this.display.UpdateScene = null;
            this.display.ViewportSetup = null;
            this.display.VSync = false;
            this.display.Resize += new System.EventHandler(this.Display_Resize);
            // 
            // PlotSurface
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelControls);
            this.Controls.Add(this.chkToggleControls);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.display);
            this.Controls.Add(this.tbScale);
            this.Controls.Add(this.lblScale);
            this.MinimumSize = new System.Drawing.Size(320, 240);
            this.Name = "PlotSurface";
            this.Size = new System.Drawing.Size(800, 600);
            this.Load += new System.EventHandler(this.Plot3D_Load);
            ((System.ComponentModel.ISupportInitialize)(this.tbHighLimit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbLowLimit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbScale)).EndInit();
            this.cmDisplaySettings.ResumeLayout(false);
            this.panelControls.ResumeLayout(false);
            this.panelControls.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblHistMax;
        private System.Windows.Forms.Label lblHighLimit;
        private System.Windows.Forms.Label lblHistMin;
        private VerticalHistogram histogram;
        private ColorRuler colorRuler;
        private Display display;
        private System.Windows.Forms.Label lblLowLimit;
        private System.Windows.Forms.TrackBar tbHighLimit;
        private System.Windows.Forms.TrackBar tbLowLimit;
        private System.Windows.Forms.TrackBar tbScale;
        private System.Windows.Forms.Label lblScale;
        private System.Windows.Forms.ContextMenuStrip cmDisplaySettings;
        private System.Windows.Forms.ToolStripMenuItem tsmiUseLight;
        private System.Windows.Forms.ToolStripMenuItem tsmiUseSpecular;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem tsmiViewResetMove;
        private System.Windows.Forms.ContextMenuStrip cmColorScheme;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.RadioButton radColorModeZ;
        private System.Windows.Forms.RadioButton radColorModeData;
        private System.Windows.Forms.Label lblDynamic;
        private System.Windows.Forms.CheckBox chkToggleControls;
        private System.Windows.Forms.Panel panelControls;
        private System.Windows.Forms.ToolTip toolTip;
    }
}
