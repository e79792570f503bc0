using System;
using System.Reflection;
using SoltaNor.Properties;

namespace SoltaNor.Core
{
    /// <summary>
    /// Caption, group (a path separated by '/') and description of a node type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NodeInfoAttribute : Attribute, IComparable<NodeInfoAttribute>
    {
        public NodeInfoAttribute(string caption, string group, string description)
        {
            Caption = caption;
            Group = group;
            Description = description;
        }

        public NodeInfoAttribute(string caption) : this(caption, null, null) { }

        public string Caption { get; }

        public string Group { get; }

        public string Description { get; }

        /// <summary>
        /// Orders by caption.
        /// </summary>
        public int CompareTo(NodeInfoAttribute other)
        {
            return other == null ? 1 : string.Compare(Caption, other.Caption, StringComparison.CurrentCulture);
        }

        /// <summary>
        /// The node info of a node type: a direct <see cref="NodeInfoAttribute"/>, else the result
        /// of the <see cref="StaticNodeInfoAttribute"/>'s method, else that of the
        /// <see cref="ResourceNodeInfoAttribute"/>; null when the type has none of them.
        /// </summary>
        public static NodeInfoAttribute FromNode(Type nodeType)
        {
            var direct = (NodeInfoAttribute)GetCustomAttribute(nodeType, typeof(NodeInfoAttribute), false);
            if (direct != null)
                return direct;
            var stat = (StaticNodeInfoAttribute)GetCustomAttribute(nodeType, typeof(StaticNodeInfoAttribute), false);
            if (stat != null)
                return stat.GetNodeInfo();
            var res = (ResourceNodeInfoAttribute)GetCustomAttribute(nodeType, typeof(ResourceNodeInfoAttribute), false);
            if (res != null)
                return res.GetNodeInfo(nodeType);
            return null;
        }
    }

    /// <summary>
    /// Names a public static method without parameters that returns the
    /// <see cref="NodeInfoAttribute"/> of the node type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticNodeInfoAttribute : Attribute
    {
        private readonly MethodInfo method;

        public StaticNodeInfoAttribute(Type type, string method)
        {
            this.method = type.GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, Type.EmptyTypes, null);
            if (this.method == null || !typeof(NodeInfoAttribute).IsAssignableFrom(this.method.ReturnType))
                throw new ArgumentException(Resources.StaticNodeInfoReferenceAttribute_ArgumentExecption, "method");
        }

        public NodeInfoAttribute GetNodeInfo()
        {
            return (NodeInfoAttribute)method.Invoke(null, null);
        }
    }
}
