using System.Drawing;
using System.Windows.Forms;
namespace de.torriren.controls
{
    public partial class PlotMatrix
    {
        /// <summary>
        /// Disposing the components container also releases cmColorScheme, which was created with
        /// it; child controls are released by the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // When called from the finalizer, other managed objects may already be finalized, so
            // they are only touched when disposing is true.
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
            System.Windows.Forms.Label lblDynamicCaption;
             System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlotMatrix));
            this.lblTitle = new System.Windows.Forms.Label();
            this.chkToggleControls = new System.Windows.Forms.CheckBox();
            this.panelControls = new System.Windows.Forms.Panel();
            this.panelAutoFit = new System.Windows.Forms.Panel();
            this.radAutoFit_100 = new System.Windows.Forms.RadioButton();
            this.radAutoFit_20 = new System.Windows.Forms.RadioButton();
            this.radAutoFit_1 = new System.Windows.Forms.RadioButton();
            this.radAutoFit_0 = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.chkInvert = new System.Windows.Forms.CheckBox();
            this.lblDynamic = new System.Windows.Forms.Label();
            this.lblLowLimit = new System.Windows.Forms.Label();
            this.lblHighLimit = new System.Windows.Forms.Label();
            this.lblHistMax = new System.Windows.Forms.Label();
            this.colorRuler = new ColorRuler();
            this.cmColorScheme = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.lblHistMin = new System.Windows.Forms.Label();
            this.histogram = new VerticalHistogram();
            this.tbHighLimit = new System.Windows.Forms.TrackBar();
            this.tbLowLimit = new System.Windows.Forms.TrackBar();
            this.picBox = new ZoomPictureBox();
            lblDynamicCaption = new System.Windows.Forms.Label();
            this.panelControls.SuspendLayout();
            this.panelAutoFit.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tbHighLimit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbLowLimit)).BeginInit();
            this.SuspendLayout();
            // 
            // lblDynamicCaption
            // 
            lblDynamicCaption.AutoSize = true;
            lblDynamicCaption.Location = new System.Drawing.Point(127, 2);
            lblDynamicCaption.Name = "lblDynamicCaption";
            lblDynamicCaption.Size = new System.Drawing.Size(32, 13);
            lblDynamicCaption.TabIndex = 26;
            lblDynamicCaption.Text = "Dyn.:";
            // 
            // lblTitle
            // 
            this.lblTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTitle.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(32, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(767, 20);
            this.lblTitle.TabIndex = 36;
            this.lblTitle.Text = "Titel";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // chkToggleControls
            // 
            this.chkToggleControls.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkToggleControls.Location = new System.Drawing.Point(1, -1);
            this.chkToggleControls.Margin = new System.Windows.Forms.Padding(0);
            this.chkToggleControls.Name = "chkToggleControls";
            this.chkToggleControls.Size = new System.Drawing.Size(30, 22);
            this.chkToggleControls.TabIndex = 39;
            this.chkToggleControls.Text = "<<";
            this.chkToggleControls.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.chkToggleControls.UseVisualStyleBackColor = true;
            this.chkToggleControls.CheckedChanged += new System.EventHandler(this.chkToggleControls_CheckedChanged);
            // 
            // panelControls
            // 
            this.panelControls.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left));
            this.panelControls.Controls.Add(this.panelAutoFit);
            this.panelControls.Controls.Add(this.chkInvert);
            this.panelControls.Controls.Add(lblDynamicCaption);
            this.panelControls.Controls.Add(this.lblDynamic);
            this.panelControls.Controls.Add(this.lblLowLimit);
            this.panelControls.Controls.Add(this.lblHighLimit);
            this.panelControls.Controls.Add(this.lblHistMax);
            this.panelControls.Controls.Add(this.colorRuler);
            this.panelControls.Controls.Add(this.lblHistMin);
            this.panelControls.Controls.Add(this.histogram);
            this.panelControls.Controls.Add(this.tbHighLimit);
            this.panelControls.Controls.Add(this.tbLowLimit);
            this.panelControls.Location = new System.Drawing.Point(3, 24);
            this.panelControls.Name = "panelControls";
            this.panelControls.Size = new System.Drawing.Size(212, 573);
            this.panelControls.TabIndex = 40;
            // 
            // panelAutoFit
            // 
            this.panelAutoFit.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.panelAutoFit.Controls.Add(this.radAutoFit_100);
            this.panelAutoFit.Controls.Add(this.radAutoFit_20);
            this.panelAutoFit.Controls.Add(this.radAutoFit_1);
            this.panelAutoFit.Controls.Add(this.radAutoFit_0);
            this.panelAutoFit.Controls.Add(this.label1);
            this.panelAutoFit.Location = new System.Drawing.Point(0, 549);
            this.panelAutoFit.Name = "panelAutoFit";
            this.panelAutoFit.Size = new System.Drawing.Size(157, 23);
            this.panelAutoFit.TabIndex = 33;
            // 
            // radAutoFit_100
            // 
            this.radAutoFit_100.Appearance = System.Windows.Forms.Appearance.Button;
            this.radAutoFit_100.Location = new System.Drawing.Point(107, 2);
            this.radAutoFit_100.Name = "radAutoFit_100";
            this.radAutoFit_100.Size = new System.Drawing.Size(35, 22);
            this.radAutoFit_100.TabIndex = 33;
            this.radAutoFit_100.TabStop = true;
            this.radAutoFit_100.Tag = "10";
            this.radAutoFit_100.Text = "10%";
            this.radAutoFit_100.UseVisualStyleBackColor = true;
            this.radAutoFit_100.CheckedChanged += new System.EventHandler(this.AutoFitClick);
            // 
            // radAutoFit_20
            // 
            this.radAutoFit_20.Appearance = System.Windows.Forms.Appearance.Button;
            this.radAutoFit_20.Location = new System.Drawing.Point(79, 2);
            this.radAutoFit_20.Name = "radAutoFit_20";
            this.radAutoFit_20.Size = new System.Drawing.Size(29, 22);
            this.radAutoFit_20.TabIndex = 32;
            this.radAutoFit_20.TabStop = true;
            this.radAutoFit_20.Tag = "50";
            this.radAutoFit_20.Text = "2%";
            this.radAutoFit_20.UseVisualStyleBackColor = true;
            this.radAutoFit_20.CheckedChanged += new System.EventHandler(this.AutoFitClick);
            // 
            // radAutoFit_1
            // 
            this.radAutoFit_1.Appearance = System.Windows.Forms.Appearance.Button;
            this.radAutoFit_1.Checked = true;
            this.radAutoFit_1.Location = new System.Drawing.Point(48, 2);
            this.radAutoFit_1.Name = "radAutoFit_1";
            this.radAutoFit_1.Size = new System.Drawing.Size(32, 22);
            this.radAutoFit_1.TabIndex = 31;
            this.radAutoFit_1.TabStop = true;
            this.radAutoFit_1.Tag = "1000";
            this.radAutoFit_1.Text = "1‰";
            this.radAutoFit_1.UseVisualStyleBackColor = true;
            this.radAutoFit_1.CheckedChanged += new System.EventHandler(this.AutoFitClick);
            // 
            // radAutoFit_0
            // 
            this.radAutoFit_0.Appearance = System.Windows.Forms.Appearance.Button;
            this.radAutoFit_0.Location = new System.Drawing.Point(29, 2);
            this.radAutoFit_0.Name = "radAutoFit_0";
            this.radAutoFit_0.Size = new System.Drawing.Size(20, 22);
            this.radAutoFit_0.TabIndex = 30;
            this.radAutoFit_0.TabStop = true;
            this.radAutoFit_0.Tag = "0";
            this.radAutoFit_0.Text = "0";
            this.radAutoFit_0.UseVisualStyleBackColor = true;
            this.radAutoFit_0.CheckedChanged += new System.EventHandler(this.AutoFitClick);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(0, 7);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(32, 13);
            this.label1.TabIndex = 29;
            this.label1.Text = "Auto:";
            // 
            // chkInvert
            // 
            this.chkInvert.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.chkInvert.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkInvert.Location = new System.Drawing.Point(159, 551);
            this.chkInvert.Name = "chkInvert";
            this.chkInvert.Size = new System.Drawing.Size(53, 22);
            this.chkInvert.TabIndex = 27;
            this.chkInvert.Text = "Invert.";
            this.chkInvert.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.chkInvert.UseVisualStyleBackColor = true;
            this.chkInvert.CheckedChanged += new System.EventHandler(this.chkInvert_CheckedChanged);
            // 
            // lblDynamic
            // 
            this.lblDynamic.BackColor = System.Drawing.SystemColors.Window;
            this.lblDynamic.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblDynamic.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblDynamic.Location = new System.Drawing.Point(159, 0);
            this.lblDynamic.Name = "lblDynamic";
            this.lblDynamic.Size = new System.Drawing.Size(53, 17);
            this.lblDynamic.TabIndex = 25;
            this.lblDynamic.Text = "100µm";
            this.lblDynamic.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblLowLimit
            // 
            this.lblLowLimit.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.lblLowLimit.BackColor = System.Drawing.SystemColors.Window;
            this.lblLowLimit.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblLowLimit.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblLowLimit.Location = new System.Drawing.Point(159, 529);
            this.lblLowLimit.Name = "lblLowLimit";
            this.lblLowLimit.Size = new System.Drawing.Size(53, 17);
            this.lblLowLimit.TabIndex = 18;
            this.lblLowLimit.Text = "0µm";
            this.lblLowLimit.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblHighLimit
            // 
            this.lblHighLimit.BackColor = System.Drawing.SystemColors.Window;
            this.lblHighLimit.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblHighLimit.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblHighLimit.Location = new System.Drawing.Point(159, 23);
            this.lblHighLimit.Name = "lblHighLimit";
            this.lblHighLimit.Size = new System.Drawing.Size(53, 17);
            this.lblHighLimit.TabIndex = 16;
            this.lblHighLimit.Text = "100µm";
            this.lblHighLimit.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblHistMax
            // 
            this.lblHistMax.BackColor = System.Drawing.SystemColors.Window;
            this.lblHistMax.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblHistMax.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblHistMax.Location = new System.Drawing.Point(27, 24);
            this.lblHistMax.Name = "lblHistMax";
            this.lblHistMax.Size = new System.Drawing.Size(95, 17);
            this.lblHistMax.TabIndex = 12;
            this.lblHistMax.Text = "100µm";
            this.lblHistMax.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // colorRuler
            // 
            this.colorRuler.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.colorRuler.BackColor = System.Drawing.Color.Black;
            this.colorRuler.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.colorRuler.ColorSource = null;
            this.colorRuler.ContextMenuStrip = this.cmColorScheme;
            this.colorRuler.Location = new System.Drawing.Point(160, 43);
            this.colorRuler.Name = "colorRuler";
            this.colorRuler.Size = new System.Drawing.Size(52, 482);
            this.colorRuler.TabIndex = 17;
            // 
            // cmColorScheme
            // 
            this.cmColorScheme.Name = "cmColorScheme";
            this.cmColorScheme.Size = new System.Drawing.Size(61, 4);
            // 
            // lblHistMin
            // 
            this.lblHistMin.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.lblHistMin.BackColor = System.Drawing.SystemColors.Window;
            this.lblHistMin.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblHistMin.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblHistMin.Location = new System.Drawing.Point(27, 529);
            this.lblHistMin.Name = "lblHistMin";
            this.lblHistMin.Size = new System.Drawing.Size(95, 17);
            this.lblHistMin.TabIndex = 14;
            this.lblHistMin.Text = "0µm";
            this.lblHistMin.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // histogram
            // 
            this.histogram.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.histogram.BackColor = System.Drawing.Color.Black;
            this.histogram.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.histogram.ForeColor = System.Drawing.Color.White;
            this.histogram.Histogram = null;
            this.histogram.Location = new System.Drawing.Point(28, 44);
            this.histogram.Name = "histogram";
            this.histogram.Size = new System.Drawing.Size(95, 482);
            this.histogram.TabIndex = 13;
            this.histogram.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.Histogram_MouseDoubleClick);
            // 
            // tbHighLimit
            // 
            this.tbHighLimit.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left);
            this.tbHighLimit.Location = new System.Drawing.Point(120, 32);
            this.tbHighLimit.Maximum = 1000;
            this.tbHighLimit.Name = "tbHighLimit";
            this.tbHighLimit.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.tbHighLimit.Size = new System.Drawing.Size(45, 505);
            this.tbHighLimit.TabIndex = 15;
            this.tbHighLimit.TickFrequency = 50;
            this.tbHighLimit.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.tbHighLimit.Value = 1000;
            this.tbHighLimit.Scroll += new System.EventHandler(this.HighLimit_Scroll);
            // 
            // tbLowLimit
            // 
            this.tbLowLimit.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left);
            this.tbLowLimit.Location = new System.Drawing.Point(-1, 32);
            this.tbLowLimit.Maximum = 1000;
            this.tbLowLimit.Name = "tbLowLimit";
            this.tbLowLimit.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.tbLowLimit.Size = new System.Drawing.Size(45, 505);
            this.tbLowLimit.TabIndex = 11;
            this.tbLowLimit.TickFrequency = 50;
            this.tbLowLimit.Scroll += new System.EventHandler(this.LowLimit_Scroll);
            // 
            // picBox
            // 
            this.picBox.AllowLineSelection = false;
            this.picBox.AllwaysShowOverlay = false;
            this.picBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.picBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.picBox.ButtonBack1 = System.Drawing.SystemColors.Control;
            this.picBox.ButtonBack2 = System.Drawing.SystemColors.ControlDark;
            this.picBox.ButtonBackDisabled1 = System.Drawing.SystemColors.ControlLight;
            this.picBox.ButtonBackDisabled2 = System.Drawing.SystemColors.Control;
            this.picBox.ButtonBackHover1 = System.Drawing.SystemColors.ControlLightLight;
            this.picBox.ButtonBackHover2 = System.Drawing.SystemColors.ControlDark;
            this.picBox.ButtonBackSwitched1 = System.Drawing.SystemColors.ControlDark;
            this.picBox.ButtonBackSwitched2 = System.Drawing.SystemColors.ControlLight;
            this.picBox.ButtonBorder = System.Drawing.SystemColors.ControlDark;
            this.picBox.ButtonBorderDisabled = System.Drawing.SystemColors.ControlDark;
            this.picBox.ButtonBorderHover = System.Drawing.SystemColors.ControlDarkDark;
            this.picBox.ButtonBorderSwitched = System.Drawing.SystemColors.ControlDarkDark;
            this.picBox.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.picBox.Image = null;
            this.picBox.ImageOffset = ((System.Drawing.PointF)(resources.GetObject("picBox.ImageOffset")));
            this.picBox.InfoBackgroundColor = System.Drawing.SystemColors.Window;
            this.picBox.InfoForegroundColor = System.Drawing.SystemColors.WindowText;
            this.picBox.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
            this.picBox.IsBoundToMaster = false;
            this.picBox.Location = new System.Drawing.Point(221, 23);
            this.picBox.Master = null;
            this.picBox.Name = "picBox";
            this.picBox.OrientationBackgroundColor = System.Drawing.SystemColors.Window;
            this.picBox.OrientationForegroundColor = System.Drawing.SystemColors.WindowText;
            this.picBox.Rotation = 0F;
            this.picBox.ShowRotationTools = true;
            this.picBox.ShowSelectionTools = false;
            this.picBox.ShowZoomLevelTools = true;
            this.picBox.Size = new System.Drawing.Size(576, 574);
            this.picBox.SuppressInterpolation = false;
            this.picBox.TabIndex = 41;
            this.picBox.WaitAnimationInterval = 50;
            this.picBox.WaitingAnimation = false;
            this.picBox.WaitingAnimationBlend = false;
            this.picBox.Zoom = 1F;
            this.picBox.SelectionChanged += new System.EventHandler(this.picBox_SelectionChanged);
            // 
            // PlotMatrix
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.picBox);
            this.Controls.Add(this.panelControls);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.chkToggleControls);
            this.MinimumSize = new System.Drawing.Size(320, 240);
            this.Name = "PlotMatrix";
            this.Size = new System.Drawing.Size(800, 600);
            this.Load += new System.EventHandler(this.PlotMatrix_Load);
            this.panelControls.ResumeLayout(false);
            this.panelControls.PerformLayout();
            this.panelAutoFit.ResumeLayout(false);
            this.panelAutoFit.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tbHighLimit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbLowLimit)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private Label lblTitle;
        private CheckBox chkToggleControls;
        private Panel panelControls;
        private Label lblDynamic;
        private Label lblLowLimit;
        private Label lblHighLimit;
        private Label lblHistMax;
        private ColorRuler colorRuler;
        private Label lblHistMin;
        private VerticalHistogram histogram;
        private TrackBar tbHighLimit;
        private TrackBar tbLowLimit;
        private ZoomPictureBox picBox;
        private ContextMenuStrip cmColorScheme;
        private CheckBox chkInvert;
        private Panel panelAutoFit;
        private RadioButton radAutoFit_100;
        private RadioButton radAutoFit_20;
        private RadioButton radAutoFit_1;
        private RadioButton radAutoFit_0;
        private Label label1;
    }
}
