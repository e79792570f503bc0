using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Remoting;

namespace SoltaNor.Ext.Remoting.Model
{
    /// <summary>
    /// View model class that represents a SoltaNor graph.
    /// </summary>
    public class GraphViewModel : ViewModelBase, IRemoteGraph
    {
        /// <summary>
        /// Hold the REST URL fragment that addresses the graph.
        /// </summary>
        public const string URL_NAME = "graph";

        internal IGraph InternalGraph { get; private set; }

        /// <summary>
        /// Initializes a new instance of the GraphViewModel class.
        /// </summary>
        /// <param name="currentUser">The current user, represented as a administrative or a normal user.</param>
        /// <param name="graph">The underlying graph object that is to be represented.</param>
        internal GraphViewModel(ICurrentUser currentUser, IGraph graph)
            : base(currentUser)
        {
            InternalGraph = graph;
        }

        /// <summary>
        /// Gets the absolute path to THIS model.
        /// </summary>
        /// <value>The path.</value>
        public override string MyPath
        {
            get { return BasePath + "runtime/0/" + URL_NAME + "/" + InternalGraph.Id + "/"; }
        }

        /// <summary>
        /// Gets the runtime that owns this graph.
        /// </summary>
        /// <value>The runtime.</value>
        public IRemoteRuntime Runtime
        {
            get { return new RuntimeViewModel(CurrentUser, InternalGraph.Runtime); }
        }

        /// <summary>
        /// Gets the graph identifier as a System.Int32.
        /// </summary>
        /// <value>
        /// The graph identifier as a number starting by 1.
        /// </value>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown if the graph is already disposed.
        /// </exception>
        public int Id { get { return InternalGraph.Id; } }

        /// <summary>
        /// Gets the graph name as a System.String.
        /// </summary>
        /// <value>
        /// The graph name as <see cref="System.String"/> whereof the
        /// name itself is an any given <see cref="System.String"/>.
        /// </value>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown if the graph is already disposed.
        /// </exception>
        public string Name { get { return InternalGraph.Name; } }

        /// <summary>
        /// Gets the graph description as a System.String.
        /// </summary>
        /// <value>
        /// The description as a <see cref="System.String"/>.
        /// </value>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown if the graph is already disposed.
        /// </exception>
        public string Description { get { return InternalGraph.Description; } }

        /// <summary>
        /// Gets all nodes of the graph.
        /// </summary>
        /// <value>
        /// The nodes of the graph as an array of remote node objects.
        /// </value>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown if the graph is already disposed.
        /// </exception>
        public IRemoteNode[] Nodes
        {
            get
            {
                if (this.InternalGraph.IsDisposed)
                    throw new ObjectDisposedException(InternalGraph.GetAddress());

                INode[] original = InternalGraph.ToArray();
                IRemoteNode[] converted = new IRemoteNode[original.Length];
                for (int i = 0; i < original.Length; i++)
                    converted[i] = new NodeViewModel(CurrentUser, original[i]);

                return converted;
            }
        }

        /// <summary>
        /// Returns the node with the given identifier out of the graph.
        /// </summary>
        /// <param name="id">The identifier of the node.</param>
        /// <returns>
        /// If the identifier matches an existing node in the graph, the
        /// node is returned, otherwise <c>null</c> is being returned.
        /// </returns>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown if the graph is already disposed.
        /// </exception>
        public IRemoteNode GetNode(int id)
        {
            if (this.InternalGraph.IsDisposed)
                throw new ObjectDisposedException(InternalGraph.GetAddress());

            if (!this.InternalGraph.ContainsChildWithId(id))
                return null;

            return new NodeViewModel(CurrentUser, this.InternalGraph.Children.First(n => n.Id == id));
        }

        /// <summary>
        /// Claims all nodes to activate that do not have or require a in-port
        /// with tokens. An activation may claim free tokens at the out-ports.
        /// </summary>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown if the graph is already disposed.
        /// </exception>
        public void ActivateNodes()
        {
            if (this.InternalGraph.IsDisposed)
                throw new ObjectDisposedException(InternalGraph.GetAddress());

            InternalGraph.ActivateNodes();
        }

        /// <summary>
        /// Gets the cockpit of the graph.
        /// </summary>
        /// <value>
        /// The cockpit as a remote cockpit object.
        /// </value>
        public IRemoteCockpit Cockpit { get { return new CockpitViewModel(CurrentUser, InternalGraph); } }

        /// <summary>
        /// Gets the graph state flags dictionary containing all the custom states of the graph.
        /// </summary>
        /// <value>
        /// The dictionary with all custom graph states, whereof the key represents the custom state name
        /// as <see cref="System.String"/> and the value represents its token state.
        /// </value>
        public IDictionary<string, RemoteTokenState> GraphStateFlags
        {
            get
            {
                if (this.InternalGraph.IsDisposed)
                    throw new ObjectDisposedException(InternalGraph.GetAddress());

                return this.InternalGraph.GraphStateFlags
                                         .ToDictionary(flag => flag.Key, flag => Translations.TranslateTokenState(flag.Value));
            }
        }

        /// <summary>
        /// Create a screen shot of the graph.
        /// </summary>
        /// <param name="parameter">Describes the image generation.</param>
        /// <returns>The rendered graph, or <c>null</c> if no visualization is available.</returns>
        public Bitmap GetImage(ImageParameter parameter = null)
        {
            parameter = parameter ?? new ImageParameter();
            parameter.ApplyDefaults();
            if (this.InternalGraph.IsExtensionLoaded("DNVisual:VisualGraph"))
            {
                GraphVisualization vis = this.InternalGraph.GetLoadedExtension("DNVisual:VisualGraph") as GraphVisualization;
                if (vis != null && vis.GraphDocument != null && vis.GraphDocument.Editor != null && vis.GraphDocument.Editor.Painter != null)
                {
                    return vis.GraphDocument.Editor.Painter.CreateBitmap(parameter.GetScale(), parameter.GetMargin(), parameter.GetWithBackground());
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the graph from the runtime.
        /// </summary>
        public void Remove()
        {
            NancyServerContext.Instance.AppContext.RemoveGraph(InternalGraph);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is disposed; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisposed { get { return InternalGraph.IsDisposed; } }
    }
}
