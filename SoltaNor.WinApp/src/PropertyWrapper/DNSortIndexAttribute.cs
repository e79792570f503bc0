/*
 * An attribute that gives a property an integer sort index, allowing one per property.
 */
using System;

namespace SoltaNor.WinApp.PropertyWrapper
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    class DNSortIndexAttribute: Attribute
    {
        public DNSortIndexAttribute(int index)
        {
            this.Index = index;
        }

        public int Index
        {
            get;
            // The index can only be set through the constructor.
            private set;
        }
    }
}
