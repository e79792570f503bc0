using System;
using System.Reflection;
using System.Resources;
namespace SoltaNor.Core
{
    /// <summary>
    /// This attribute generates the <see cref="NodeInfoAttribute"/> by mapping it to a resource file.
    /// There must be a <see cref="NodeInfoResourceClassAttribute"/> in the assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ResourceNodeInfoAttribute : Attribute
    {
        readonly string groupName;

        public ResourceNodeInfoAttribute(string groupName)
        {
            this.groupName = groupName;
        }

        public NodeInfoAttribute GetNodeInfo(Type nodeType)
        {
            Assembly a = nodeType.Assembly;
            object[] attr = a.GetCustomAttributes(typeof(NodeInfoResourceClassAttribute), false);
            // Without a NodeInfoResourceClass attribute on the assembly, the caption is "#"
            // followed by the type name. That is one hash less than a missing resource key gives.
            if (attr.Length == 0)
            {
                return new NodeInfoAttribute("#" + nodeType.Name);
            }
            // AllowMultiple = false on that attribute means there is at most one entry.
            NodeInfoResourceClassAttribute nirc = (NodeInfoResourceClassAttribute) attr[0];
            return nirc.GetNodeInfo(nodeType, groupName);
        }
    }
}
