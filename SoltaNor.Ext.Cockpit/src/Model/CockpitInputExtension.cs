using System;
using System.Collections.Generic;
using System.Linq;
using SoltaNor.Ext.Cockpit;
using SoltaNor.Core;
using SoltaNor.Persistence;
using System.Xml.Serialization;

namespace SoltaNor.Ext.Cockpit.Model
{
    /// <summary>
    /// A cockpit input extension publishes its value as soon as it is changed.
    /// </summary>
    public abstract class CockpitInputExtension : CockpitExtension
    {
        /// <summary>
        /// Raised as soon as the value of this input extension as publicly changed. Not intended for internal use.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Called by a subclass to indicate that the value of this input extension has been changed externally.
        /// Publishes the value if auto publishing is enabled.
        /// </summary>
        protected void OnValueChanged()
        {
            // ValueChanged fires before any publication, so listeners see the change even when
            // AutoPublish is off and nothing is sent.
            if (ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
            // With AutoPublish off, a change is only stored; PublishLastValue must be called to
            // send it.
            if (AutoPublish.Value)
                OnValuePublishing();
        }

        /// <summary>
        /// Causes a (re-)publication of the last value.
        /// </summary>
        public void PublishLastValue()
        {
            // Publishes whatever the AutoPublish setting is.
            OnValuePublishing();
        }

        /// <summary>
        /// Called to publish the last value that has been received from an external mechanism. Fires the
        /// <see cref="ValuePublishing"/> event.
        /// </summary>
        protected void OnValuePublishing()
        {
            // The value is read at the moment of publishing, so a later change does not alter an
            // event already raised.
            if (ValuePublishing != null)
                ValuePublishing(this, new ValuePublishingEventArgs(ValueAsObject));
        }

        /// <summary>
        /// Gets the current value.
        /// </summary>
        protected abstract object ValueAsObject { get; }

        /// <summary>
        /// Raised as soon as a new value should be published.
        /// </summary>
        public event EventHandler<ValuePublishingEventArgs> ValuePublishing;

        /// <summary>
        /// The auto publish property.
        /// </summary>
        private static readonly CockpitProperty<bool> autoPublishProperty = new CockpitProperty<bool>(
            "autoPublish", true, CockpitPersistence.ReadBoolean, CockpitPersistence.WriteBoolean, 1);

        /// <summary>
        /// Whether the value should be published as soon as it changes.
        /// </summary>
        public readonly CockpitPropertyInstance<bool> AutoPublish = new CockpitPropertyInstance<bool>(autoPublishProperty);

        /// <summary>
        /// Returns the properties.
        /// </summary>
        /// <returns>The properties of this extension.</returns>
        public override IEnumerable<ICockpitPropertyInstance> GetProperties()
        {
            // Base properties come first and AutoPublish last. CockpitNode subscribes and
            // unsubscribes over this same sequence, so it must yield the same instances each time.
            foreach (ICockpitPropertyInstance p in base.GetProperties())
                yield return p;
            yield return this.AutoPublish;
        }
    }

    /// <summary>
    /// Typed variant of a cockpit input extension.
    /// </summary>
    /// <typeparam name="TValue">The value type.</typeparam>
    public abstract class TypedCockpitInputExtension<TValue> : CockpitInputExtension
    {
        /// <summary>
        /// The current value.
        /// </summary>
        private TValue value;

        /// <summary>
        /// The current value as a typed value. Not intended for internal use.
        /// </summary>
        public TValue Value
        {
            get { return this.value; }
        }

        /// <summary>
        /// The current value as an object.
        /// </summary>
        protected override object ValueAsObject
        {
            get { return this.value; }
        }

        /// <summary>
        /// Updates the value and indicates that change. Not intended for internal use.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        public void UpdateValue(TValue newValue)
        {
            // The field is set before notifying, so handlers and the publication read the new
            // value.
            this.value = newValue;
            OnValueChanged();
        }
    }

    /// <summary>
    /// Boolean input cockpit extension.
    /// </summary>
    public class BooleanCockpitExtension : TypedCockpitInputExtension<bool>
    {
        public override void OnStore(IPropertyWriter pw)
        {
            base.OnStore(pw);

            // Stored under "value", the same key OnRestore reads.
            pw.WriteProperty("value", this.Value);
        }

        public override void OnRestore(IPropertyReader pr)
        {
            base.OnRestore(pr);

            if (pr.ContainsProperty("value"))
            {
                // UpdateValue publishes only when AutoPublish is on. The explicit call covers the
                // off case, so a restored value is published once either way. AutoPublish is read
                // as it stands after base.OnRestore.
                this.UpdateValue(pr.ReadPropertyAsBoolean("value", this.Value));
                if (!this.AutoPublish.Value)
                    this.OnValuePublishing();
            }
        }
    }
}
