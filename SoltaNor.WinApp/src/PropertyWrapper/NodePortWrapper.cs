/*
 * Exposes a node's ports to the component-model type system, such as a PropertyGrid, with each
 * qualifying input and output port shown as one property. The constructor picks the ports and
 * subscribes to their TokenUpdate events, and each update raises PropertyChanged with the port's
 * name. Class attributes and names come from the node, while the converter, editor, events and
 * default property come from the wrapper's own type. Until Dispose runs, the ports hold references
 * to the wrapper through those event subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SoltaNor.Core;
using SoltaNor.Model;

namespace SoltaNor.WinApp.PropertyWrapper
{
    class NodePortWrapper : ICustomTypeDescriptor, INotifyPropertyChanged, IDisposable
    {
        public NodePortWrapper(INode node)
        {
            this.node = node;

            // Add InPorts as properties.
            foreach (InPort inPort in node.GetChildrenByType<InPort>())
            {
                // A connected input is listed only if it has a SupportedDataType, and an
                // unconnected one only if it lists at least one supported type; for example, an
                // unconnected port with an empty SupportedTypes array is skipped.
                if ((inPort.IsConnected && inPort.SupportedDataType != null) ||
                    (!inPort.IsConnected && inPort.SupportedTypes.Length > 0))
                {
                    registeredInPorts.Add(new InPortPropertyDescriptor(inPort));
                    // Only listed ports are subscribed, so Dispose can find every subscription
                    // again through the descriptor lists.
                    inPort.TokenUpdate += NotifyTokenUpdate;
                }
            }

            // Add OutPorts as properties.
            foreach (OutPort outPort in node.GetChildrenByType<OutPort>())
            {
                // Outputs with no SupportedType are neither listed nor subscribed.
                if (outPort.SupportedType != null)
                {
                    registeredOutPorts.Add(new OutPortPropertyDescriptor(outPort));
                    outPort.TokenUpdate += NotifyTokenUpdate;
                }
            }
        }

        // Triggers the PropertyChanged event. A port is given as argument
        // to indentify which property was changed.
        private void NotifyTokenUpdate(Port p, Token t)
        {
            // With no subscribers the event field is null, and the update is ignored.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(p.Name));
        }

        public AttributeCollection GetAttributes()
        {
            // Taking attributes and names from the node makes views describe the node rather than
            // the wrapper.
            return TypeDescriptor.GetAttributes(node);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(node);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(node);
        }

        public TypeConverter GetConverter()
        {
            // Passing true skips the custom type descriptor, so these lookups use reflection on
            // the wrapper's type and do not call back into this class endlessly.
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public PropertyDescriptorCollection GetProperties()
        {
            // Inputs come first and then outputs, each in the order they were registered in the
            // constructor.
            List<PropertyDescriptor> inputs = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor pd in registeredInPorts)
                inputs.Add(pd);
            foreach (PropertyDescriptor pd in registeredOutPorts)
                inputs.Add(pd);

            return new PropertyDescriptorCollection(inputs.ToArray());
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            List<PropertyDescriptor> pdc = new List<PropertyDescriptor>();

            foreach (PropertyDescriptor pd in GetProperties())
            {
                foreach (Attribute attr in pd.Attributes)
                {
                    foreach (Attribute attr2 in attributes)
                    {
                        if (attr.GetType() == attr2.GetType())
                        {
                        }
                    }
                }
                pdc.Add(pd);
            }

            return new PropertyDescriptorCollection(pdc.ToArray());
        }

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            // The wrapper owns the port values; the port descriptors ignore the component. Mono's
            // PropertyGrid shows the owner when it refreshes, so the node would replace the ports.
            return this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Dispose this object and remove event-handler
        /// </summary>
        public void Dispose()
        {
            // Repeat calls do nothing.
            if (disposed)
                return;
            // The flag is set before any handlers are removed, so a second call returns at once.
            disposed = true;
            foreach (InPortPropertyDescriptor inPortDescr in registeredInPorts)
            {
                // This removes the same handler the constructor added to this port.
                inPortDescr.InPort.TokenUpdate -= NotifyTokenUpdate;
            }

            foreach (OutPortPropertyDescriptor outPortDescr in registeredOutPorts)
            {
                outPortDescr.OutPort.TokenUpdate -= NotifyTokenUpdate;
            }
        }

        private readonly INode node;
        /// <summary>
        /// Descriptors for the inputs that passed the constructor's check; Dispose also uses them
        /// to find the ports to unsubscribe.
        /// </summary>
        private readonly List<InPortPropertyDescriptor> registeredInPorts
            = new List<InPortPropertyDescriptor>();
        private readonly List<OutPortPropertyDescriptor> registeredOutPorts
            = new List<OutPortPropertyDescriptor>();
        /// <summary>
        /// Set by the first Dispose call and never cleared.
        /// </summary>
        private bool disposed = false;
    }
}
