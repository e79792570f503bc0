using System;

namespace SoltaNor.Core
{
    /// <summary>
    /// Declares a public property or field of a node as an in port of the given name; the port's
    /// valid values are written into it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class InPortAttribute : Attribute
    {
        public InPortAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// Declares a public <see cref="OutPortHandler{T}"/> field of a node as an out port of the
    /// given name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class OutPortAttribute : Attribute
    {
        public OutPortAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
