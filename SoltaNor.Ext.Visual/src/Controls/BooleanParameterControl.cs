using System;
using System.Windows.Forms;
using SoltaNor.Core;

namespace SoltaNor.Ext.Visual.Controls
{
    /// <summary>
    /// Check box for one boolean node parameter. A value changed here is written as a new token
    /// into the bound in-port; binding a port shows the port's value.
    /// </summary>
    public class BooleanParameterControl : UserControl
    {
        private readonly CheckBox chkValue;
        private bool defaultValue;
        private InPort port;
        private bool updating;

        public event EventHandler ValueChanged;

        public BooleanParameterControl()
        {
            chkValue = new CheckBox { Dock = DockStyle.Fill };
            Controls.Add(chkValue);
            chkValue.CheckedChanged += delegate
            {
                if (updating) return;
                if (port != null)
                    port.UpdateToken(new Token(chkValue.Checked));
                if (ValueChanged != null)
                    ValueChanged(this, EventArgs.Empty);
            };
        }

        public string Caption
        {
            get { return chkValue.Text; }
            set { chkValue.Text = value; }
        }

        /// <summary>
        /// Value shown when the bound port holds no value.
        /// </summary>
        public bool DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = value; }
        }

        public bool Value
        {
            get { return chkValue.Checked; }
            set { chkValue.Checked = value; }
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
                    updating = true;
                    chkValue.Checked = Convert.ToBoolean(port.GetCurrentValue<object>(defaultValue));
                    updating = false;
                }
            }
        }
    }
}
