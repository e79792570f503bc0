using System;
using System.Collections.Generic;
using System.Linq;
using SoltaNor.Core;
using SoltaNor.Remoting;

namespace SoltaNor.Ext.Remoting.Model
{
    /// <summary>
    /// View model class that represents a SoltaNors node.
    /// </summary>
    public class NodeViewModel : ViewModelBase, IRemoteNode
    {
        /// <summary>
        /// Hold the REST URL fragment that addresses the node.
        /// </summary>
        public const string URL_NAME = "node";

        /// <summary>
        /// Set once by the constructor, and every member reads through it.
        /// </summary>
        internal INode InternalNode { get; private set; }

        /// <summary>
        /// Initializes a new instance of the NodeViewModel class.
        /// </summary>
        /// <param name="currentUser">The current user, represented as a administrative or a normal user.</param>
        /// <param name="node">The underlying node object that is to be represented.</param>
        internal NodeViewModel(ICurrentUser currentUser, INode node)
            : base(currentUser)
        {
            InternalNode = node;
        }
        /// <summary>
        /// Gets the absolute path to this model.
        /// </summary>
        /// <value>The absolute path to this model.</value>
        public override string MyPath
        {
            // The path needs the parent graph's Id, so it only makes sense for a node that already
            // belongs to a graph. Example: node 5 in graph 2 gives BasePath +
            // "runtime/0/graph/2/node/5/".
            get { return BasePath + "runtime/0/" + GraphViewModel.URL_NAME + "/" + InternalNode.Parent.Id + "/" + URL_NAME + "/" + InternalNode.Id + "/"; }
        }

        /// <summary>
        /// Gets the graph instance that owns this node.
        /// </summary>
        /// <value>The graph instance.</value>
        public IRemoteGraph Graph
        {
            // A new graph wrapper is built on every read, over the node's current parent.
            get { return new GraphViewModel(CurrentUser, this.InternalNode.Parent); }
        }

        /// <summary>
        /// Gets the node identifier as a System.Int32.
        /// </summary>
        /// <value>
        /// The node identifier as a number starting by 1.
        /// </value>
        /// <exception cref="System.InvalidOperationException">
        /// Thrown if the node is not yet part of a graph.
        /// </exception>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown if the node is already disposed.
        /// </exception>
        public int Id { get { return InternalNode.Id; } }

        /// <summary>
        /// Gets the node name as a System.String.
        /// </summary>
        /// <value>
        /// The node name as <see cref="System.String"/> whereof the
        /// name itself is an any given <see cref="System.String"/>.
        /// </value>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown if the node is already disposed.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// Thrown if the node is not yet part of a graph.
        /// </exception>
        public string Name { get { return InternalNode.Name; } }

        /// <summary>
        /// Gets the node description as a System.String.
        /// </summary>
        /// <value>
        /// The node description as a <see cref="System.String"/>.
        /// </value>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown if the node is already disposed.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// Thrown if the node is not yet part of a graph.
        /// </exception>
        public string Description { get { return InternalNode.Description; } }

        /// <summary>
        /// Returns a value indicating if the node is already disposed.
        /// </summary>
        /// <value>
        /// <c>true</c>, if the node is already disposed, otherwise <c>false</c>.
        /// </value>
        public bool IsDisposed { get { return InternalNode.IsDisposed; } }

        /// <summary>
        /// Gets the node-local commands created by the node designer which usually represent
        /// node-specific functions.
        /// </summary>
        /// <value>
        /// The node-local commands as a dictionary whereof the key represents the command name.
        /// Commonly, the value is empty, except if the node-local command is marked as <c>IsDefault</c>,
        /// the value itself than stores the reference of the default command.
        /// </value>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown if the node is already disposed.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// Thrown if the node is not yet part of a graph.
        /// </exception>
        public IDictionary<string, string> Commands { get { return InternalNode.Commands; } }

        /// <summary>
        /// Returns a value indicating if the node is already activated.
        /// </summary>
        /// <value>
        /// <c>true</c>, if the node is already activated, otherwise <c>false</c>.
        /// </value>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown if the node is already disposed.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// Thrown if the node is not yet part of a graph.
        /// </exception>
        public bool IsActive { get { return InternalNode.IsActive; } }

        /// <summary>
        /// Gets the node type caption given by the designer.
        /// </summary>
        /// <value>
        /// The node type caption.
        /// </value>
        public string TypeCaption { get { return InternalNode.TypeCaption; } }

        /// <summary>
        /// Gets the node type description given by the designer.
        /// </summary>
        /// <value>
        /// The node type description.
        /// </value>
        public string TypeDescription { get { return InternalNode.TypeDescription; } }

        /// <summary>
        /// Gets the node type group name given by the designer.
        /// </summary>
        /// <value>
        /// The node type group name.
        /// </value>
        public string TypeGroup { get { return InternalNode.TypeGroup; } }

        /// <summary>
        /// Triggers the node-local command with the given name.
        /// </summary>
        /// <param name="command">
        /// The name of the node-local command.
        /// </param>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown if the node is already disposed.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// Thrown if the given command could not be found.
        /// </exception>
        public void OnCommand(string command)
        {
            // Disposal is checked here so that the exception carries the node's address. Rejecting
            // an unknown command name is left to the node.
            if (InternalNode.IsDisposed)
                throw new ObjectDisposedException(InternalNode.GetAddress());

            InternalNode.OnCommand(command);
        }

        /// <summary>
        /// Triggers the default node-local command.
        /// </summary>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown if the node is already disposed.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// Thrown if the no default node-local command is defined.
        /// </exception>
        public void OnDefaultCommand()
        {
            // Disposal is checked before delegating. A node with no default command is left to the
            // node to reject.
            if (InternalNode.IsDisposed)
                throw new ObjectDisposedException(InternalNode.GetAddress());

            InternalNode.OnDefaultCommand();
        }

        /// <summary>
        /// Claims the node should activate if its prerequisites are fulfilled.
        /// </summary>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown if the node is already disposed.
        /// </exception>
        public void Activate()
        {
            // This only requests activation. Whether the node activates depends on its own
            // prerequisites.
            if (InternalNode.IsDisposed)
                throw new ObjectDisposedException(InternalNode.GetAddress());

            InternalNode.Activate();
        }

        /// <summary>
        /// Gets the in-ports of the node.
        /// </summary>
        /// <value>
        /// The in-ports of the node as an array of remote in-port objects.
        /// </value>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown if the node is already disposed.
        /// </exception>
        public IRemoteInPort[] InPorts
        {
            get
            {
                if (InternalNode.IsDisposed)
                    throw new ObjectDisposedException(InternalNode.GetAddress());

                // Only InPort children are picked here. Out-ports are filtered separately, so each
                // array holds a single kind of port.
                var ports = InternalNode.GetChildrenByType<InPort>();
                List<IRemoteInPort> converted = new List<IRemoteInPort>();
                foreach (var port in ports)
                    converted.Add(new InPortViewModel(CurrentUser, port));
                // The result is a fixed snapshot, and a node without in-ports yields an empty
                // array, not null.
                return converted.ToArray();
            }
        }

        /// <summary>
        /// Gets the out-ports of the node.
        /// </summary>
        /// <value>
        /// The out-ports of the node as an array of remote out-port objects.
        /// </value>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown if the node is already disposed.
        /// </exception>
        public IRemoteOutPort[] OutPorts
        {
            get
            {
                if (InternalNode.IsDisposed)
                    throw new ObjectDisposedException(InternalNode.GetAddress());

                // Only OutPort children are picked here, the counterpart of the in-port filter
                // above.
                var ports = InternalNode.GetChildrenByType<OutPort>();
                List<IRemoteOutPort> converted = new List<IRemoteOutPort>();
                foreach (var port in ports)
                    converted.Add(new OutPortViewModel(CurrentUser, port));
                // The result is a fixed snapshot, and a node without out-ports yields an empty
                // array, not null.
                return converted.ToArray();
            }
        }
    }
}
