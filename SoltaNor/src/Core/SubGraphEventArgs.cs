using SoltaNor.Core.Nodes;

namespace SoltaNor.Core
{
	/// <summary>
	/// 	Automatically created if a node derived from NSubGraph is involved in events,
	/// 	providing additional information about this Node.
	/// </summary>
	public class SubGraphEventArgs : ModuleEventArgs {
		/// <summary>
		/// 	Creates a new instances of this event args class.
		/// </summary>
		public SubGraphEventArgs(NSubGraph subGraphNode) : base(subGraphNode.ModuleFile)
		{
		    // The module file and sub graph are taken from the node itself.
		    Node = subGraphNode;
            SubGraph = Node.SubGraph;
		}

		/// <summary>
		/// 	Creates a new instances of this event args class.
		/// </summary>
		public SubGraphEventArgs(NSubGraph subGraphNode, string moduleFile, IGraph subGraph) : base(moduleFile)
		{
			Node = subGraphNode;
			SubGraph = subGraph;
		}

		/// <summary>
		/// 	Returns the graph node that caused this event.
		/// </summary>
		public NSubGraph Node { get; private set;}

		/// <summary>
		/// 	Returns the sub graph of this event.
		/// </summary>
		public IGraph SubGraph { get; private set; }
	}
}
