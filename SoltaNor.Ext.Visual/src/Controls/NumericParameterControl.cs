using System;
using System.Windows.Forms;
using SoltaNor.Core;

namespace SoltaNor.Ext.Visual.Controls
{
    /// <summary>
    /// Caption, slider and number field for one numeric node parameter. A value changed here is
    /// written as a new token into the bound in-port; binding a port shows the port's value.
    /// </summary>
    public class NumericParameterControl : UserControl
    {
        private readonly Label lblCaption;
        private readonly TrackBar trackBar;
        private readonly NumericUpDown numValue;

        private double defaultValue;
        private double minimum;
        private double maximum = 100;
        private double step = 1;
        private double value;
        private InPort port;
        private bool updating;

        public event EventHandler ValueChanged;

        public NumericParameterControl()
        {
            lblCaption = new Label { Dock = DockStyle.Left, Width = 70, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
            numValue = new NumericUpDown { Dock = DockStyle.Right, Width = 60, TextAlign = HorizontalAlignment.Right };
            trackBar = new TrackBar { Dock = DockStyle.Fill, AutoSize = false, TickStyle = TickStyle.None };
            Controls.Add(trackBar);
            Controls.Add(numValue);
            Controls.Add(lblCaption);

            trackBar.ValueChanged += delegate { if (!updating) Value = minimum + trackBar.Value * step; };
            numValue.ValueChanged += delegate { if (!updating) Value = (double)numValue.Value; };
            UpdateRange();
        }

        public string Caption
        {
            get { return lblCaption.Text; }
            set { lblCaption.Text = value; }
        }

        /// <summary>
        /// Value shown when the bound port holds no value.
        /// </summary>
        public double DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = value; }
        }

        public double Minimum
        {
            get { return minimum; }
            set { minimum = value; UpdateRange(); }
        }

        public double Maximum
        {
            get { return maximum; }
            set { maximum = value; UpdateRange(); }
        }

        public double Step
        {
            get { return step; }
            set { step = value; UpdateRange(); }
        }

        public double Value
        {
            get { return value; }
            set
            {
                value = Math.Max(minimum, Math.Min(maximum, value));
                if (this.value == value) return;
                this.value = value;
                ShowValue();
                if (port != null)
                    port.UpdateToken(new Token(value));
                if (ValueChanged != null)
                    ValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the in-port the value is written to; setting it shows the port's current
        /// value without writing it back.
        /// </summary>
        public InPort Port
        {
            get { return port; }
            set
            {
                port = value;
                if (port != null)
                {
                    this.value = Math.Max(minimum, Math.Min(maximum, Convert.ToDouble(port.GetCurrentValue<object>(defaultValue))));
                    ShowValue();
                }
            }
        }

        /// <summary>
        /// The slider counts steps from Minimum; the number field shows as many decimals as Step has.
        /// </summary>
        private void UpdateRange()
        {
            updating = true;
            trackBar.Minimum = 0;
            trackBar.Maximum = Math.Max(0, (int)Math.Round((maximum - minimum) / step));
            trackBar.SmallChange = 1;
            trackBar.LargeChange = Math.Max(1, trackBar.Maximum / 10);
            numValue.DecimalPlaces = Math.Max(0, (int)Math.Ceiling(-Math.Log10(step) - 1e-9));
            numValue.Increment = (decimal)step;
            numValue.Minimum = (decimal)minimum;
            numValue.Maximum = (decimal)maximum;
            updating = false;
            value = Math.Max(minimum, Math.Min(maximum, value));
            ShowValue();
        }

        private void ShowValue()
        {
            updating = true;
            trackBar.Value = Math.Max(trackBar.Minimum, Math.Min(trackBar.Maximum, (int)Math.Round((value - minimum) / step)));
            numValue.Value = Math.Max(numValue.Minimum, Math.Min(numValue.Maximum, (decimal)value));
            updating = false;
        }
    }
}
