using System;
using SoltaNor.Core;
using SoltaNor.Ext.Cockpit.Model;
using SoltaNor.Ext.Visual;

namespace SoltaNor.Ext.Cockpit
{
    /// <summary>
    /// Represents a base functionality to provide output features, e.g. like lamps.
    /// </summary>
    /// <typeparam name="T">The supported data type of this node.</typeparam>
    public abstract class CockpitOutputNode<T> : CockpitNode
    {
        private readonly CockpitOutputExtension cockpitExtension;
        private readonly InPort ipValue;

        /// <summary>
        /// Gets the value input port.
        /// </summary>
        protected InPort ValueInPort
        {
            get { return this.ipValue; }
        }

        protected CockpitOutputNode(CockpitOutputExtension cockpitExtension)
        {
            // Values arrive on the port "value", which is typed with T.
            this.ipValue = new InPort(this, "value", typeof(T));
            this.cockpitExtension = cockpitExtension;
            this.AttachExtension(cockpitExtension);
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            base.InitVisualization(nVis);

            // Order 0 places the value port before the property ports, which start at 10.
            ipValue.AttachExtension(new PortVisualization(PortOrientation.TOP, 0));
        }

        protected override CockpitExtension CockpitExtension
        {
            get { return this.cockpitExtension; }
        }

        public override void Work(TokenSet ts)
        {
            base.Work(ts);

            Token t = ts[ipValue];
            // Any state above NotSet counts as a value to show. This relies on NotSet being the
            // lowest state.
            if (t.State > TokenState.NotSet)
                cockpitExtension.PublishNewValue(ProcessValue(ts[ipValue].Value, this.ipValue.SupportedDataType));
        }

        /// <summary>
        /// Values that are not of the port type become null instead of failing. For example, a
        /// string arriving on an int node publishes null.
        /// </summary>
        protected virtual object ProcessValue(object value, Type selectedType)
        {
            if (value == null)
                return null;
            else if (selectedType.IsInstanceOfType(value))
                return value;
            else
                return null;
        }
    }
}
