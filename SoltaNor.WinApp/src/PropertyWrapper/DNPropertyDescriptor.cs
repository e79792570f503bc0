/*
 * Describes one reflected .NET property for a property grid. Values are read and written by
 * reflection. The property counts as read-only when it has no public setter or when it carries a
 * ReadOnly(true) attribute. Its label and description are looked up in the resources by declaring
 * type and property name, falling back to the bare property name and a generic no-description
 * text. Reset and serialization are both switched off.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Reflection;

using SoltaNor.WinApp;
using SoltaNor.Core;
using SoltaNor.Model;

namespace SoltaNor.WinApp.PropertyWrapper
{
    class DNPropertyDescriptor : PropertyDescriptor
    {
        private readonly PropertyInfo pi;

        public DNPropertyDescriptor(PropertyInfo pi)
            : base(pi.Name, Attribute.GetCustomAttributes(pi)) 
        {
            this.pi = pi;            
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override Type ComponentType
        {
            get { return pi.DeclaringType; }
        }

        public override object GetValue(object component)
        {
            return pi.GetValue(component, null); 
        }

        public override bool IsReadOnly
        {
            get
            {
                // GetSetMethod finds only a public setter, so a property whose setter is
                // non-public is treated as read-only.
                if (pi.GetSetMethod() == null)
                {
                    return true; 
                }
                object[] attrs = pi.GetCustomAttributes(typeof(ReadOnlyAttribute), true);
                // With a setter present, the property is read-only only when exactly one
                // ReadOnlyAttribute is found and it says true.
                return attrs.Length == 1 && ((ReadOnlyAttribute)attrs[0]).IsReadOnly; 
            }
        }

        public override Type PropertyType
        {
            get { return pi.PropertyType; }
        }

        public override void ResetValue(object component)
        {
            return; 
        }

        public override void SetValue(object component, object value)
        {
            pi.SetValue(component, value, null); 
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false; 
        }

        public override string DisplayName
        {
            get
            {
                // Example: the GraphName property of DocumentWrapper looks up
                // "DNLabel_DocumentWrapper_GraphName".
                string res = Properties.Resources.ResourceManager.GetString(
                    "DNLabel_" + pi.DeclaringType.Name + "_" + pi.Name);
                return (res != null) ? res : pi.Name; 
            }
        }

        public override string Description
        {
            get
            {
                // Uses the same key scheme as DisplayName, but with the prefix "DNDescr_".
                string res = Properties.Resources.ResourceManager.GetString(
                    "DNDescr_" + pi.DeclaringType.Name + "_" + pi.Name);
                return (res != null) ? res : Properties.Resources.NoDescription; 
            }
        }
    }
}
