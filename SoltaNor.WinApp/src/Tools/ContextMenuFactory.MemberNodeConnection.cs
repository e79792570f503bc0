using System.Linq;
using SoltaNor.Core;
using SoltaNor.Model;

namespace SoltaNor.WinApp.Tools
{
    static partial class ContextMenuFactory
    {
        /// <summary>
        /// Completes a drag from an out-port's member menu: once the created member node has been
        /// added to the graph, its "instance" in-port is connected to the out-port the menu came
        /// from. Static members have no such port and stay unconnected.
        /// </summary>
        private static void Graph_NodeAdded(object sender, ChildEventArgs<IGraph, INode> e)
        {
            foreach (var kvp in creations.Where(c => c.Value.Node == e.Child).ToList())
            {
                var d = kvp.Value;
                d.Doc.Graph.ChildAdded -= Graph_NodeAdded;
                creations.Remove(kvp.Key);

                if (e.Child.ContainsChildWithName("instance"))
                {
                    var instance = e.Child["instance"] as InPort;
                    if (instance != null)
                        instance.TryConnect(d.Port);
                }
            }
        }
    }
}
