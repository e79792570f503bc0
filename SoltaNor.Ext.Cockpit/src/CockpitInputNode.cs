using System;
using System.Linq;
using SoltaNor.Ext.Cockpit.Model;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;

namespace SoltaNor.Ext.Cockpit
{
    /// <summary>
    /// Represents a base functionality for all cockpit nodes that provide input from the cockpit to the SoltaNor
    /// workspace ecosystem.
    /// </summary>
    /// <typeparam name="T">The type of the input data.</typeparam>
    public abstract class CockpitInputNode<T> : CockpitNode
    {
        private readonly CockpitInputExtension cockpitExtension;
        private readonly OutPort opValue;
        private Object newValue;
        /// <summary>
        /// When true, Work sends even when no value is pending, which sends null.
        /// </summary>
        protected bool AllowNullTransfer;

        protected CockpitInputNode(CockpitInputExtension cockpitExtension, Boolean allowNullTransfer)
        {
            this.opValue = new OutPort(this, "value", typeof(T));
            this.cockpitExtension = cockpitExtension;
            // The node subscribes before attaching, so a publication raised during attach already
            // reaches Work.
            this.cockpitExtension.ValuePublishing += new EventHandler<ValuePublishingEventArgs>(CockpitExtensionValuePublishing);
            this.AttachExtension(this.cockpitExtension);
            AllowNullTransfer = allowNullTransfer;
        }

        private void CockpitExtensionValuePublishing(object sender, ValuePublishingEventArgs e)
        {
            // Only the latest value is kept. Several publications before one Work run send just
            // the last one.
            this.newValue = e.NewValue;
            this.Activate();
        }

        /// <summary>
        /// Force the publication of a new value. Not for internal use only. 
        /// </summary>
        /// <param name="newValue">The value to be published.</param>
        public void SendNewCockpitValue(T newValue)
        {
            this.newValue = newValue;
            this.Activate();
        }

        protected override CockpitExtension CockpitExtension
        {
            get { return this.cockpitExtension; }
        }

        public override void Work(TokenSet ts)
        {
            // Properties are updated from their ports first, so AutoPublish and the name are
            // current before the value goes out.
            base.Work(ts);

            // With AllowNullTransfer off, a run without a pending value sends nothing. A run
            // caused only by a property change falls into that case.
            if (AllowNullTransfer || newValue != null)
            {
                opValue.UpdateToken(newValue, TokenState.Valid);
                // Cleared after sending, so the same value is not sent again on the next run.
                newValue = null;
            }
        }
    }
}
