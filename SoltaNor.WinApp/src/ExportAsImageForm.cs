/*
 * Exports the graph as an image file. The dialog shows the graph's bounding size, takes a scale
 * percentage, margin, background option and JPEG quality, and updates the pixel size as scale or
 * margin change. On OK it hides itself and asks for a file name. It then picks PNG, JPEG or BMP
 * from the extension, has the editor's painter render a bitmap and saves it through the matching
 * encoder. ShowDialog must be called with a document, because OK does nothing once document is
 * null.
 */
namespace SoltaNor.WinApp
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Windows.Forms;
    using SoltaNor.Ext.Visual;
    using SoltaNor.WinApp.Properties;
    using System.Drawing.Drawing2D;

    internal class ExportAsImageForm : Form
    {
        private GraphDocument document;
        private RectangleF bounds;
        private IContainer components;
        private Label lblOrgSize;
        private Label lblResultSize;
        private NumericUpDown numScaling;
        private Button btnCancel;
        private Button btnOK;
        private NumericUpDown numMargin;
        private SaveFileDialog saveFileDialog;
        private CheckBox chkNoBackground;
        private NumericUpDown numJpegQuality;

        public ExportAsImageForm()
        {
            InitializeComponent();
        }

        public DialogResult ShowDialog(IWin32Window parent, GraphDocument doc)
        {
            document = doc;
            // The bounds are read once per ShowDialog, so the size label follows the graph as it
            // was when the dialog opened.
            bounds = doc.GetGraphVis().GetBoundingBox();
            lblOrgSize.Text = String.Format("{0:0.0} x {1:0.0}", bounds.Width, bounds.Height);

            UpdateResultSize();

            return base.ShowDialog(parent);
        }

        private void UpdateResultSize()
        {
            float margin = ImageMargin;
            float scale = ImageScale;
            // The margin is added on both sides before scaling, and the result is rounded up. For
            // example, bounds 200 x 100, margin 16 and scale 150% give (232 * 1.5) x (132 * 1.5),
            // shown as "348 x 198 px".
            lblResultSize.Text = String.Format("{0} x {1} px", (int)Math.Ceiling((bounds.Width + margin * 2d) * scale), (int)Math.Ceiling((bounds.Height + margin * 2d) * scale));
        }

        private float ImageScale
        {
            // A percentage becomes a factor. The control's range of 1 to 1600 gives 0.01 to 16.
            get { return (float)numScaling.Value * .01f; }
        }

        private float ImageMargin
        {
            get { return (float)numMargin.Value; }
        }

        private bool NoBackground
        {
            get { return chkNoBackground.Checked; }
        }

        private int JpegQuality
        {
            get { return (int)numJpegQuality.Value; }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The form hides first, so only the file dialog is on screen while choosing the file.
            Hide();

            if (document == null)
                return;

            if (saveFileDialog.ShowDialog(this) != DialogResult.OK)
                return;

            string fileName = saveFileDialog.FileName;
            string ext = Path.GetExtension(fileName);

            // Any extension other than .jpg or .bmp, including .png, is saved as PNG. Only PNG
            // keeps the no-background choice, because JPEG and BMP force a painted background.
            var fmt = ImageFormat.Png;
            bool nb = NoBackground;

            if (ext.Equals(".jpg", StringComparison.InvariantCultureIgnoreCase))
            {
                fmt = ImageFormat.Jpeg;
                nb = false;
            }
            else if (ext.Equals(".bmp", StringComparison.InvariantCultureIgnoreCase))
            {
                fmt = ImageFormat.Bmp;
                nb = false;
            }

            // create image
            var bm = document.Editor.Painter.CreateBitmap(ImageScale, ImageMargin, !nb);
            // This throws NotSupportedException when no installed encoder matches the format.
            var eci = GetImageCodecInfo(fmt);
            var ep = GetEncoderParameters();

            try
            {
                bm.Save(fileName, eci, ep);
            }
            catch (Exception x)
            {
                MessageBox.Show(Resources.GraphBitmapExportForm_SaveImageError + "\n\n" + x.Message,
                    Resources.GraphBitmapExportForm_SavingImage, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Clearing the document means each export needs a new ShowDialog call with a document.
            document = null;
        }

        private ImageCodecInfo GetImageCodecInfo(ImageFormat format)
        {
            foreach (ImageCodecInfo e in ImageCodecInfo.GetImageEncoders())
            {
                if (e.FormatID == format.Guid)
                    return e;
            }
            throw new NotSupportedException();
        }

        private EncoderParameters GetEncoderParameters()
        {
            var ep = new EncoderParameters(1);
            // The quality parameter is passed for every format, with a value from 1 to the
            // control's maximum.
            ep.Param[0] = new EncoderParameter(Encoder.Quality, (long)JpegQuality);
            return ep;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            document = null;
        }

        private void numScaling_ValueChanged(object sender, EventArgs e)
        {
            UpdateResultSize();
        }

        private void numMargin_ValueChanged(object sender, EventArgs e)
        {
            UpdateResultSize();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.Windows.Forms.Label lblOrgSizeCaption;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportAsImageForm));
            this.lblOrgSize = new System.Windows.Forms.Label();
            this.lblResultSize = new System.Windows.Forms.Label();
            this.numScaling = new System.Windows.Forms.NumericUpDown();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.numMargin = new System.Windows.Forms.NumericUpDown();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.chkNoBackground = new System.Windows.Forms.CheckBox();
            this.numJpegQuality = new System.Windows.Forms.NumericUpDown();
            lblOrgSizeCaption = new System.Windows.Forms.Label();
            System.Windows.Forms.Label lblScalingCaption = new System.Windows.Forms.Label();
            System.Windows.Forms.Label lblResultSizeCaption = new System.Windows.Forms.Label();
            System.Windows.Forms.Label lblMarginCaption = new System.Windows.Forms.Label();
            System.Windows.Forms.Label lblPaintBackgroundCaption = new System.Windows.Forms.Label();
            System.Windows.Forms.Label lblJpegQualityCaption = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.numScaling)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMargin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numJpegQuality)).BeginInit();
            this.SuspendLayout();
            // 
            // lblOrgSizeCaption
            // 
            resources.ApplyResources(lblOrgSizeCaption, "lblOrgSizeCaption");
            lblOrgSizeCaption.Name = "lblOrgSizeCaption";
            // 
            // lblScalingCaption
            // 
            resources.ApplyResources(lblScalingCaption, "lblScalingCaption");
            lblScalingCaption.Name = "lblScalingCaption";
            // 
            // lblResultSizeCaption
            // 
            resources.ApplyResources(lblResultSizeCaption, "lblResultSizeCaption");
            lblResultSizeCaption.Name = "lblResultSizeCaption";
            // 
            // lblMarginCaption
            // 
            resources.ApplyResources(lblMarginCaption, "lblMarginCaption");
            lblMarginCaption.Name = "lblMarginCaption";
            // 
            // lblPaintBackgroundCaption
            // 
            resources.ApplyResources(lblPaintBackgroundCaption, "lblPaintBackgroundCaption");
            lblPaintBackgroundCaption.Name = "lblPaintBackgroundCaption";
            // 
            // lblJpegQualityCaption
            // 
            resources.ApplyResources(lblJpegQualityCaption, "lblJpegQualityCaption");
            lblJpegQualityCaption.Name = "lblJpegQualityCaption";
            // 
            // lblOrgSize
            // 
            resources.ApplyResources(this.lblOrgSize, "lblOrgSize");
            this.lblOrgSize.Name = "lblOrgSize";
            // 
            // lblResultSize
            // 
            resources.ApplyResources(this.lblResultSize, "lblResultSize");
            this.lblResultSize.Name = "lblResultSize";
            // 
            // numScaling
            // 
            resources.ApplyResources(this.numScaling, "numScaling");
            this.numScaling.DecimalPlaces = 2;
            this.numScaling.Maximum = new decimal(new int[] { 1600, 0, 0, 0 });
            this.numScaling.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numScaling.Name = "numScaling";
            this.numScaling.Value = new decimal(new int[] { 100, 0, 0, 0 });
            this.numScaling.ValueChanged += new System.EventHandler(this.numScaling_ValueChanged);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // numMargin
            // 
            resources.ApplyResources(this.numMargin, "numMargin");
            this.numMargin.DecimalPlaces = 2;
            this.numMargin.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.numMargin.Name = "numMargin";
            this.numMargin.Value = new decimal(new int[] { 16, 0, 0, 0 });
            this.numMargin.ValueChanged += new System.EventHandler(this.numMargin_ValueChanged);
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.DefaultExt = "png";
            resources.ApplyResources(this.saveFileDialog, "saveFileDialog");
            // 
            // chkNoBackground
            // 
            resources.ApplyResources(this.chkNoBackground, "chkNoBackground");
            this.chkNoBackground.Checked = true;
            this.chkNoBackground.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkNoBackground.Name = "chkNoBackground";
            this.chkNoBackground.UseVisualStyleBackColor = true;
            // 
            // numJpegQuality
            // 
            resources.ApplyResources(this.numJpegQuality, "numJpegQuality");
            this.numJpegQuality.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numJpegQuality.Name = "numJpegQuality";
            this.numJpegQuality.Value = new decimal(new int[] { 90, 0, 0, 0 });
            // 
            // ExportAsImageForm
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.numMargin);
            this.Controls.Add(this.numJpegQuality);
            this.Controls.Add(this.numScaling);
            this.Controls.Add(lblResultSizeCaption);
            this.Controls.Add(lblScalingCaption);
            this.Controls.Add(this.lblResultSize);
            this.Controls.Add(this.lblOrgSize);
            this.Controls.Add(lblMarginCaption);
            this.Controls.Add(lblOrgSizeCaption);
            this.Controls.Add(this.chkNoBackground);
            this.Controls.Add(lblJpegQualityCaption);
            this.Controls.Add(lblPaintBackgroundCaption);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportAsImageForm";
            ((System.ComponentModel.ISupportInitialize)(this.numScaling)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMargin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numJpegQuality)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
