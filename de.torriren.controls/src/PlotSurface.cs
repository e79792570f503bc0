/*
 * Hosts a 3D surface plot in a Windows Forms control. The plot sits on an OpenGL display, with a
 * histogram, a color ruler and trackbars for color limits and Z scaling. Assigning Data hands the
 * height matrix, and in the alternative color mode a second color matrix, to a SurfaceGraph, then
 * refreshes the histogram, the limit labels and the display. Trackbar, menu and mouse events write
 * their values into the SurfaceGraph and repaint. The Z mode and the alternative color mode each
 * keep their own limit positions and color scheme, which are swapped whenever the mode changes.
 * The MouseController exists only after Load, so the view-menu handlers depend on Load having run.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

using de.torriren.controls.OpenGL;

namespace de.torriren.controls
{
    public partial class PlotSurface : 
        UserControl
    {
        /// <summary>
        /// The initial color schemes are looked up by name: one for the Z mode, and one held back
        /// for the alternative color mode.
        /// </summary>
        private static readonly IColorSource startColorSource;
        private static readonly IColorSource startHiddenColorSource; 

        static PlotSurface()
        {
            startColorSource = ColorSchemes.GetScheme("Glühen");
            startHiddenColorSource = ColorSchemes.GetScheme("Eis");
        }

        public static bool IsCompatibleWithOS
        {
            get
            {
                // Returns false only on Windows NT-family systems with a major version below 6;
                // any other platform or version counts as compatible.
                return !(Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major < 6);
            }
        }

        private SurfaceGraph surfaceGraph;
        private MouseController mouseController;

        /// <summary>
        /// The scheme committed for the active color mode; hover previews change the ruler and plot
        /// but leave this field alone, so closing the menu can restore it.
        /// </summary>
        private IColorSource selectedColorSource;
        /// <summary>
        /// Trackbar positions and color scheme of the inactive color mode. The constructor seeds
        /// them from the trackbars (0 and 1000), so the first switch to the other mode starts with
        /// the full range.
        /// </summary>
        private int hiddenLowLimit, hiddenHighLimit;
        private IColorSource hiddenColorSource;
        private DataInfoSurface dataInfo;
        /// <summary>
        /// While set, the limit Scroll handlers return early, so they cannot overwrite limits
        /// written by the histogram double-click.
        /// </summary>
        private bool blockLimitScrollbars;
        
        public bool PreviewColorScheme { get; set; }
        public bool PreviewColorSchemePlot { get; set; }

        /// <summary>
        /// Kept separately from the graph so the chosen Z exaggeration survives a change of Data;
        /// the graph's ZScale is this factor divided by the physical Y size.
        /// </summary>
        private double scaleFactor = 1.0;
        
        public PlotSurface()
        {
            InitializeComponent();
            InitColorSchemeMenu();
            surfaceGraph = new SurfaceGraph(display);
            surfaceGraph.ZoomAngle = 20.0f;

            selectedColorSource = startColorSource;
            hiddenColorSource = startHiddenColorSource;
            hiddenLowLimit = tbLowLimit.Value;
            hiddenHighLimit = tbHighLimit.Value;
        }

        public Bitmap GetImage()
        {
            // Captures the display at its current size as a 24-bit RGB bitmap; the caller owns the
            // returned image.
            Bitmap image = new Bitmap(display.Width, display.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            display.DrawToBitmap(image, new Rectangle(0, 0, display.Width, display.Height));
            return image;
        }

        private void InitColorSchemeMenu()
        {
            ToolStripMenuItem item;
            // One menu item per known scheme, with the scheme object in Tag; only the item
            // matching the start scheme begins checked.
            foreach (var kp in ColorSchemes.Schemes)
            {
                item = new ToolStripMenuItem(kp.Key);
                item.Tag = kp.Value;
                item.Checked = kp.Value == startColorSource;
                item.MouseHover += new EventHandler(ColorSchemeItem_Hover);
                cmColorScheme.Items.Add(item);
            }
            cmColorScheme.ItemClicked += new ToolStripItemClickedEventHandler(CmColorScheme_ItemClicked);
            cmColorScheme.Closed += new ToolStripDropDownClosedEventHandler(CmColorScheme_Closed);
        }

        private static IColorSource GetColorSourceFromTag(object sender)
        {
            if (sender is ToolStripItem) return ((ToolStripItem)sender).Tag as IColorSource;
            if (sender is Control) return ((Control)sender).Tag as IColorSource;
            return null;
        }

        /// <summary>
        /// The ruler always shows cs. The plot changes only when updatePlot is true, and the
        /// selection is committed only when both flags are true, so select has no effect without
        /// updatePlot.
        /// </summary>
        private void SetColorSchemeFromContextMenu(IColorSource cs, bool updatePlot, bool select)
        {
            colorRuler.ColorSource = cs;
            if (!updatePlot) return;
            surfaceGraph.ColorSource = cs;
            RepaintDisplay();
            if (!select) return;
            selectedColorSource = cs;
        }

        private void UpdateHistogram()
        {
            if (dataInfo != null)
            {
                // The histogram and its bounds follow the active mode: color-data statistics with
                // the color unit, or physical Z statistics with the Z unit. Without data it falls
                // back to a 0.0 to 1.0 range.
                if (radColorModeData.Checked)
                {
                    histogram.Histogram = surfaceGraph.HistogramColor;
                    lblHistMin.Text = surfaceGraph.ColorDataMinimum.ToString("0.0") + " " + dataInfo.ColorDataUnit;
                    lblHistMax.Text = surfaceGraph.ColorDataMaximum.ToString("0.0") + " " + dataInfo.ColorDataUnit;
                }
                else
                {
                    histogram.Histogram = surfaceGraph.HistogramZ;
                    lblHistMin.Text = surfaceGraph.PhysicalMinimum.ToString("0.0") + " " + dataInfo.PhysicalZUnit;
                    lblHistMax.Text = surfaceGraph.PhysicalMaximum.ToString("0.0") + " " + dataInfo.PhysicalZUnit;
                }
            }
            else
            {
                histogram.Histogram = null;
                lblHistMin.Text = "0.0";
                lblHistMax.Text = "1.0";
            }
        }

        private void UpdateLimitLabels()
        {
            if (dataInfo != null)
            {
                // The graph stores limits as fractions of the value range. Example: minimum 10,
                // maximum 110, LowLimit 0.25, HighLimit 0.75 gives diff 100, low 35, high 85 and a
                // dynamic of 50.
                float diff, lowAbs, highAbs;
                if (radColorModeData.Checked)
                {
                    diff = surfaceGraph.ColorDataMaximum - surfaceGraph.ColorDataMinimum;
                    lowAbs = surfaceGraph.ColorDataMinimum + surfaceGraph.LowLimit * diff;
                    highAbs = surfaceGraph.ColorDataMinimum + surfaceGraph.HighLimit * diff;
                    lblDynamic.Text = (highAbs - lowAbs).ToString("0.0") + " " + dataInfo.ColorDataUnit;
                    lblLowLimit.Text = lowAbs.ToString("0.0") + " " + dataInfo.ColorDataUnit;
                    lblHighLimit.Text = highAbs.ToString("0.0") + " " + dataInfo.ColorDataUnit;
                }
                else
                {
                    diff = surfaceGraph.PhysicalMaximum - surfaceGraph.PhysicalMinimum;
                    lowAbs = surfaceGraph.PhysicalMinimum + surfaceGraph.LowLimit * diff;
                    highAbs = surfaceGraph.PhysicalMinimum + surfaceGraph.HighLimit * diff;
                    lblDynamic.Text = (highAbs - lowAbs).ToString("0.0") + " " + dataInfo.PhysicalZUnit;
                    lblLowLimit.Text = lowAbs.ToString("0.0") + " " + dataInfo.PhysicalZUnit;
                    lblHighLimit.Text = highAbs.ToString("0.0") + " " + dataInfo.PhysicalZUnit;
                }
            }
            else
            {
                lblDynamic.Text = "1.0";
                lblLowLimit.Text = "0.0";
                lblHighLimit.Text = "1.0";
            }
        }

        private void RepaintDisplay()
        {
            // Render draws the scene; Update then makes the display process its pending paint
            // right away instead of waiting for the message loop.
            display.Render();
            display.Update();
        }

        public DataInfoSurface Data
        {
            get { return dataInfo; }
            set
            {
                dataInfo = value;
                // The matrices reach the graph only on a compatible OS; otherwise, or for null,
                // the graph gets no data, and the labels and histogram still refresh below.
                if (dataInfo != null && IsCompatibleWithOS)
                {
                    surfaceGraph.PhysicalZScale = (float)dataInfo.PhysicalZScale;
                    // Example: scaleFactor 1.0 with a physical Y size of 500 gives a ZScale of
                    // 0.002.
                    surfaceGraph.ZScale = (float)(scaleFactor / dataInfo.PhysicalSizeY);
                    surfaceGraph.PhysicalWidth = (float)dataInfo.PhysicalSizeX;
                    surfaceGraph.PhysicalHeight = (float)dataInfo.PhysicalSizeY;
                    surfaceGraph.Data = ArrayAccessor2D<float>.Create(
                            dataInfo.Data,
                            dataInfo.MatrixOrder,
                            dataInfo.RowDirection,
                            dataInfo.ColumnDirection);
                    // Color data is loaded only in the alternative mode; switching modes later
                    // loads or clears it in RadColorModeZ_CheckedChanged.
                    if (radColorModeData.Checked)
                    {
                        surfaceGraph.ColorData = ArrayAccessor2D<float>.Create(
                                dataInfo.ColorData,
                                dataInfo.MatrixOrder,
                                dataInfo.RowDirection,
                                dataInfo.ColumnDirection);
                    }
                }
                else
                {
                    surfaceGraph.Data = null;
                }
                UpdateHistogram();
                UpdateLimitLabels();
                RepaintDisplay();
            }
        }

        public override string Text
        {
            get { return lblTitle.Text; }
            set { lblTitle.Text = value; }
        }

        public string ColorDataTitle
        {
            get { return radColorModeData.Text; }
            set { radColorModeData.Text = value; }
        }

        void Plot3D_Load(object sender, EventArgs e)
        {
            // Created at Load rather than in the constructor; every view-menu handler calls into
            // this object.
            mouseController = new MouseController(display, surfaceGraph);
            mouseController.ContextMenu += new MouseEventHandler(MouseController_ContextMenu);

            colorRuler.ColorSource = selectedColorSource;
            surfaceGraph.ColorSource = selectedColorSource;

            // Dispose detaches this handler and calls it directly, with the display's context made
            // current, when the display handle exists.
            this.Disposed += new EventHandler(Plot3D_Disposed);
        }
        
        private void ColorSchemeItem_Hover(object sender, EventArgs e)
        {
            // A hover previews the scheme on the ruler, and on the plot too only if
            // PreviewColorSchemePlot is set, without committing it.
            if (PreviewColorScheme) SetColorSchemeFromContextMenu(GetColorSourceFromTag(sender), PreviewColorSchemePlot, false);
        }

        private void CmColorScheme_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Every item in this menu was added by InitColorSchemeMenu as a ToolStripMenuItem, so
            // the casts hold; the loop unchecks all other items so only one stays checked.
            ToolStripMenuItem item = (ToolStripMenuItem)e.ClickedItem;
            item.Checked = true;
            SetColorSchemeFromContextMenu(GetColorSourceFromTag(item), true, true);
            foreach (ToolStripMenuItem colorItem in cmColorScheme.Items)
            {
                if (colorItem != item) colorItem.Checked = false;
            }
        }

        private void CmColorScheme_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            // A close caused by anything other than an item click undoes any hover preview by
            // reapplying the committed scheme.
            if (e.CloseReason != ToolStripDropDownCloseReason.ItemClicked && PreviewColorScheme)
                SetColorSchemeFromContextMenu(selectedColorSource, PreviewColorSchemePlot, false);
        }
        
        private void Plot3D_Disposed(object sender, EventArgs e)
        {
            // The graph is nulled after disposal, so any handler that runs afterwards would find
            // no graph.
            surfaceGraph.Dispose();
            surfaceGraph = null;
        }
        
        private void MouseController_ContextMenu(object sender, MouseEventArgs e)
        {
            cmDisplaySettings.Show(display, e.Location);
        }
        
        private void Display_Resize(object sender, EventArgs e)
        {
            RepaintDisplay();
        }

        private void tbScale_Scroll(object sender, EventArgs e)
        {
            // The label shows the factor with two decimals; the graph's ZScale is updated only
            // when data is loaded, but scaleFactor is kept either way and applied by the Data
            // setter.
            scaleFactor = Helper3D.Scale_0_1_x(tbScale, 20, 4);
            lblScale.Text = scaleFactor.ToString("0.00") + "x";
            if (dataInfo != null)
                surfaceGraph.ZScale = (float)(scaleFactor / dataInfo.PhysicalSizeY);
            RepaintDisplay();
        }

        private void lblScale_DoubleClick(object sender, EventArgs e)
        {
            // With Minimum 1 and Maximum 200 this gives 1 + (int)(199 / 4.0) = 50, the trackbar's
            // initial value. The Scroll handler is then called directly to apply it.
            tbScale.Value = tbScale.Minimum + (int)((tbScale.Maximum - tbScale.Minimum) / 4.0);
            tbScale_Scroll(tbScale, EventArgs.Empty);
        }

        private void Histogram_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (histogram.Histogram == null) return;
            // The chunk parameters scale with the matrix size. Example: a 1000 by 1000 matrix has
            // 1,000,000 points, giving chunkSize 1000 and chunkCount 200.
            long pixelCount = ((long)Data.Data.GetLength(0)) * ((long)Data.Data.GetLength(1));
            long chunkSize = pixelCount / 1000;
            int chunkCount = (int)(pixelCount / 5000);
            Limits limits = DataHelper.FindLimits(chunkSize, chunkSize, chunkCount, this.histogram.Histogram);
            
            blockLimitScrollbars = true;
            // Weise die Limits zu
            float low = limits.Low / this.histogram.Histogram.Length;
            float high = limits.High / this.histogram.Histogram.Length;
            tbLowLimit.Value = (int)(low * (tbLowLimit.Maximum - tbLowLimit.Minimum)) + tbLowLimit.Minimum;
            tbHighLimit.Value = (int)(high * (tbHighLimit.Maximum - tbHighLimit.Minimum)) + tbHighLimit.Minimum;
            // The graph gets the unrounded fractions, not the truncated trackbar positions.
            surfaceGraph.LowLimit = low;
            surfaceGraph.HighLimit = high;
            blockLimitScrollbars = false;
            RepaintDisplay();
            UpdateLimitLabels();
        }

        private void LowLimit_Scroll(object sender, EventArgs e)
        {
            if (blockLimitScrollbars) return;
            // Maps the trackbar position to a fraction of its range. Example: 250 on 0 to 1000
            // gives a LowLimit of 0.25.
            surfaceGraph.LowLimit =
                ((float)(tbLowLimit.Value - tbLowLimit.Minimum)) /
                    ((float)(tbLowLimit.Maximum - tbLowLimit.Minimum));
            RepaintDisplay();
            UpdateLimitLabels();
        }

        private void HighLimit_Scroll(object sender, EventArgs e)
        {
            if (blockLimitScrollbars) return;
            surfaceGraph.HighLimit =
                ((float)(tbHighLimit.Value - tbHighLimit.Minimum)) /
                    ((float)(tbHighLimit.Maximum - tbHighLimit.Minimum));
            RepaintDisplay();
            UpdateLimitLabels();
        }

        private void UseLight_CheckedChanged(object sender, EventArgs e)
        {
            surfaceGraph.UseLight = tsmiUseLight.Checked;
            RepaintDisplay();
        }
        
        private void UseSpecular_CheckedChanged(object sender, EventArgs e)
        {
            surfaceGraph.UseSpecularReflections = tsmiUseSpecular.Checked;
            RepaintDisplay();
        }
        
        private void ViewTop_Click(object sender, EventArgs e)
        {
            mouseController.ResetMove();
            mouseController.ResetZoom();
            surfaceGraph.SurfaceZRotation = 0f;
            surfaceGraph.CameraXRotation = 90f;
            RepaintDisplay();
        }
        
        private void ViewFront_Click(object sender, EventArgs e)
        {
            mouseController.ResetMove();
            mouseController.ResetZoom();
            surfaceGraph.SurfaceZRotation = 0f;
            surfaceGraph.CameraXRotation = 0f;
            RepaintDisplay();
        }
        
        private void ViewPerspective_Click(object sender, EventArgs e)
        {
            mouseController.ResetMove();
            mouseController.ResetPan();
            mouseController.ResetZoom();
            RepaintDisplay();
        }
        
        private void ViewResetMove_Click(object sender, EventArgs e)
        {
            mouseController.ResetMove();
            RepaintDisplay();
        }
        
        private void ViewResetZoom_Click(object sender, EventArgs e)
        {
            mouseController.ResetZoom();
            RepaintDisplay();
        }

        private void RadColorModeZ_CheckedChanged(object sender, EventArgs e)
        {
            // Because both radio buttons share a panel, this handler runs on every mode switch,
            // whichever button the user clicks. The limits, schemes and color matrix change while
            // the graph build is suspended; the histogram and labels are refreshed only after
            // ResumeBuild, because they read the graph's statistics.
            surfaceGraph.SuspendBuild();
            // Tausche die Limits
            int t = tbLowLimit.Value;
            tbLowLimit.Value = hiddenLowLimit;
            hiddenLowLimit = t;
            surfaceGraph.LowLimit =
                ((float)(tbLowLimit.Value - tbLowLimit.Minimum)) /
                    ((float)(tbLowLimit.Maximum - tbLowLimit.Minimum));
            t = tbHighLimit.Value;
            tbHighLimit.Value = hiddenHighLimit;
            hiddenHighLimit = t;
            surfaceGraph.HighLimit =
                ((float)(tbHighLimit.Value - tbHighLimit.Minimum)) /
                    ((float)(tbHighLimit.Maximum - tbHighLimit.Minimum));
            // Tausche die Farbquellen
            IColorSource tmpColorSource = selectedColorSource;
            selectedColorSource = hiddenColorSource;
            hiddenColorSource = tmpColorSource;
            colorRuler.ColorSource = selectedColorSource;
            surfaceGraph.ColorSource = selectedColorSource;
            // Tausche die Farbmatrizen
            if (radColorModeData.Checked && dataInfo != null)
            {
                surfaceGraph.ColorData = ArrayAccessor2D<float>.Create(
                        dataInfo.ColorData,
                        dataInfo.MatrixOrder,
                        dataInfo.RowDirection,
                        dataInfo.ColumnDirection);
            }
            else
            {
                surfaceGraph.ColorData = null;
            }
            surfaceGraph.ResumeBuild();
            UpdateHistogram();
            UpdateLimitLabels();
            RepaintDisplay();
        }

        private void chkToggleControls_CheckedChanged(object sender, EventArgs e)
        {
            // Hiding the controls lets the display span the whole width apart from a 2-pixel
            // margin on each side.
            if (chkToggleControls.Checked)
            {
                panelControls.Visible = false;
                lblScale.Visible = false;
                tbScale.Visible = false;
                display.Left = 2;
                display.Width = this.Width - 4;
            }
            else
            {
                // Showing them fits the display between the panel and the scale column. Example:
                // at a width of 800 this is 800 - 222 - 45 - 19 = 514 pixels, starting at 6 + 222
                // + 4 = 232.
                display.Width = this.Width - panelControls.Width - lblScale.Width - 19;
                display.Left = panelControls.Left + panelControls.Width + 4;
                panelControls.Visible = true;
                lblScale.Visible = true;
                tbScale.Visible = true;
            }
        }
    }
}
