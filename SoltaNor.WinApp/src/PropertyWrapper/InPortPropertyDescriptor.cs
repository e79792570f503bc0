/*
 * Shows the current value of one input port as a grid row in the InPort category. The value is
 * taken from a copy of the port's token and mapped by token state. The row is editable only while
 * the port is unconnected. Its type is the port's first supported type, or its data type once the
 * port is connected. Setting a value stores a new token, activates the owning node, and marks the
 * graph dirty if the node supports port persistence.
 */
using System;
using System.ComponentModel;

using SoltaNor.WinApp;
using SoltaNor.Core;
using SoltaNor.Model;

namespace SoltaNor.WinApp.PropertyWrapper
{
    class InPortPropertyDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// One attribute array is shared by every instance, so all input ports fall into the same
        /// category.
        /// </summary>
        private static readonly Attribute[] attr = { new DNCategoryAttribute(DNCategoryTyp.InPort) }; 
        private readonly InPort iP;

        public InPortPropertyDescriptor(InPort iP)
            : base(iP.Name, attr)
        {
            this.iP = iP; 
        }

        public InPort InPort
        {
            get { return iP; }
        }

        public override bool CanResetValue(object component)
        {
            return true; 
        }

        public override Type ComponentType
        {
            get { return iP.Parent.GetType(); }
        }

        public override object GetValue(object component)
        {
            // Invalid and NotSet tokens are shown as resource texts rather than values; a state
            // outside these three gives null.
            Token token = iP.ReadCopy;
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
            get { return iP.IsConnected; }
        }

        public override Type PropertyType
        {
            get
            {
                if (!iP.IsConnected)
                {
                    // With no supported types, the property type is null.
                    return (iP.SupportedTypes.Length > 0) ? iP.SupportedTypes[0] : null;  
                }
                else
                {
                    return iP.SupportedDataType; 
                }
            }
        }

        public override void ResetValue(object component)
        {
            // Reset writes a NotSet token instead of removing the value, so GetValue then shows
            // the NotSet text.
            iP.UpdateToken(new Token(TokenState.NotSet)); 
        }

        public override void SetValue(object component, object value)
        {
            // The token is stored before Activate is called on the parent, so that call already
            // sees the new value.
            iP.UpdateToken(new Token(value));
            iP.Parent.Activate(); 
            // Only nodes that support the "DNCore:InPortPersistence" extension mark their graph
            // dirty; edits on other nodes leave the dirty flag untouched.
            if (iP.Parent.IsExtensionSupported("DNCore:InPortPersistence"))
            {
                iP.Parent.Graph.Dirty = true; 
            }
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false; 
        }

        public override string DisplayName
        {
            get { return iP.Name; }
        }
    }
}
