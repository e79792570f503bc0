/*
 * Exposes an input port's name, queue settings and super-port settings as grid properties. Every
 * setter writes straight to the port. GetProperties adjusts the base descriptor list so that
 * HasQueue becomes read-only on ports that cannot have a queue.
 */
using System.Collections.Generic;

namespace SoltaNor.WinApp.PropertyWrapper
{
    using System.ComponentModel;
    using SoltaNor.Core;
    using SoltaNor.Model;
    using SoltaNor.WinApp.PropertySupport;

    class InPortWrapper : AbstractWrapper
    {
        private readonly InPort iP;

        public InPortWrapper(InPort iP)
        {
            this.iP = iP; 
        }

        [DNCategory(DNCategoryTyp.Info)]
        public string Name
        {
            get { return iP.Name; }
        }

        [DNCategory(DNCategoryTyp.Info)]
        public bool CanHaveQueue
        {
            get { return iP.CanHaveQueue; }
        }

        [DNCategory(DNCategoryTyp.Configuration)]
        [System.ComponentModel.DefaultValue(false)]
        public bool HasQueue
        {
            get { return iP.HasQueue; }
            set { iP.HasQueue = value; }
        }

        /// <summary>
        /// Maps to the port's Capacity; the grid compares it against 100 to decide whether it is
        /// the default.
        /// </summary>
        [DNCategory(DNCategoryTyp.Configuration)]
        [System.ComponentModel.DefaultValue(100)]
        public int QueueCapacity
        {
            get { return iP.Capacity; }
            set { iP.Capacity = value; }
        }

        [DNCategory(DNCategoryTyp.SuperPort)]
        [System.ComponentModel.DefaultValue(false)]
        public bool IsSuperPort
        {
            get { return iP.IsSuperPort; }
            set { iP.IsSuperPort = value; }
        }

        /// <summary>
        /// The grid name SuperId maps to the port member SuperName.
        /// </summary>
        [DNCategory(DNCategoryTyp.SuperPort)]
        [System.ComponentModel.DefaultValue("port")]
        public string SuperId
        {
            get { return iP.SuperName; }
            set { iP.SuperName = value; }
        }

        [DNCategory(DNCategoryTyp.SuperPort)]
        [System.ComponentModel.DefaultValue(0)]
        public int SuperSortIndex
        {
            get { return iP.SuperSortIndex; }
            set { iP.SuperSortIndex = value; }
        }

        [DNCategory(DNCategoryTyp.Configuration)]
        [System.ComponentModel.DefaultValue(true)]
        public bool UpdateWithNotSetAtDisconnect
        {
            get { return iP.UpdateWithNotSetAtDisconnect; }
            set { iP.UpdateWithNotSetAtDisconnect = value; }
        }

        /// <summary>
        /// Rebuilds the base collection in the same order, swapping only the HasQueue entry.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties()
        {
            PropertyDescriptorCollection col = base.GetProperties();
            List<PropertyDescriptor> list = new List<PropertyDescriptor>(); 
            foreach (PropertyDescriptor d in col)
            {
                // The match is by property name string, so renaming HasQueue would silently turn
                // off this read-only wrapping.
                if (d.Name == "HasQueue" && !iP.CanHaveQueue)
                {
                    list.Add(new ReadOnlyPropertyDescriptor(d));    
                }
                else
                {
                    list.Add(d);
                }
            }

            return new PropertyDescriptorCollection(list.ToArray());
        }
    }
}
