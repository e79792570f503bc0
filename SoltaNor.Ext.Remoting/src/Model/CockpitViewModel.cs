/*
 * View model for one graph's cockpit that builds its URL path from the graph ID and exposes the
 * graph as a remote view model.
 */
namespace SoltaNor.Ext.Remoting.Model
{
	using SoltaNor.Core;
	using SoltaNor.Remoting;

	public class CockpitViewModel : ViewModelBase, IRemoteCockpit
	{
		public const string URL_NAME = "cockpit";

		internal IGraph InternalGraph { get; private set; }

		public CockpitViewModel(ICurrentUser currentUser, IGraph graph) : base(currentUser)
		{
			this.InternalGraph = graph;
		}

		public override string MyPath
		{
			get { return this.BasePath + "runtime/0/graph/" + this.InternalGraph.Id + "/cockpit/"; }
		}

		public IRemoteGraph Graph
		{
			// Builds a new GraphViewModel on each read.
			get { return new GraphViewModel(this.CurrentUser, this.InternalGraph); }
		}
	}
}
