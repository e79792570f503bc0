using System.Collections.Generic;
using System.ComponentModel;
using SoltaNor.Core;

namespace SoltaNor.WinApp.PropertyWrapper
{
    /// <summary>
    /// A NodeWrapper that also shows how a stream node synchronizes its stream in-ports.
    /// </summary>
    class StreamNodeWrapper : NodeWrapper
    {
        private readonly StreamNode streamNode;

        /// <summary>
        /// The base class stores the node as INode, so this field keeps the typed reference for the
        /// stream-only members.
        /// </summary>
        public StreamNodeWrapper(StreamNode node) : base(node)
        {
            streamNode = node;
        }

        [DNCategory(DNCategoryTyp.Info)]
        [DNSortIndex(11)]
        public bool IsSyncModeChangeable
        {
            get { return streamNode.IsSynchronizationModeChangeable; }
        }

        [DNCategory(DNCategoryTyp.Configuration)]
        [DNSortIndex(12)]
        public SynchronizationMode SynchronizationMode
        {
            get { return streamNode.SynchronizationMode; }
            set { streamNode.SynchronizationMode = value; }
        }

        /// <summary>
        /// Locks SynchronizationMode for nodes whose mode cannot be changed.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties()
        {
            var list = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor d in base.GetProperties())
            {
                // The property is matched by its name as a string, so renaming SynchronizationMode
                // needs this string changed too. Changeability is checked on every call, so the
                // next property read reflects it.
                if (d.Name == "SynchronizationMode" && !streamNode.IsSynchronizationModeChangeable)
                    list.Add(new ReadOnlyPropertyDescriptor(d));
                else
                    list.Add(d);
            }
            return new PropertyDescriptorCollection(list.ToArray());
        }
    }
}
