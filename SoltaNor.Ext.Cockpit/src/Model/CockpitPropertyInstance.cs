using System;
using System.Collections.Generic;
using System.Linq;
using SoltaNor.Core;
using SoltaNor.Persistence;

namespace SoltaNor.Ext.Cockpit.Model
{
    /// <summary>
    /// Represents a cockpit property instance.
    /// </summary>
    /// <typeparam name="T">The type of the property.</typeparam>
    public class CockpitPropertyInstance<T> : ICockpitPropertyInstance, IStorable
    {
        private readonly CockpitProperty<T> property;
        private T value;
        private InPort iP;
        private CockpitNode node;
        private bool isInPortConnected;

        /// <summary>
        /// Raised as soon as the connection status of the <see cref="InPort"/> changed.
        /// </summary>
        public event EventHandler IsInPortConnectedChanged;

        /// <summary>
        /// Raised as soon as the value changes.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Constructs a new cockpit property instance.
        /// </summary>
        /// <param name="property">The property to be used.</param>
        public CockpitPropertyInstance(CockpitProperty<T> property)
        {
            this.property = property;
            // Starts at the default without raising ValueChanged.
            this.value = property.DefaultValue;
        }

        /// <summary>
        /// The specialized type of this property instance.
        /// </summary>
        public CockpitProperty<T> Property
        {
            get { return this.property; }
        }

        /// <summary>
        /// The property.
        /// </summary>
        public ICockpitPropertyContext PropertyContext
        {
            get { return this.property; }
        }

        /// <summary>
        /// Gets the current value as an object.
        /// </summary>
        public object ValueAsObject
        {
            get { return this.value; }
        }

        /// <summary>
        /// Gets or sets the current value.
        /// </summary>
        public T Value
        {
            get { return this.value; }
            set
            {
                // There is no equality check: every assignment raises ValueChanged, and
                // CockpitNode turns that into a port token.
                this.value = value;
                OnValueChanged();
            }
        }

        /// <summary>
        /// Called whenever the value is changed. Fires the <see cref="ValueChanged"/> event.
        /// </summary>
        protected virtual void OnValueChanged()
        {
            if (this.ValueChanged != null)
                this.ValueChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets the input port that is used to publish changes in this property instance.
        /// </summary>
        public InPort PropertyInPort
        {
            get { return this.iP; }
        }

        /// <summary>
        /// Creates the input port. Can result in an exception, if the port already exists.
        /// </summary>
        /// <param name="node">The node where the port will be created in.</param>
        public void CreateInPort(CockpitNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            // The node is recorded even when the port already exists, so DisposeInPort removes the
            // port from the latest node.
            this.node = node;
            // A second call keeps the existing port and does not subscribe twice.
            if (this.iP != null)
                return;
            this.iP = new InPort(node, this.Property.Name, typeof(T));
            // Not mandatory, so the node can work while the property port is unlinked.
            this.iP.IsMandatory = false;
            this.iP.ConnectionChange += new ConnectionChangedHandler(iP_ConnectionChange);
        }

        /// <summary>
        /// Disposes the input port.
        /// </summary>
        public void DisposeInPort()
        {
            if (this.node == null || this.iP == null)
                return;
            // The port is removed from the node and unsubscribed before disposal. Setting it to
            // null lets CreateInPort build a fresh one later.
            this.node.Children.Remove(this.iP);
            this.iP.ConnectionChange -= new ConnectionChangedHandler(iP_ConnectionChange);
            this.iP.Dispose();
            this.iP = null;
        }

        /// <summary>
        /// Gets a flag indicating whether the property port is connected.
        /// </summary>
        public bool IsInPortConnected
        {
            get { return this.isInPortConnected; }
        }

        private void iP_ConnectionChange(Port port, int count)
        {
            // Only transitions between zero and non-zero connections raise the event. Going from 1
            // to 2 links, for example, raises nothing.
            if (!isInPortConnected && count > 0)
            {
                // port has been connected
                isInPortConnected = true;
                OnIsInPortConnectedChanged();
            }
            else if (isInPortConnected && count == 0)
            {
                // port has been disconnected
                isInPortConnected = false;
                OnIsInPortConnectedChanged();
            }
        }

        /// <summary>
        /// Called whenever the <see cref="IsInPortConnected"/> property changes. Fires the
        /// <see cref="IsInPortConnectedChanged"/> event.
        /// </summary>
        protected virtual void OnIsInPortConnectedChanged()
        {
            if (this.IsInPortConnectedChanged != null)
                this.IsInPortConnectedChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Updates the value from the link of the <see cref="InPort"/>. If the port does not exist, this method has no
        /// effect.
        /// </summary>
        public void UpdateFromInPort()
        {
            if (this.iP == null)
                return;
            // Only a token that is New on the port is taken over, so Work runs caused by other
            // ports do not overwrite the value.
            if (this.iP.IsCurrentTokenNew)
            {
                Token ct = this.iP.CurrentToken;
                // The cast requires the token value to be a T.
                if (ct.State == TokenState.Valid)
                    this.Value = (T)this.iP.CurrentToken.Value;
            }
        }

        /// <summary>
        /// Stores this property instance in the given writer.
        /// </summary>
        /// <param name="pw">The writer to be used.</param>
        public void OnStore(IPropertyWriter pw)
        {
            // A property without a write method is simply not stored.
            if (this.Property.WriteMethod != null)
                this.Property.WriteMethod(this, pw);
        }

        /// <summary>
        /// Restores this property instance from the given reader.
        /// </summary>
        /// <param name="pr">The reader to be used.</param>
        public void OnRestore(IPropertyReader pr)
        {
            // A property without a read method keeps its current value on restore.
            if (this.Property.ReadMethod != null)
                this.Property.ReadMethod(this, pr);
        }
    }
}
