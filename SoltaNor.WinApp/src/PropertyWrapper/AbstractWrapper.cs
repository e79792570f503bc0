/*
 * Presents a wrapper object's public readable properties to TypeDescriptor consumers, such as a
 * property grid, as DNPropertyDescriptor entries ordered by DNSortIndexAttribute. All other
 * ICustomTypeDescriptor members defer to TypeDescriptor's default reflection view of the instance.
 * GetPropertyOwner returns the instance itself, so a subclass only needs to declare properties to
 * have them listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Reflection;

namespace SoltaNor.WinApp.PropertyWrapper
{
    class AbstractWrapper : ICustomTypeDescriptor
    {
        #region ICustomTypeDescriptor Members

        public virtual AttributeCollection GetAttributes()
        {
            // Passing true for noCustomTypeDesc makes TypeDescriptor use plain reflection instead
            // of calling back into this ICustomTypeDescriptor, which would recurse; every
            // delegating member below relies on the same flag.
            return TypeDescriptor.GetAttributes(this, true);
        }

        public virtual string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public virtual string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public virtual TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public virtual EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public virtual PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public virtual object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public virtual EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        public virtual EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public virtual PropertyDescriptorCollection GetProperties()
        {
            // GetType() returns the concrete subclass, so properties declared there are included,
            // not only those on this class.
            PropertyInfo[] propertyArray = GetType().GetProperties();
            Array.Sort(propertyArray, delegate(PropertyInfo pi1, PropertyInfo pi2)
            {
                // Ties, including all properties without the attribute (index 0), keep no
                // guaranteed relative order because Array.Sort is not stable.
                return GetPropertySortIndex(pi1).CompareTo(GetPropertySortIndex(pi2));
            });
            List<DNPropertyDescriptor> pdList = new List<DNPropertyDescriptor>();
            for (int i = 0; i < propertyArray.Length; i++)
            {
                PropertyInfo pi = propertyArray[i];
                // Write-only properties are skipped.
                if (pi.CanRead)
                    pdList.Add(new DNPropertyDescriptor(pi));
            }
            return new PropertyDescriptorCollection(pdList.ToArray());
        }

        private static int GetPropertySortIndex(PropertyInfo pi)
        {
            object[] custom = pi.GetCustomAttributes(typeof(DNSortIndexAttribute), true);
            if (custom.Length > 0)
                return (custom[0] as DNSortIndexAttribute).Index;
            // Properties without DNSortIndexAttribute sort as index 0, so an index of -1 places a
            // property ahead of them and 1 after them.
            return 0;
        }

        public virtual PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // Builds a fresh collection holding the same descriptors as the parameterless
            // overload.
            PropertyDescriptorCollection plist = GetProperties();
            List<PropertyDescriptor> list = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor pd in plist)
                list.Add(pd);

            return new PropertyDescriptorCollection(list.ToArray());
        }

        public virtual object GetPropertyOwner(PropertyDescriptor pd)
        {
            // Descriptors get and set values on the wrapper instance itself.
            return this;
        }

        #endregion
    }
}
