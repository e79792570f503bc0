/*
 * Holds the shared creator that PSNodeFactory calls to turn descriptors into nodes.
 */
using System.Management.Automation;
using SoltaNor.Core;

namespace SoltaNor.Ext.Shell
{
    public static class PSNodeRegistry
    {
        public static PSNodeCreator Creator { get; set; }
    }
}
