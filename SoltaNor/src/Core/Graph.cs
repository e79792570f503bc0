/*
 * Keeps the nodes of one graph under its runtime and turns their activation events into graph-wide
 * StartLife and Death events. It does this by counting how many nodes are currently active. Adding
 * a node hooks its activation events, and removing a node unhooks them. For subgraph nodes it also
 * relays subgraph load and unload as SubGraphAdded and SubGraphRemoved. Connection changes mark
 * the graph Dirty, flag states from nodes and attached extensions are merged into one dictionary,
 * and all instances log through one shared trace source.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using SoltaNor.Model;
using SoltaNor.Core.Nodes;
using SoltaNor.Persistence;
using SoltaNor.Properties;

namespace SoltaNor.Core
{
    public class Graph : HierarchyObject<IRuntime, IGraph, INode>, IGraph
    {
        /// <summary>
        /// One static source named "Graph" serves every instance, through both LocalTrace and
        /// GraphTraceSource.
        /// </summary>
        private static readonly TraceSource traceSource = new TraceSource("Graph");

        /// <summary>
        /// When set, OnAttachExtension asks this storage to restore each newly attached extension.
        /// </summary>
        private IGraphStorage storage;
        /// <summary>
        /// Guards activeNodes, since activation events can arrive from several threads.
        /// </summary>
        private readonly object activeNodeLock = new object();
        /// <summary>
        /// Number of nodes between BeforeActivation and AfterActivation; ActivateNodes also counts
        /// the graph itself while it runs.
        /// </summary>
        private int activeNodes;

        #region Events

        /// <summary>
        /// Triggered when any in- or out-port is connected or reconnected with another in- or out-port.
        /// </summary>
        public event EventHandler<ConnectionEventArgs> ConnectionAffected;

        /// <summary>
        /// Triggered when any node of the graph becomes active.
        /// </summary>
        public event EventHandler StartLife;

        /// <summary>
        /// Triggered when the last node is inactive.
        /// </summary>
        public event EventHandler Death;

        /// <summary>
        /// Triggered when a subgraph of this graph has been added.
        /// </summary>
        public event EventHandler<SubGraphEventArgs> SubGraphAdded;

        /// <summary>
        /// Triggered when a subgraph of this graph has been removed.
        /// </summary>
        public event EventHandler<SubGraphEventArgs> SubGraphRemoved;

        /// <summary>
        /// Triggered when a <see cref="IFlag"/> of this graph has been changed.
        /// </summary>
        public event EventHandler<GraphFlagChangedEventArgs> FlagChanged;

        #endregion Events

        #region Properties

        protected override string NameDefaultValue
        {
            get { return Resources.Graph_Name_Default; }
        }

        /// <summary>
        /// Loops over the array from ToArray rather than the live children, and activates only the
        /// nodes whose IsActivationRequired is true.
        /// </summary>
        public void ActivateNodes()
        {
            INode[] nodesToActivate = ToArray();

            // The graph itself counts as active while it starts its nodes, so Death cannot fire
            // before every node has been started, and fires here when no node needed activation.
            Node_BeforeActivation(this, EventArgs.Empty);
            foreach (INode node in nodesToActivate)
                if (node.IsActivationRequired)
                    node.Activate();
            Node_AfterActivation(this, EventArgs.Empty);
        }

        public bool BlockActivations
        {
            get; set;
        }

        /// <summary>
        /// Dirty is set before the event, so the change is recorded even when nobody subscribes.
        /// </summary>
        public void OnConnectionAffected(InPort iP, OutPort oP, ConnectionEventTyp typ)
        {
            Dirty = true;
            if (ConnectionAffected != null)
                ConnectionAffected(this, new ConnectionEventArgs(iP, oP, typ));
        }

        /// <summary>
        /// The node's activation events are hooked so the active count follows it. A subgraph node
        /// is reported at once only if its subgraph is already loaded; later loads arrive through
        /// SubGraphLoaded.
        /// </summary>
        protected override void OnChildAdded(INode childToAdd)
        {
            base.OnChildAdded(childToAdd);

            // register node's events.
            childToAdd.BeforeActivation += new EventHandler(Node_BeforeActivation);
            childToAdd.AfterActivation += new EventHandler(Node_AfterActivation);

            NSubGraph subgraphNode = childToAdd as NSubGraph;
            if (subgraphNode != null)
            {
                if (subgraphNode.SubGraph != null)
                    OnSubGraphAdded(new SubGraphEventArgs(subgraphNode));

                subgraphNode.SubGraphLoaded += SubGraphLoadedHandler;
                subgraphNode.SubGraphUnloading += SubGraphUnloadingHandler;
            }

            TraceVerbose(301, Resources.Graph_NodeAdded + "\n" + LogTools.Format(this) + "\n" + LogTools.Format(childToAdd));
        }

        /// <summary>
        /// If node is connected disconnect it.
        /// </summary>
        protected override bool BeforeRemoveChild(INode childToRemove)
        {
            // Work happens only if the base allows removal. The node is isolated from its
            // connections, and its subgraph handlers are unhooked before a loaded subgraph is
            // reported as removed, mirroring OnChildAdded.
            bool removeChild = base.BeforeRemoveChild(childToRemove);
            if (removeChild)
            {
                childToRemove.Isolate();

                NSubGraph subgraphNode = childToRemove as NSubGraph;
                if (subgraphNode != null)
                {
                    subgraphNode.SubGraphLoaded -= SubGraphLoadedHandler;
                    subgraphNode.SubGraphUnloading -= SubGraphUnloadingHandler;
                    if (subgraphNode.SubGraph != null)
                        OnSubGraphRemoved(new SubGraphEventArgs(subgraphNode));
                }
            }

            return removeChild;
        }

        /// <summary>
        /// Relays the node's event with the same arguments, but with this graph as sender.
        /// </summary>
        void SubGraphLoadedHandler(object sender, SubGraphEventArgs e)
        {
            OnSubGraphAdded(e);
        }

        void SubGraphUnloadingHandler(object sender, SubGraphEventArgs e)
        {
            OnSubGraphRemoved(e);
        }

        protected override void OnChildRemoved(INode childToRemove)
        {
            // Unhooking with new delegate instances works because delegate equality compares
            // target and method.
            childToRemove.BeforeActivation -= new EventHandler(Node_BeforeActivation);
            childToRemove.AfterActivation -= new EventHandler(Node_AfterActivation);

            // Parent is checked first because the graph may already be detached from its runtime
            // while its nodes are removed.
            if (Parent != null)
                TraceVerbose(302, Resources.Graph_NodeRemoved + "\n" + LogTools.Format(this) + "\n" + LogTools.Format(childToRemove));
            // When a graph is removed, the graph's parent is already unset when all nodes are removed.

            base.OnChildRemoved(childToRemove);
        }

        /// <summary>
        /// Enumerates all SuperInPorts. (Nested Loops!)
        /// </summary>
        public IEnumerable<InPort> SuperInPorts
        {
            get
            {
                // Cost grows with nodes times ports per node, and the loops rerun on each
                // enumeration.
                foreach (INode n in Children)
                    foreach (InPort iP in n.GetChildrenByType<InPort>())
                        if (iP.IsSuperPort)
                            yield return iP;
            }
        }

        /// <summary>
        /// Enumerates all SuperOutPorts. (Nested Loops!)
        /// </summary>
        public IEnumerable<OutPort> SuperOutPorts
        {
            get
            {
                foreach (INode n in Children)
                    foreach (OutPort oP in n.GetChildrenByType<OutPort>())
                        if (oP.IsSuperPort)
                            yield return oP;
            }
        }

        /// <summary>
        /// Enumerates all SubGraphs of this graph.
        /// </summary>
        public IEnumerable<IGraph> SubGraphs
        {
            get
            {
                // Subgraph nodes whose subgraph is not loaded are skipped.
                foreach (INode n in Children)
                {
                    NSubGraph nsg = n as NSubGraph;
                    if (nsg != null && nsg.SubGraph != null)
                        yield return nsg.SubGraph;
                }
            }
        }

        protected virtual void OnSubGraphAdded(SubGraphEventArgs e)
        {
            if (SubGraphAdded != null)
                SubGraphAdded(this, e);
        }

        protected virtual void OnSubGraphRemoved(SubGraphEventArgs e)
        {
            if (SubGraphRemoved != null)
                SubGraphRemoved(this,e);
        }

        public IDictionary<string, TokenState> GraphStateFlags
        {
            get
            {
                // Entries are keyed by FlagName, so a later flag overwrites an earlier one.
                // Extensions are read after nodes, so an extension flag "Run" replaces a node flag
                // "Run".
                Dictionary<string, TokenState> result = new Dictionary<string, TokenState>();

                foreach (INode n in Children)
                    if (n is IFlag)
                    {
                        IFlag flag = (IFlag)n;
                        result[flag.FlagName] = flag.FlagState;
                    }

                foreach (IExtension<IGraph> e in GetAllAttachedExtensions())
                    if (e is IFlag)
                    {
                        IFlag flag = (IFlag)e;
                        result[flag.FlagName] = flag.FlagState;
                    }

                return result;
            }
        }

        public void NotifyGraphFlagChanged(IFlag flag)
        {
            GraphFlagChangedEventArgs e = new GraphFlagChangedEventArgs(flag);
            if (FlagChanged != null)
                FlagChanged(this, e);
        }

        /// <summary>
        /// For a runtime address "\R1" and graph name "G" the result is "\R1\G"; when detached it
        /// is "\NoRuntime\G".
        /// </summary>
        public string GetAddress()
        {
            // The parent is read once: another thread may detach the graph meanwhile.
            var runtime = this.Parent;
            if (runtime == null)
                return @"\NoRuntime\" + this.Name;

            return runtime.GetAddress() + @"\" + Name;
        }

        public IRuntime Runtime
        {
            get { return Parent; }
        }

        public IGraphStorage GraphStorage
        {
            get
            {
                return storage;
            }
            set
            {
                storage = value;
            }
        }

        /// <summary>
        /// Delegates to the base so the node keeps the given id instead of receiving a new one.
        /// </summary>
        public void AddNodeWithId(INode node, int id)
        {
            AddChildWithId(node, id);
        }

        /// <summary>
        /// A successful attach is traced and, if storage is set, the extension's stored state is
        /// restored. A failed attach means the id is already taken, and it throws ArgumentException
        /// naming that id.
        /// </summary>
        protected override void OnAttachExtension(IExtension<IGraph> extension, bool successful)
        {
            if (successful)
            {
                TraceVerbose(305, Resources.Graph_ExtensionAttached + "\n" + LogTools.Format(this) + "\n" + LogTools.Format(extension));
                if (storage != null)
                    storage.RestoreGraphExtension(this, extension);
            }
            else
            {
                TraceWarning(320, Resources.Graph_DoubleExtensionID + "\n" + LogTools.Format(this) + "\n" + LogTools.Format(extension));

                // There can't be two extensions of the same type attached,
                // but the attach attempt shouldn't be ignored.
                throw new ArgumentException(String.Format(Resources.ExtensionIdCollision,extension.Id),"extension");
            }
        }

        /// <summary>
        /// Only traces; nothing is released here.
        /// </summary>
        protected override void OnDetachExtension(IExtension<IGraph> extension)
        {
            // Parent might be null when the graph is removed.
            // Extensions will be removed in the Graph(Re)Initializing workflow.
            if (Parent != null)
                TraceVerbose(306, Resources.Graph_ExtensionDetached + "\n" + LogTools.Format(this) + "\n" + LogTools.Format(extension));
        }

        /// <summary>
        /// The count changes under the lock, but StartLife is raised outside it. Only the 0→1 step
        /// fires it: if two nodes activate together, the first sees 1 and fires, and the second
        /// sees 2 and does not.
        /// </summary>
        void Node_BeforeActivation(object sender, EventArgs e)
        {
            bool startLife;

            lock (activeNodeLock)
            {
                activeNodes++;
                startLife = activeNodes == 1;
            }

            if (startLife)
            {
                TraceVerbose(303, Resources.Graph_StartLife_Message + "\n" + Resources.Graph + ": " + this.ToString());
                if (StartLife != null)
                    StartLife(this, e);
            }
        }

        /// <summary>
        /// Death fires only on the step to 0, so one node finishing while another still runs (2→1)
        /// stays silent.
        /// </summary>
        void Node_AfterActivation(object sender, EventArgs e)
        {
            bool stopLife;

            lock (activeNodeLock)
            {
                activeNodes--;
                stopLife = activeNodes == 0;
            }

            if (stopLife)
            {
                TraceVerbose(304, Resources.Graph_Death_Message + "\n" + Resources.Graph + ": " + this.ToString());
                if (Death != null)
                    Death(this, e);
            }
        }

        /// <summary>
        /// With address "\R1\G" and name "G" this gives "\R1\G 'G'", so the name appears twice.
        /// </summary>
        public override string ToString()
        {
            return GetAddress() + " '" + Name + "'";
        }
        #endregion Properties

        #region Trace source
        public static TraceSource GraphTraceSource
        {
            get
            {
                return Graph.traceSource;
            }
        }

        protected override TraceSource LocalTrace
        {
            get { return Graph.traceSource; }
        }
        #endregion Trace source
    }
}
