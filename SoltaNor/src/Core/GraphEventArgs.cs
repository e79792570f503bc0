using System;

namespace SoltaNor.Core
{
	/// <summary>
	/// 	Event argument in the context of graph events.
	/// </summary>
	public class GraphEventArgs : EventArgs {
		/// <summary>
		/// Carries the runtime, the graph affected and how it was affected.
		/// </summary>
		private readonly IRuntime runtime;
		private readonly IGraph graph;
		private readonly Affection typ;

		/// <summary>
		/// 	Creates a new instance.
		/// </summary>
		public GraphEventArgs(IRuntime runtime, IGraph graph, Affection typ)
		{
			this.runtime = runtime;
			this.graph = graph;
			this.typ = typ;
		}

		/// <summary>
		/// 	Returns the runtime model.
		/// </summary>
		public IRuntime Runtime {
			get { return runtime; }
		}

		/// <summary>
		/// 	Returns the graph concerning this event.
		/// </summary>
		public IGraph Graph {
			get { return graph; }
		}

		/// <summary>
		/// 	Type of event.
		/// </summary>
		public Affection Typ {
			get { return typ; }
		}
	}
}
