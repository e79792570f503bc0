/*
 * Shows a float matrix as a false-colour image with a vertical histogram, a colour ruler and two
 * trackbars that choose the shown value window. Setting Data starts a background task that builds
 * the image and histogram under a lock, picks auto-fit limits and then updates labels, trackbars
 * and the picture on the UI thread. Limits are fractions of the data range, where 0 is the minimum
 * and 1 is the maximum. They are shared by MatrixImage, the trackbars (0–1000) and the labels. A
 * context menu of colour schemes can preview a scheme on hover and commits it on click.
 */
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
namespace de.torriren.controls
{
    public partial class PlotMatrix : UserControl
    {
        /// <summary>
        /// Static, so every PlotMatrix starts with the same scheme object, and the menu uses
        /// reference equality against it to tick the first item.
        /// </summary>
        private static readonly IColorSource startColorSource = ColorSchemes.GetScheme("Grauverlauf");
        private IColorSource selectedColorSource;

        /// <summary>
        /// When true, hovering over a menu item shows that scheme on the colour ruler;
        /// PreviewColorSchemePlot also repaints the plot with it.
        /// </summary>
        public bool PreviewColorScheme { get; set; }

        public bool PreviewColorSchemePlot { get; set; }

        private readonly MatrixImage image;

        private DataInfoMatrix dataInfo;

        /// <summary>
        /// Serialises ProcessDataInfo runs, so a second Data assignment waits until the first has
        /// finished building image and histogram.
        /// </summary>
        private readonly object dataProcLock = new object();
        
        #region Events

        public event System.EventHandler LowLimitChanged;

        public event System.EventHandler HighLimitChanged;

        public event System.EventHandler SelectionChanged;

        /// <summary>
        /// Set while code writes trackbar values, so the Scroll handlers ignore those writes.
        /// </summary>
        private bool blockLimitScrollbars;

        /// <summary>
        /// Delays the waiting animation, so it appears only if processing takes longer than 500 ms.
        /// </summary>
        private readonly Timer waitActivationTimer = new Timer{ Interval = 500 };

        #endregion

        #region Constructors and Designer

        public PlotMatrix()
        {
            // InitializeComponent must run first, because InitColorSchemeMenu fills cmColorScheme,
            // which it creates.
            InitializeComponent();
            InitColorSchemeMenu();
            selectedColorSource = startColorSource;
            image = new MatrixImage();
            colorRuler.ColorSource = selectedColorSource;
            image.ColorSource = selectedColorSource;

            waitActivationTimer.Tick += WaitActivationTimerTick;

            // 1000 matches the button preset as checked, whose Tag is "1000" (1‰ cropped at each
            // histogram end).
            AutofitHistogramCrop = 1000;
        }

        #endregion

        #region Properties

        public override string Text
        {
            get { return lblTitle.Text; }
            set { lblTitle.Text = value; }
        }

        public DataInfoMatrix Data
        {
            get { return dataInfo; }
            // Returns at once. The timer is started, the image is built on a thread-pool task, and
            // the continuation stops the timer and clears the animation whether the task succeeded
            // or not.
            set
            {
                dataInfo = value;
                SetWaitingAnimation(false, true);
                var dataProc = new Task(ProcessDataInfo);
                dataProc.ContinueWith(task =>
                                          {
                                              SetWaitingAnimation(false, false);
                                          });
                dataProc.Start();                
            }
        }

        private void WaitActivationTimerTick(object sender, System.EventArgs e)
        {
            SetWaitingAnimation(true, false);
        }

        /// <summary>
        /// With timer true only the timer is enabled and the animation is left as it is; with timer
        /// false the timer stops and the animation is set. Calls from worker threads are marshalled
        /// to the UI thread with Invoke.
        /// </summary>
        private void SetWaitingAnimation(bool animation, bool timer)
        {
            if (InvokeRequired)
            {
                Invoke(new System.Action<bool, bool>(SetWaitingAnimation), animation, timer);
                return;
            }
            waitActivationTimer.Enabled = timer;
            if (!timer) picBox.WaitingAnimation = animation;
        }

        private void ProcessDataInfo()
        {
            lock (dataProcLock)
            {
                // Reads the field once, so a concurrent Data assignment cannot swap it between the
                // null check and its use.
                var info = dataInfo;
                if (info != null)
                {
                    image.PhysicalWidth = (float)info.PhysicalSizeX;
                    image.PhysicalHeight = (float)info.PhysicalSizeY;
                    image.Data = ArrayAccessor2D<float>.Create(
                        info.Data,
                        info.MatrixOrder,
                        info.RowDirection,
                        info.ColumnDirection);
                }
                else
                {
                    image.Data = null;
                }
                // Histogram must be set before auto-fit, because RecalcAutofitHistogram returns
                // early while histogram.Histogram is null.
                RecalcHistogram();
                RecalcAutofitHistogram();
                ShowNewData();
            }
        }

        /// <summary>
        /// Runs on the UI thread, either directly or through Invoke, because it writes to controls.
        /// </summary>
        private void ShowNewData()
        {
            if (InvokeRequired)
            {
                Invoke(new System.Action(ShowNewData));
                return;
            }
            UpdateHistogramGui();
            UpdateAutofitHistogramGui();
            UpdateLimitLabels();
            RepaintDisplay();
        }

        public double LowLimit {get { return image.LowLimit; }}

        public double HighLimit {get { return image.HighLimit; }}

        public double Minimum { get { return image.Minimum; } }

        public double Maximum { get { return image.Maximum; } }

        public bool IsRectangleSelected {get { return picBox.SelectionState == ZoomPictureBox.SelectionStates.Rectangle; }}

        public Rectangle RectangleSelection {get { return picBox.Selection; }}

        public bool ShowSelectionControls
        {
            get { return picBox.ShowSelectionTools; }
            set { picBox.ShowSelectionTools = value; }
        }

        #endregion

        #region Color palette

        public System.Drawing.Bitmap GetImage()
        {
            if (image == null) return null;
            return image.Image;
        }

        /// <summary>
        /// Adds one checkable item per scheme and stores the IColorSource in its Tag, where the
        /// hover and click handlers read it back.
        /// </summary>
        private void InitColorSchemeMenu()
        {
            System.Windows.Forms.ToolStripMenuItem item;
            foreach (var pair in ColorSchemes.Schemes)
            {
                item = new System.Windows.Forms.ToolStripMenuItem(pair.Key)
                           {
                               Tag = pair.Value, 
                               Checked = pair.Value == startColorSource
                           };
                item.MouseEnter += ColorSchemeItem_Hover;
                cmColorScheme.Items.Add(item);
            }
            cmColorScheme.ItemClicked += CmColorScheme_ItemClicked;
            cmColorScheme.Closed += CmColorScheme_Closed;
        }

        /// <summary>
        /// Returns null when the sender is neither a ToolStripItem nor a Control, or when its Tag
        /// is not an IColorSource.
        /// </summary>
        private static IColorSource GetColorSourceFromTag(object sender)
        {
            if (sender is System.Windows.Forms.ToolStripItem)
                return ((System.Windows.Forms.ToolStripItem)sender).Tag as IColorSource;
            if (sender is System.Windows.Forms.Control)
                return ((System.Windows.Forms.Control)sender).Tag as IColorSource;
            return null;
        }

        /// <summary>
        /// Always updates the ruler. It changes the plot only when updatePlot is true, and commits
        /// the scheme as selectedColorSource only when select is also true.
        /// </summary>
        private void SetColorSchemeFromContextMenu(IColorSource cs, bool updatePlot, bool select)
        {
            colorRuler.ColorSource = cs;
            if (updatePlot)
            {
                image.ColorSource = cs;
                RepaintDisplay();
                if (select)
                {
                    selectedColorSource = cs;
                    selectedColorSource.Invert = chkInvert.Checked;
                }
            }
        }

        #endregion

        #region TabControl Update Control

        private void RepaintDisplay()
        {
            picBox.Image = image.Image;
        }

        private void RecalcHistogram()
        {
            histogram.Histogram = image.Histogram;
        }

        private void UpdateHistogramGui()
        {
            if (dataInfo != null)
            {
                
                lblHistMin.Text = (image.Minimum * dataInfo.DataScale).ToString("0.0") + " " + dataInfo.DataUnit;
                lblHistMax.Text = (image.Maximum * dataInfo.DataScale).ToString("0.0") + " " + dataInfo.DataUnit;
            }
            else
            {
                lblHistMin.Text = "0.0";
                lblHistMax.Text = "1.0";
            }
        }

        private void UpdateLimitLabels()
        {
            if (dataInfo != null)
            {
                // Converts fractional limits to data units. Example: min 2, max 12, limits
                // 0.25/0.75, scale 1 give d 10, low 4.5, high 9.5 and a dynamic range of 5.0.
                var d = image.Maximum - image.Minimum;
                var low = (image.Minimum + image.LowLimit * d) * dataInfo.DataScale;
                var high = (image.Minimum + image.HighLimit * d) * dataInfo.DataScale;
                lblDynamic.Text = (high - low).ToString("0.0") + " " + dataInfo.DataUnit;
                lblLowLimit.Text = low.ToString("0.0") + " " + dataInfo.DataUnit;
                lblHighLimit.Text = high.ToString("0.0") + " " + dataInfo.DataUnit;
            }
            else
            {
                lblDynamic.Text = "1.0";
                lblLowLimit.Text = "0.0";
                lblHighLimit.Text = "1.0";
            }
        }

        private void PlotMatrix_Load(object sender, System.EventArgs e)
        {
        }
        #endregion

        #region Control Panel Event Handler

        /// <summary>
        /// A preview never commits, so CmColorScheme_Closed can restore selectedColorSource
        /// afterwards.
        /// </summary>
        private void ColorSchemeItem_Hover(object sender, System.EventArgs e)
        {
            if (PreviewColorScheme) SetColorSchemeFromContextMenu(
                GetColorSourceFromTag(sender),
                PreviewColorSchemePlot,
                false);
        }

        private void CmColorScheme_ItemClicked(object sender, System.Windows.Forms.ToolStripItemClickedEventArgs e)
        {
            var item = (System.Windows.Forms.ToolStripMenuItem)e.ClickedItem;
            item.Checked = true;
            SetColorSchemeFromContextMenu(GetColorSourceFromTag(item), true, true);
            // Every item in the menu is a ToolStripMenuItem, so the cast in this loop holds.
            foreach (System.Windows.Forms.ToolStripMenuItem tsItem in cmColorScheme.Items)
            {
                if (tsItem != item) tsItem.Checked = false;
            }
        }

        /// <summary>
        /// When the menu closes without a click, for example on Escape or a click outside, any
        /// hover preview is reverted to the committed scheme.
        /// </summary>
        private void CmColorScheme_Closed(object sender, System.Windows.Forms.ToolStripDropDownClosedEventArgs e)
        {
            if (e.CloseReason != System.Windows.Forms.ToolStripDropDownCloseReason.ItemClicked)
            {
                if (PreviewColorScheme)
                    SetColorSchemeFromContextMenu(
                        selectedColorSource, 
                        PreviewColorSchemePlot, 
                        false);
            }
        }

        /// <summary>
        /// Re-applies auto-fit and overwrites any limits set by hand with the trackbars. The sender
        /// and event arguments are not used, so AutoFitClick passes nulls.
        /// </summary>
        private void Histogram_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (histogram.Histogram == null) return;
            RecalcAutofitHistogram();
            UpdateAutofitHistogramGui();
            UpdateLimitLabels();
            RepaintDisplay();
        }

        /// <summary>
        /// Divisor of the pixel count that gives how many pixels are cut off at each histogram end;
        /// 0 turns cropping off.
        /// </summary>
        private int AutofitHistogramCrop { get; set; }

        private void RecalcAutofitHistogram()
        {
            var data = Data;
            if (data == null || data.Data == null) return;
            if (histogram.Histogram == null) return;
            var pixelCount = data.Data.LongLength;
            
            if (AutofitHistogramCrop > 0)
            {
                // Example: 1,000,000 values with crop 1000 gives 1000 values cut at each end, and
                // binTolerance = 1,000,000 / 5000 = 200.
                var crop = pixelCount/AutofitHistogramCrop;
                var binTolerance = (int) (pixelCount/5000);
                var autoLimits = DataHelper.FindLimits(crop, crop, binTolerance, histogram.Histogram);
                // FindLimits works in histogram bin positions; dividing by the bin count turns
                // them into the 0..1 fractions used by the image.
                AutoLimits = new Limits(
                    autoLimits.Low / histogram.Histogram.Length,
                    autoLimits.High / histogram.Histogram.Length);
            }
            else AutoLimits = new Limits(0, 1);
            image.SetLimits(AutoLimits.Low, AutoLimits.High);
        }

        private Limits AutoLimits { get; set; }
 
        private void UpdateAutofitHistogramGui()
        {
            if (histogram.Histogram == null)
            {
                return;
            }
            // Writing Value here does not raise Scroll, but the flag also guards against handlers
            // reacting to these writes.
            blockLimitScrollbars = true;
            // Example: Low 0.25 on a 0–1000 trackbar gives 0.25 × 1000 + 0 = 250.
            tbLowLimit.Value = (int)(AutoLimits.Low * (tbLowLimit.Maximum - tbLowLimit.Minimum)) + tbLowLimit.Minimum;
            tbHighLimit.Value = (int)(AutoLimits.High * (tbHighLimit.Maximum - tbHighLimit.Minimum)) + tbHighLimit.Minimum;
            blockLimitScrollbars = false;
        }

        private void LowLimit_Scroll(object sender, System.EventArgs e)
        {
            if (blockLimitScrollbars) return;
            // Inverse of the mapping in UpdateAutofitHistogramGui: 250 gives 0.25. The high limit
            // is kept as it is and is not forced above the low one.
            var low = (float)(tbLowLimit.Value - tbLowLimit.Minimum) / (tbLowLimit.Maximum - tbLowLimit.Minimum);
            var high = image.HighLimit;
            image.SetLimits(low, high);
            UpdateLimitLabels();
            RepaintDisplay();
            if(LowLimitChanged!=null) LowLimitChanged(this, System.EventArgs.Empty);
        }

        private void HighLimit_Scroll(object sender, System.EventArgs e)
        {
            if (blockLimitScrollbars) return;
            var low = image.LowLimit;
            var high = (float)(tbHighLimit.Value - tbHighLimit.Minimum) / (tbHighLimit.Maximum - tbHighLimit.Minimum);
            image.SetLimits(low, high);
            RepaintDisplay();
            UpdateLimitLabels();
            // The event is raised after the image and labels already show the new limit.
            if (HighLimitChanged != null) HighLimitChanged(this, System.EventArgs.Empty);
        }



        /// <summary>
        /// Checked hides the panel and lets the picture fill the width; unchecked shrinks the
        /// picture before the panel is shown again.
        /// </summary>
        private void chkToggleControls_CheckedChanged(object sender, System.EventArgs e)
        {
            
            if (chkToggleControls.Checked)
            {
                panelControls.Visible = false;
                picBox.Left = 2;
                picBox.Width = this.Width - 4;
            }
            else
            {
                picBox.Width = this.Width - (panelControls.Width + 19);
                picBox.Left = panelControls.Left + panelControls.Width + 4;
                panelControls.Visible = true;
            }
        }

        private void picBox_SelectionChanged(object sender, System.EventArgs e)
        {
            if (SelectionChanged != null) SelectionChanged(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// The invert flag is set on every scheme in ColorSchemes.Schemes, so hover previews of
        /// other schemes match the checkbox state.
        /// </summary>
        private void chkInvert_CheckedChanged(object sender, System.EventArgs e)
        {
            selectedColorSource.Invert = chkInvert.Checked;
            colorRuler.Invalidate();
            foreach (var cs in ColorSchemes.Schemes.Values)
                cs.Invert = chkInvert.Checked;
            if (image != null)
                image.ColorSource = selectedColorSource;
            RepaintDisplay();
        }

        /// <summary>
        /// Each preset button's Tag holds the crop divisor ("0", "1000", "50", "10"). The handler
        /// runs on CheckedChanged, which fires both when a button is checked and when it is
        /// unchecked.
        /// </summary>
        private void AutoFitClick(object sender, System.EventArgs e)
        {
            AutofitHistogramCrop = int.Parse((string)((Control)sender).Tag);
            Histogram_MouseDoubleClick(null, null);
        }

        #endregion
    }
}
