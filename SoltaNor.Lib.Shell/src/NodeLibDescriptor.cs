using SoltaNor.Core;
using SoltaNor.Ext.Shell;

[assembly: NodeInfoResourceClass(typeof(SoltaNor.Lib.Shell.Properties.Resources))]
[assembly: NodeLibDescriptor(typeof(SoltaNor.Lib.Shell.NodeLibDescriptor), "InitializeNodeLib")]

namespace SoltaNor.Lib.Shell
{
    /// <summary>
    /// Describes the library of SoltaNor.Lib.Shell.
    /// </summary>
    public static class NodeLibDescriptor
    {
        /// <summary>
        /// Hands the creator of script nodes to the PowerShell nodes browser (PSNodeFactory).
        /// </summary>
        public static void InitializeNodeLib(NodeFactory factory)
        {
            PSNodeRegistry.Creator = NCommand.Creator;
        }
    }
}
