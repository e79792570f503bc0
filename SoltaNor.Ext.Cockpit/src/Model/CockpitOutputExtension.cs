using System;
using SoltaNor.Ext.Cockpit;

namespace SoltaNor.Ext.Cockpit.Model
{
    /// <summary>
    /// Represents a base functionality for a cockpit output extension. A cockpit output extension can publish new
    /// output values with the <see cref="PublishNewValue(Object)"/> method. Typically, a cockpit output extension is
    /// used solely by the <see cref="CockpitOutputNode{T}"/> class.
    /// </summary>
    public abstract class CockpitOutputExtension : CockpitExtension
    {
        /// <summary>
        /// Raised whenever a new value has been published.
        /// </summary>
        public event EventHandler<ValuePublishingEventArgs> NewValue;

        /// <summary>
        /// Publishes a new value for immediate visual display.
        /// </summary>
        /// <param name="value">The value to be published.</param>
        public virtual void PublishNewValue(object value)
        {
            // LastValue is set before the event, and even without subscribers, so handlers and
            // later reads see this value.
            LastValue = value;
            if (NewValue != null)
                NewValue(this, new ValuePublishingEventArgs(value));
        }

        /// <summary>
        /// Gets the last published value.
        /// </summary>
        protected object LastValue { get; private set; }
    }
}
