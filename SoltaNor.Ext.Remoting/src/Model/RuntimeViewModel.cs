using System;
using System.Linq;
using SoltaNor.Core;
using SoltaNor.Remoting;

namespace SoltaNor.Ext.Remoting.Model
{
    /// <summary>
    /// View model class that represents the runtime and gives access to its graphs and node libraries.
    /// </summary>
    public class RuntimeViewModel : ViewModelBase, IRemoteRuntime
    {
        /// <summary>
        /// Holds the REST URL fragment that addresses the runtime.
        /// </summary>
        public const string URL_NAME = "runtime";

        /// <summary>
        /// Set once by the constructor. Unlike the other view models, this one can be created from
        /// outside the assembly.
        /// </summary>
        internal IRuntime InternalRuntime { get; private set; }

        /// <summary>
        /// Initializes a new instance of the RuntimeViewModel class.
        /// </summary>
        /// <param name="currentUser">The current user, represented as a administrative or a normal user.</param>
        /// <param name="runtime">The view's underlying runtime object.</param>
        public RuntimeViewModel(ICurrentUser currentUser, IRuntime runtime)
            : base(currentUser)
        {
            InternalRuntime = runtime;
        }

        /// <summary>
        /// Gets the absolute path to this model.
        /// </summary>
        /// <value>The path.</value>
        public override string MyPath
        {
            // The path uses the runtime's real Id, whereas graph and node paths always use runtime
            // 0. Example: Id 1 gives BasePath + "runtime/1/".
            get { return BasePath + "runtime/" + this.Id + "/"; }
        }

        /// <summary>
        /// Gets the runtime identifier as a System.Int32.
        /// </summary>
        /// <value>
        /// The runtime identifier as a number starting by 1.
        /// </value>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown if the runtime is already disposed.
        /// </exception>
        public int Id { get { return this.InternalRuntime.Id; } }

        /// <summary>
        /// Gets the runtime name as a System.String.
        /// </summary>
        /// <value>
        /// The runtime name as <see cref="System.String"/> whereof the
        /// name itself is an any given <see cref="System.String"/>.
        /// </value>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown if the runtime is already disposed.
        /// </exception>
        public string Name { get { return this.InternalRuntime.Name; } }

        /// <summary>
        /// Gets all node libraries.
        /// </summary>
        /// <value>
        /// The node libraries as an array of remote node library objects.
        /// </value>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown if the runtime is already disposed.
        /// </exception>
        public IRemoteNodeLibrary[] NodeLibraries
        {
            get
            {
                if (this.InternalRuntime.IsDisposed)
                    throw new ObjectDisposedException(InternalRuntime.GetAddress());

                // Each library gets a new view model. Typ holds the enum member name of the
                // origin, which Enum.GetName returns as null for a value that is not a defined
                // member. The version is read from the library's assembly.
                return InternalRuntime.NodeFactory.NodeLibraries.Select(nli => 
                    new NodeLibraryViewModel(CurrentUser)
                    {
                        Name = nli.Name,
                        Version = nli.Assembly.GetName().Version,
                        Typ = Enum.GetName(typeof(NodeLibraryOrigin), nli.Origin),
                        NodeTypeCount = nli.NodeCount
                    })
                .Cast<IRemoteNodeLibrary>().ToArray();
            }
        }

        /// <summary>
        /// Gets all graphs of the runtime.
        /// </summary>
        /// <value>
        /// The graphs of the runtime as an array of remote graph objects.
        /// </value>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown if the runtime is already disposed.
        /// </exception>
        public IRemoteGraph[] Graphs
        {
            get
            {
                if (this.InternalRuntime.IsDisposed)
                    throw new ObjectDisposedException(InternalRuntime.GetAddress());
            
                // The graphs are copied once so the loop works on a fixed-length array, and a
                // runtime without graphs yields an empty array.
                IGraph[] original = InternalRuntime.ToArray();
                IRemoteGraph[] converted = new IRemoteGraph[original.Length];
                for (int i = 0; i < original.Length; i++)
                    converted[i] = new GraphViewModel(CurrentUser, original[i]);
                
                return converted;
            }
        }

        /// <summary>
        /// Returns the graph with the given identifier out of the runtime.
        /// </summary>
        /// <param name="id">The identifier of the graph.</param>
        /// <returns>
        /// If the identifier matches an existing graph in the runtime, the
        /// graph is returned, otherwise <c>null</c> is being returned.
        /// </returns>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown if the runtime is already disposed.
        /// </exception>
        public IRemoteGraph GetGraph(int id)
        {
            if (this.InternalRuntime.IsDisposed)
                throw new ObjectDisposedException(InternalRuntime.GetAddress());

            // An unknown id returns null instead of throwing. The First call below depends on this
            // check.
            if (!this.InternalRuntime.ContainsChildWithId(id))
                return null;

            // If several graphs share the id, only the earliest one is ever returned.
            return new GraphViewModel(CurrentUser, this.InternalRuntime.Children.First(g => g.Id == id));
        }

        /// <summary>
        /// Gets the number of graphs.
        /// </summary>
        /// <value>
        /// The number of graphs as a <see cref="System.Int32"/>.
        /// </value>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown if the runtime is already disposed.
        /// </exception>
        public int CountGraphs
        {
            get
            {
                if (this.InternalRuntime.IsDisposed)
                    throw new ObjectDisposedException(InternalRuntime.GetAddress());

                return this.InternalRuntime.Children.Count;
            }
        }

        /// <summary>
        /// Get a value indicating whether this instance is disposed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is disposed; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisposed { get { return InternalRuntime.IsDisposed; } }
    }
}
