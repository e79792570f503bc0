using SoltaNor.Core;

namespace SoltaNor.Ext.Shell
{
    /// <summary>
    /// A callback function to create a DN node for the given DN node descriptor.
    /// </summary>
    /// <param name="descriptor">The DN node descriptor.</param>
    /// <returns>An initialised DN node.</returns>
    public delegate INode PSNodeCreator(PSNodeDescriptor descriptor);
}
