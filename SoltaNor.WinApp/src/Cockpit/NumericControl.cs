/*
 * Shows a numeric cockpit extension either as a spin box or as a slider with a value label, and
 * keeps it in two-way sync with that extension. On attach it copies range, decimal places, value
 * and style from the extension and subscribes to their change events, and on removal it
 * unsubscribes. The slider holds integers scaled by ten to the power of the decimal places, so
 * values convert through DecimalPower. User edits flow through MyValueChangedHandler into the
 * extension's UpdateValue, extension changes flow back through ExtValueChangedHandler, and three
 * flags stop each direction from echoing into the other.
 */
using System;
using System.ComponentModel;
using SoltaNor.Ext.Cockpit.Model;

namespace SoltaNor.WinApp.Cockpit
{
    public class NumericControl : BaseCockpitInputControl
    {
        /// <summary>
        /// Starts as Slider, which matches the designer setup where the spin box is hidden and the
        /// track bar shown.
        /// </summary>
        private NumericStyle numStyle = NumericStyle.Slider;
        /// <summary>
        /// Set while the control reconfigures itself, so editor events raised by that work are not
        /// pushed to the extension.
        /// </summary>
        private bool blockValueChange;
        /// <summary>
        /// True while a value that came from the extension is being applied to the editors.
        /// </summary>
        private bool updatingMyState = false;
        /// <summary>
        /// True while this control pushes a value to the extension, so the extension's own
        /// ValueChanged echo is ignored.
        /// </summary>
        private bool changeSourceIsMe = false;

        private IContainer components;

        public NumericControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null when no extension is attached or it is not numeric; most members below dereference
        /// it without a check.
        /// </summary>
        private NumericCockpitExtension NumericExt { get { return Extension as NumericCockpitExtension; } }

        protected override void OnCockpitExtensionAttaching()
        {
            base.OnCockpitExtensionAttaching();

            if (NumericExt == null)
                return;

            // Blocking here keeps the initial copy of range and value from being written back to
            // the extension.
            blockValueChange = true;

            // Bounds are set before Value because both editors reject a Value outside their
            // Minimum and Maximum.
            Min = NumericExt.Min.Value;
            Max = NumericExt.Max.Value;
            DecimalPlaces = NumericExt.DecimalPlaces.Value;
            Value = NumericExt.Value;
            Style = NumericExt.Style.Value;

            // Subscriptions start only after the initial copy, so none of the handlers run during
            // it.
            BeginSyncedListeningToEvent(NumericExt.Style, "ValueChanged", StyleChangedHandler);
            BeginSyncedListeningToEvent(NumericExt.Min, "ValueChanged", MinChangedHandler);
            BeginSyncedListeningToEvent(NumericExt.Max, "ValueChanged", MaxChangedHandler);
            BeginSyncedListeningToEvent(NumericExt.DecimalPlaces, "ValueChanged", DecimalPlacesChangedHandler);

            BeginSyncedListeningToEvent(NumericExt, "ValueChanged", ExtValueChangedHandler);

            blockValueChange = false;
        }

        protected override void OnCockpitExtensionRemoving()
        {
            if (NumericExt != null)
            {
                EndSyncedListeningToEvent(NumericExt.Style, "ValueChanged", StyleChangedHandler);
                EndSyncedListeningToEvent(NumericExt.Min, "ValueChanged", MinChangedHandler);
                EndSyncedListeningToEvent(NumericExt.Max, "ValueChanged", MaxChangedHandler);
                EndSyncedListeningToEvent(NumericExt.DecimalPlaces, "ValueChanged", DecimalPlacesChangedHandler);
                EndSyncedListeningToEvent(NumericExt, "ValueChanged", ExtValueChangedHandler);
            }

            base.OnCockpitExtensionRemoving();
        }

        private void StyleChangedHandler(object sender, EventArgs e)
        {
            Style = NumericExt.Style.Value;
        }

        private void MinChangedHandler(object sender, EventArgs e)
        {
            Min = NumericExt.Min.Value;
        }

        private void MaxChangedHandler(object sender, EventArgs e)
        {
            Max = NumericExt.Max.Value;
        }

        private void DecimalPlacesChangedHandler(object sender, EventArgs e)
        {
            DecimalPlaces = NumericExt.DecimalPlaces.Value;
        }

        /// <summary>
        /// Switching style reads the value through the old style's getter, then writes it back so
        /// both editors agree; Textbox shows only the spin box, Slider shows the track bar and its
        /// label.
        /// </summary>
        public NumericStyle Style
        {
            get { return numStyle; }
            set
            {
                if (numStyle == value)
                    return;

                blockValueChange = true;
                var val = Value;

                numStyle = value;
                Value = val;

                blockValueChange = false;

                numUpDown.Visible = numStyle == NumericStyle.Textbox;
                trackBar.Visible = numStyle == NumericStyle.Slider;
                lblValue.Visible = numStyle == NumericStyle.Slider;
            }
        }

        /// <summary>
        /// The getter reads whichever editor the style uses, e.g. track bar 1234 with 2 decimal
        /// places gives 12.34. The setter clamps to the extension's range and writes both editors:
        /// with range 0 to 10 and 2 places, 12.5 becomes 10, so spin box 10 and track bar 1000.
        /// </summary>
        public double Value
        {
            get
            {
                switch (Style)
                {
                    case NumericStyle.Textbox:
                        return Convert.ToDouble(numUpDown.Value);
                    case NumericStyle.Slider:
                        return (Convert.ToDouble(trackBar.Value) / DecimalPower);
                    default:
                        return 0;
                }
            }
            set
            {
                var val = Math.Max(Min, Math.Min(Max, value));
                numUpDown.Value = Convert.ToDecimal(val);
                trackBar.Value = Convert.ToInt32(val * DecimalPower);
            }
        }

        /// <summary>
        /// Changing a bound can clamp the editors' value; if it moved, MyValueChangedHandler
        /// refreshes the label and, unless blocked, reports the clamped value.
        /// </summary>
        public double Min
        {
            private get { return NumericExt.Min.Value; }
            set
            {
                var val = Value;
                numUpDown.Minimum = Convert.ToDecimal(value);
                trackBar.Minimum = Convert.ToInt32(value * DecimalPower);
                if (Math.Abs(Value - val) > double.Epsilon)
                    MyValueChangedHandler(this, EventArgs.Empty);
            }
        }

        public double Max
        {
            private get { return NumericExt.Max.Value; }
            set
            {
                var val = Value;
                numUpDown.Maximum = Convert.ToDecimal(value);
                trackBar.Maximum = Convert.ToInt32(value * DecimalPower);
                if (Math.Abs(Value - val) > double.Epsilon)
                    MyValueChangedHandler(this, EventArgs.Empty);
            }
        }

        public byte DecimalPlaces
        {
            private get { return NumericExt.DecimalPlaces.Value; }
            set
            {
                // The value is read with the old scale, since the track bar still holds integers
                // scaled by the previous number of decimal places.
                var val = Style == NumericStyle.Slider
                    ? trackBar.Value / Math.Pow(10.0, numUpDown.DecimalPlaces)
                    : Value;
                // The previous block state is restored rather than cleared, because attaching
                // already blocks while it calls this setter.
                var wasBlocked = blockValueChange;
                blockValueChange = true;
                numUpDown.DecimalPlaces = value;
                // Re-assigning the bounds rescales the track bar range with the new factor, e.g.
                // 1.5 at one place (15) becomes 150 at two.
                Min = NumericExt.Min.Value;
                Max = NumericExt.Max.Value;
                Value = val;
                blockValueChange = wasBlocked;
                // A large step and the tick spacing equal ten whole units, e.g. 1000 track steps
                // at 2 decimal places.
                trackBar.LargeChange = (int)(10.0 * DecimalPower);
                trackBar.TickFrequency = trackBar.LargeChange;
            }
        }

        /// <summary>
        /// Ten to the power of the extension's decimal places, e.g. 3 places gives 1000.
        /// </summary>
        private double DecimalPower
        {
            get { return Math.Pow(10.0, NumericExt.DecimalPlaces.Value); }
        }

        /// <summary>
        /// Wired to the spin box change and to both track bar events. The label is refreshed on
        /// every call, even when the push is suppressed, rounded to the decimal places: 3.14159 at
        /// 2 places gives 314 / 100 = 3.14.
        /// </summary>
        private void MyValueChangedHandler(object sender, EventArgs e)
        {
            var fac = DecimalPower;
            lblValue.Text = (Math.Round(Value * fac) / fac).ToString();
            if (updatingMyState)
                return;
            if (blockValueChange)
                return;
            if (NumericExt != null)
            {
                changeSourceIsMe = true;
                NumericExt.UpdateValue(Value);
                changeSourceIsMe = false;
            }
        }

        /// <summary>
        /// Ignores changes this control started; otherwise applies the extension value while
        /// updatingMyState keeps the resulting editor events from pushing it back.
        /// </summary>
        private void ExtValueChangedHandler(object sender, EventArgs eventArgs)
        {
            if (changeSourceIsMe)
                return;
            updatingMyState = true;
            Value = NumericExt.Value;
            updatingMyState = false;
        }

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

        /// <summary>
        /// Both editors live in panelContent from the base control and share one change handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.numUpDown = new System.Windows.Forms.NumericUpDown();
            this.trackBar = new System.Windows.Forms.TrackBar();
            this.lblValue = new System.Windows.Forms.Label();
            this.panelContent.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar)).BeginInit();
            this.SuspendLayout();
            // 
            // panelContent
            // 
            this.panelContent.Controls.Add(this.trackBar);
            this.panelContent.Controls.Add(this.lblValue);
            this.panelContent.Controls.Add(this.numUpDown);
            // 
            // numUpDown
            // 
            this.numUpDown.DecimalPlaces = 2;
            this.numUpDown.Dock = System.Windows.Forms.DockStyle.Fill;
            this.numUpDown.Location = new System.Drawing.Point(0, 0);
            this.numUpDown.Name = "numUpDown";
            this.numUpDown.Size = new System.Drawing.Size(208, 20);
            this.numUpDown.TabIndex = 4;
            this.numUpDown.ThousandsSeparator = true;
            this.numUpDown.Visible = false;
            this.numUpDown.ValueChanged += MyValueChangedHandler;
            // 
            // trackBar
            // 
            this.trackBar.AutoSize = false;
            this.trackBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trackBar.LargeChange = 10;
            this.trackBar.Location = new System.Drawing.Point(0, 0);
            this.trackBar.Maximum = 100;
            this.trackBar.Name = "trackBar";
            this.trackBar.Size = new System.Drawing.Size(164, 28);
            this.trackBar.TabIndex = 5;
            this.trackBar.TickFrequency = 10;
            this.trackBar.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackBar.Scroll += MyValueChangedHandler;
            this.trackBar.ValueChanged += MyValueChangedHandler;
            // 
            // lblValue
            // 
            this.lblValue.Dock = System.Windows.Forms.DockStyle.Right;
            this.lblValue.Location = new System.Drawing.Point(164, 0);
            this.lblValue.Name = "lblValue";
            this.lblValue.Size = new System.Drawing.Size(44, 28);
            this.lblValue.TabIndex = 6;
            this.lblValue.Text = "0";
            this.lblValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // NumericControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "NumericControl";
            this.panelContent.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.NumericUpDown numUpDown;
        private System.Windows.Forms.TrackBar trackBar;
        private System.Windows.Forms.Label lblValue;
    }
}
