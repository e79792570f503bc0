/*
 * Shows the current value of one output port as a grid row in the OutPort category. The value
 * comes from a copy of the port's token, mapped by token state in the same way as for input ports.
 * The row is always read-only: SetValue and ResetValue do nothing, and reset is never offered. The
 * type is the port's SupportedType, and the description is empty.
 */
using System;
using System.ComponentModel;

using SoltaNor.WinApp;
using SoltaNor.Core;
using SoltaNor.Model;

namespace SoltaNor.WinApp.PropertyWrapper
{
    class OutPortPropertyDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// Shared by every instance, so all output ports are grouped under the OutPort category.
        /// </summary>
        private static readonly Attribute[] attr = { new DNCategoryAttribute(DNCategoryTyp.OutPort) }; 
        private readonly OutPort oP; 

        public OutPortPropertyDescriptor(OutPort oP)
            : base(oP.Name, attr) 
        {
            this.oP = oP;
        }

        public OutPort OutPort
        {
            get { return oP; }
        }

        public override bool CanResetValue(object component)
        {
            return false; 
        }

        public override Type ComponentType
        {
            get { return oP.Parent.GetType(); }
        }

        public override object GetValue(object component)
        {
            // Invalid and NotSet tokens appear as resource texts; any other state besides Valid
            // yields null.
            Token token = oP.ReadCopy;
            switch (token.State)
            {
                case TokenState.Invalid:
                    return Properties.Resources.Invalid;
                case TokenState.NotSet:
                    return Properties.Resources.NotSet;
                case TokenState.Valid:
                    return token.Value;
            }
            return null;
        }

        public override bool IsReadOnly
        {
            // Output values come from the node, so the grid never allows them to be edited.
            get { return true; }
        }

        public override Type PropertyType
        {
            get { return oP.SupportedType; }
        }

        public override void ResetValue(object component)
        {
            return; 
        }

        /// <summary>
        /// Writes are ignored, because IsReadOnly already blocks them in the grid.
        /// </summary>
        public override void SetValue(object component, object value)
        {
            return; 
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false; 
        }

        public override string DisplayName
        {
            get { return oP.Name; }
        }

        public override string Description
        {
            // An empty description leaves the grid's help area blank for output ports.
            get { return ""; }
        }
    }
}
