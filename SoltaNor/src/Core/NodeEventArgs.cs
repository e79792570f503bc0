using System;

namespace SoltaNor.Core
{
	/// <summary>
	/// 	Provide node informations in the context of node events.
	/// </summary>
	public class NodeEventArgs : EventArgs {
		/// <summary>
		/// Carries the node affected, the graph it belongs to and how it was affected.
		/// </summary>
		private readonly IGraph graph;
		private readonly INode node;
		private readonly Affection typ;

		/// <summary>
		/// 	Create new instance.
		/// </summary>
		public NodeEventArgs(IGraph graph, INode node, Affection typ)
		{
			this.graph = graph;
			this.node = node;
			this.typ = typ;
		}

		/// <summary>
		/// 	Returns the graph of the node that caused the event.
		/// </summary>
		public IGraph Graph {
			get { return graph; }
		}

		/// <summary>
		/// 	Returns the node that caused the event.
		/// </summary>
		public INode Node {
			get { return node; }
		}

		/// <summary>
		/// 	Returns the type of the event.
		/// </summary>
		public Affection Typ {
			get { return typ; }
		}
	}
}
