/*
 * Embeds a graph restored from an XML module file as one node of an outer graph. Setting
 * ModuleFile, directly, from stored properties or deferred through
 * PrepareForLoadingModuleOnActivation and Work, unloads the current sub-graph, restores the new
 * one and creates a WrappingInPort or WrappingOutPort for each super port, so outside connections
 * end on the inner ports. Paths are kept in "sys:" or "user:" prefixed form relative to the
 * configured libraries and made absolute only for loading. Reloading saves outside connections by
 * port name and reattaches them to the new ports.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SoltaNor.Model;
using SoltaNor.Persistence;

namespace SoltaNor.Core.Nodes {
    /// <summary>
    ///   Node that renders a module (a serialized, persisted graph).
    /// </summary>
    [StaticNodeInfo(typeof (NSubGraph), "GetNodeInfo")]
    public class NSubGraph : Node {
        /// <summary>
        ///   ID (prefix) indicating that the file is located in the system
        ///   module library (i.e. the directory where all laboratory modules are
        ///   stored).
        /// </summary>
        public static readonly string SYSTEM_MODULE_PREFIX = "sys:" + Path.DirectorySeparatorChar;

        /// <summary>
        ///   ID (prefix)indicating that the file is located in the workspace
        ///   (i.e. a directory where your private modules are being stored).
        /// </summary>
        public static readonly string WORKSPACE_MODULE_PREFIX = "user:" + Path.DirectorySeparatorChar;

        /// <summary>
        /// Module path as stored, normally in prefixed relative form.
        /// </summary>
        private string moduleFile;
        /// <summary>
        /// Path queued by PrepareForLoadingModuleOnActivation; Work consumes it and resets it to
        /// null.
        /// </summary>
        private string waitingModule;

        public static NodeInfoAttribute GetNodeInfo() {
            return new NodeInfoAttribute(
                SoltaNor.Properties.Resources.NSubGraph_Caption,
                SoltaNor.Properties.Resources.NodeGroup_System,
                SoltaNor.Properties.Resources.NSubGraph_Description
                );
        }

        #region Events
        /// <summary>
        ///   Occurs when the user wants to open the sub-graph session.
        /// </summary>
        public event EventHandler Open;

        /// <summary>
        ///   Occurs when the new sub-graph is going to be loaded.
        /// </summary>
        public event EventHandler<SubGraphEventArgs> SubGraphLoading;

        /// <summary>
        ///   Occurs when the new sub-graph has been loaded.
        /// </summary>
        public event EventHandler<SubGraphEventArgs> SubGraphLoaded;

        /// <summary>
        ///   Occurs when the current sub-graph is going to be unloaded.
        /// </summary>
        public event EventHandler<SubGraphEventArgs> SubGraphUnloading;

        /// <summary>
        ///   Occurs when the current sub-graph has been unloaded.
        /// </summary>
        public event EventHandler<SubGraphEventArgs> SubGraphUnloaded;
        #endregion

        #region Construction & Initialization
        /// <summary>
        /// These "open" and "reload" ids are the ones OnCommand dispatches on.
        /// </summary>
        public NSubGraph() {
            AddCommand(SoltaNor.Properties.Resources.NSubGraph_Cmd_Open, "open");
            AddCommand(SoltaNor.Properties.Resources.NSubGraph_Cmd_Reload, "reload");

            AttachExtension(new InPortPersistenceExt());
        }
        #endregion

        /// <summary>
        /// Defers the load to the next Work call instead of loading now; setting Reactivate makes
        /// the node run again so that call happens.
        /// </summary>
        public void PrepareForLoadingModuleOnActivation(string file) {
            waitingModule = file;
            Reactivate = true;
        }

        public string ModuleFile {
            // Without a graph or runtime there is no configuration to convert against, so the raw
            // stored path is returned.
            get {
                return Graph == null || Graph.Runtime == null
                    ? moduleFile
                    : TryMakePathRelative(
                          moduleFile, Graph.Runtime.Configuration
                          );
            }
            // Requires Graph and Graph.Runtime to be set, since the configuration is read without
            // a check. A path equal to the current one only reloads, which keeps outside
            // connections; a different path unloads, stores and loads, which drops them.
            set {
                string file = TryMakePathRelative(
                    value, Graph.Runtime.Configuration
                    );
                if (string.Equals(file, ModuleFile)) {
                    ReloadSubGraph();
                }
                else {
                    UnloadSubGraph();
                    moduleFile = file;
                    LoadSubGraph();
                }
            }
        }

        public void ReloadModule() {
            ReloadSubGraph();
        }

        /// <summary>
        ///   Tries to convert the specified file path to a path that is relative
        ///   to the sys or module library. Paths that could not be converted this way
        ///   remain unchanged.
        /// </summary>
        /// <param name="filePath">File path.</param>
        /// <param name="config">Current Node. Configuration instance.</param>
        /// <returns>
        ///   Converted file path or <c>null</c>, if <paramref name="filePath" />
        ///   is <c>null</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///   <paramref name="config" />
        ///   is <c>null</c>.
        /// </exception>
        public static string TryMakePathRelative(string filePath, IConfiguration config) {
            // Null returns before config is checked, so a null path with a null config does not
            // throw.
            if (filePath == null) {
                return null;
            }

            if (config == null) {
                throw new ArgumentNullException("config");
            }

            string dirSepStr = Path.DirectorySeparatorChar.ToString(
                CultureInfo.InvariantCulture
                );

            // Only rooted paths are converted; relative and already prefixed paths fall through
            // unchanged. The system library is tested before the workspace library, so it wins
            // when both contain the path.
            if (Path.IsPathRooted(filePath)) {
                string globalLib = config.SystemModuleLibraryPath;
                string localLib;

                if (IsInLibrary(filePath, globalLib, dirSepStr)) {
                    // Example with '\' as separator: library "C:\Lib" and path "C:\Lib\a\m.xml"
                    // give "\a\m.xml", then "a\m.xml", returned as "sys:\a\m.xml".
                    filePath = filePath.Substring(globalLib.Length);
                    // The separator stays at the front when the library path lacks a trailing one;
                    // dropping it avoids a doubled separator after the prefix, which already ends
                    // in one.
                    if (filePath.StartsWith(dirSepStr)) {
                        filePath = filePath.Substring(1);
                    }

                    return SYSTEM_MODULE_PREFIX + filePath;
                }
                else if ((localLib = config.WorkspaceModuleLibraryPath) != null &&
                         IsInLibrary(filePath, localLib, dirSepStr)) {
                    // Reached only when a workspace library is configured and contains the path;
                    // with none, a rooted path outside the system library is returned unchanged.
                    filePath = filePath.Substring(localLib.Length);
                    if (filePath.StartsWith(dirSepStr)) {
                        filePath = filePath.Substring(1);
                    }

                    return WORKSPACE_MODULE_PREFIX + filePath;
                }
            }

            return filePath;
        }

        /// <summary>
        /// A plain prefix test is not enough: with library "C:\Lib", "C:\Library\m.xml" starts with
        /// it but is followed by 'r', so it is rejected. A match needs the exact library path, a
        /// library ending in a separator, or a separator right after the prefix.
        /// </summary>
        private static bool IsInLibrary(string filePath, string lib, string dirSepStr) {
            return filePath.StartsWith(lib) &&
                   (filePath.Length == lib.Length || lib.EndsWith(dirSepStr) ||
                    filePath.Substring(lib.Length).StartsWith(dirSepStr));
        }

        /// <summary>
        ///   Makes the specified file path rooted by prepending the default
        ///   directory.
        /// </summary>
        /// <param name="modulePath">
        ///   Directory path; Aboslute path or relative path to be converted.
        /// </param>
        /// <param name="config">Current Node. Configuration instance.</param>
        /// <returns>Abolute path.</returns>
        /// <exception cref="ArgumentNullException">
        ///   <paramref name="config" /> is <c>null</c>.
        /// </exception>
        /// <exception cref="NotSupportedException">
        ///   Can't make path absolute because 
        ///   the default directory is <c>null</c>, and <c>modulePath</c> refers
        ///   to a module in the workspace library.
        /// </exception>
        public string MakePathAbsolute(string modulePath, IConfiguration config) {
            // Rooted paths are returned as given; null returns before config is checked.
            if (modulePath == null) {
                return null;
            }

            if (config == null) {
                throw new ArgumentNullException("config");
            }

            if (!Path.IsPathRooted(modulePath)) {
                // Example: "sys:\a\m.xml" with system library "C:\Lib" gives "C:\Lib\a\m.xml"
                // through Path.Combine.
                if (modulePath.StartsWith(SYSTEM_MODULE_PREFIX)) {
                    modulePath = modulePath.Substring(SYSTEM_MODULE_PREFIX.Length);
                    return Path.Combine(config.SystemModuleLibraryPath, modulePath);
                }
                else if (modulePath.StartsWith(WORKSPACE_MODULE_PREFIX)) {
                    // The "user:" form has no base without a workspace library, so it throws
                    // instead of returning a relative path.
                    if (config.WorkspaceModuleLibraryPath == null) {
                        throw new NotSupportedException(
                            SoltaNor.Properties.Resources.NSubGraph_MakePathAbsolute_NoWorkspaceModuleLibrary
                            );
                    }
                    modulePath = modulePath.Substring(WORKSPACE_MODULE_PREFIX.Length);
                    return Path.Combine(config.WorkspaceModuleLibraryPath, modulePath);
                }
                // else fallthrough
                else if (config.WorkspaceModuleLibraryPath == null) {
                    throw new NotSupportedException(
                        SoltaNor.Properties.Resources.NSubGraph_MakePathAbsolute_NoWorkspaceModuleLibrary
                        );
                }

                // Unprefixed relative paths such as "m.xml" resolve against the workspace library
                // in the same way as "user:" paths.
                return Path.Combine(config.WorkspaceModuleLibraryPath, modulePath);
            }

            return modulePath;
        }

        /// <summary>
        ///   The current sub-graph.
        /// </summary>
        public IGraph SubGraph {
            // Null while no module is loaded or after a failed restore; set only by LoadSubGraph
            // and UnloadSubGraph.
            get;
            private set;
        }

        /// <summary>
        /// Does nothing when no sub-graph is loaded. The unloading event fires while everything is
        /// intact; outside connections are then cut and the wrapping ports removed before the
        /// sub-graph is disposed.
        /// </summary>
        private void UnloadSubGraph() {
            if (SubGraph == null) {
                return;
            }
            OnSubGraphUnloading();

            // outside connections become useless
            Isolate();

            // remove all remaining wrapping ports
            Children.Clear();

            // dispose sub-graph
            SubGraph.Dispose();
            // The reference is kept so the unloaded event can still hand the disposed graph to
            // listeners after SubGraph is cleared.
            IGraph tempSubGraph = SubGraph;
            SubGraph = null;

            // notify that the sub-graph was unloaded
            OnSubGraphUnloaded(tempSubGraph);
        }

        /// <summary>
        /// Does nothing without a module path. SubGraphLoading fires before the file is checked, so
        /// a missing file or a null restore leaves a loading event with no loaded event; those
        /// cases are only traced.
        /// </summary>
        private void LoadSubGraph() {
            if (ModuleFile == null) {
                return;
            }

            TraceVerbose(
                410, SoltaNor.Properties.Resources.NSubGraph_Load_StartLoading, moduleFile
                );
            OnSubGraphLoading();

            // Needs Graph.Runtime, and throws NotSupportedException for "user:" or unprefixed
            // relative paths when no workspace library is configured.
            string modulePath = MakePathAbsolute(
                moduleFile, Graph.Runtime.Configuration
                );

            FileInfo file = new FileInfo(modulePath);
            if (file.Exists) {
                XmlGraphStorage storage = new XmlGraphStorage(
                    Graph.Runtime,
                    file.FullName
                    );
                SubGraph = storage.Restore();
                if (SubGraph != null) {
                    // Each wrapper adds itself to this node's Children, which is how the node
                    // gains one port per super port of the sub-graph.
                    foreach (InPort port in SubGraph.SuperInPorts) {
                        new WrappingInPort(this, port);
                    }
                    foreach (OutPort port in SubGraph.SuperOutPorts) {
                        new WrappingOutPort(this, port);
                    }

                    // Inner nodes are activated only after all wrappers exist, and listeners are
                    // told afterwards.
                    SubGraph.ActivateNodes();
                    OnSubGraphLoaded();
                }
                else {
                    TraceError(
                        411,
                        SoltaNor.Properties.Resources.NSubGraph_Load_LoadFailed +
                        Environment.NewLine + SoltaNor.Properties.Resources.File + ": " + moduleFile
                        );
                }
            }
            else {
                TraceWarning(
                    412,
                    SoltaNor.Properties.Resources.NSubGraph_Load_FileNotFound +
                    Environment.NewLine + SoltaNor.Properties.Resources.File + ": " + moduleFile
                    );
            }
        }

        /// <summary>
        /// Unloading isolates the node and discards its ports, so connections are saved by port
        /// name first and reattached afterwards to new wrappers with the same names. A duplicate
        /// port name would make Dictionary.Add throw before anything is unloaded.
        /// </summary>
        private void ReloadSubGraph() {
            // save what's connected to which interface
            var connectedInPorts = new Dictionary<string, OutPort>();
            var connectedOutPorts = new Dictionary<string, InPort[]>();
            foreach (InPort inPort in InPorts) {
                if (inPort.IsConnected) {
                    connectedInPorts.Add(inPort.Name, inPort.ConnectedOutPort);
                }
            }
            foreach (OutPort outPort in OutPorts) {
                InPort[] inPorts = outPort.ConnectedPorts;
                // Out ports without connections are not recorded.
                if (inPorts.Length > 0) {
                    connectedOutPorts.Add(outPort.Name, inPorts);
                }
            }

            // reload subgraph
            UnloadSubGraph();
            LoadSubGraph();

            // try to reconnect connections to new sub-graph instance
            if (SubGraph == null) {
                // When the new load fails, the saved connections are dropped without a warning.
                return;
            }

            int unconnected = 0;

            // try to connect all incoming connections again
            foreach (KeyValuePair<string, OutPort> pair in connectedInPorts) {
                // A name that no longer exists in the new module is skipped and not counted; only
                // failed TryConnect calls add to the count.
                IPort port = this[pair.Key];
                if (port != null) {
                    OutPort connection = pair.Value;
                    if (!connection.TryConnect(port)) {
                        ++unconnected;
                    }
                }
            }

            // try to connect all out-going connections again
            foreach (KeyValuePair<string, InPort[]> pair in connectedOutPorts) {
                IPort port = this[pair.Key];
                if (port == null) {
                    continue;
                }

                // Each saved target is retried separately, so one out port can add several to the
                // count.
                foreach (InPort connection in pair.Value) {
                    if (!port.TryConnect(connection)) {
                        ++unconnected;
                    }
                }
            }


            // Example: three saved connections of which one fails to reconnect give a warning with
            // count 1.
            if (unconnected > 0) {
                TraceWarning(
                    0,
                    SoltaNor.Properties.Resources.
                        NSubGraph_ReloadSubGraph_NotAllConnectionsReconstructed,
                    unconnected
                    );
            }
        }

        /// <summary>
        /// On the round after PrepareForLoadingModuleOnActivation, only loads the queued module and
        /// asks to run again, because no input reached the sub-graph yet. Otherwise it activates
        /// the inner nodes that have tokens waiting on wrapped in ports.
        /// </summary>
        public override void Work() {
            if (waitingModule != null) {
                ModuleFile = waitingModule;
                waitingModule = null;

                // caution! in this case, no input will be forwarded to subgraph since machine
                // was not ready yet. hence, the node should not process inputs in this round!
                Reactivate = true;
                return;
            }

            var successors = new List<INode>();
            foreach (WrappingInPort wIP in InPorts) {
                InPort iP = wIP.WrappedInPort;
                // Each inner node is activated once, even if several of its wrapped ports have
                // waiting tokens; two ports on node A and one on node B activate A and B once
                // each.
                if (iP.HasWaitingToken && !successors.Contains(iP.Parent)) {
                    successors.Add(iP.Parent);
                }
            }

            successors.ForEach(
                delegate(INode n) {
                    n.Activate();
                }
                );
        }

        /// <summary>
        /// Unknown commands are ignored.
        /// </summary>
        public override void OnCommand(string command) {
            switch (command) {
                case "open":
                    OnOpen();
                    break;
                case "reload":
                    ReloadSubGraph();
                    break;
            }
        }

        public override void OnDefaultCommand() {
            OnCommand("open");
        }

        /// <summary>
        /// Only raises Open; what the session shows is left to subscribers.
        /// </summary>
        public virtual void OnOpen() {
            if (Open != null) {
                Open(this, EventArgs.Empty);
            }
        }

        protected virtual void OnSubGraphLoading() {
            if (SubGraphLoading != null) {
                SubGraphLoading(this, new SubGraphEventArgs(this));
            }
        }

        protected virtual void OnSubGraphLoaded() {
            if (SubGraphLoaded != null) {
                SubGraphLoaded(this, new SubGraphEventArgs(this));
            }
        }

        protected virtual void OnSubGraphUnloading() {
            if (SubGraphUnloading != null) {
                SubGraphUnloading(this, new SubGraphEventArgs(this));
            }
        }

        protected virtual void OnSubGraphUnloaded(IGraph graph) {
            if (SubGraphUnloaded != null) {
                // ModuleFile still gives the old path here, because the setter assigns the new
                // path only after unloading.
                SubGraphUnloaded(this, new SubGraphEventArgs(this, ModuleFile, graph));
            }
        }

        /// <summary>
        /// Writes the value from ModuleFile, which is in prefixed relative form when a runtime is
        /// available; nothing is written when no module is set.
        /// </summary>
        public override void OnStore(IPropertyWriter pw) {
            base.OnStore(pw);
            if (ModuleFile != null) {
                pw.WriteProperty("subGraphFile", ModuleFile);
            }
        }

        public override void OnRestore(IPropertyReader pr) {
            base.OnRestore(pr);
            // A missing property gives null. With no module loaded, this reloads and does nothing;
            // with a module loaded, it is unloaded and none is loaded.
            ModuleFile = pr.ReadPropertyAsString("subGraphFile", null);
        }

        /// <summary>
        /// Unloading first disposes the sub-graph and raises its events while the node is still
        /// intact.
        /// </summary>
        protected override void OnDisposing() {
            // dispose sub-graph if it is being used by this element
            UnloadSubGraph();
            base.OnDisposing();
        }

        #region Inner Classes
        /// <summary>
        /// Stands in for an inner in port on the outside of the node. It is built with no parent,
        /// added to the parent's Children, mirrors the inner port's token and type events, and
        /// hands connection, queue, type and token members to the inner port.
        /// </summary>
        public class WrappingInPort : InPort {
            private readonly InPort sIP;

            public WrappingInPort(NSubGraph parent, InPort sIP) : base(null, sIP.SuperName) {
                this.sIP = sIP;

                //Forward changes made to the wrapped in port
                OnUpdate(sIP.CurrentToken);
                // The OnUpdate call copies the present token once; these handlers cover every
                // later change.
                this.sIP.TokenUpdate += sIP_TokenUpdate;
                this.sIP.CurrentTokenChanged += sIP_CurrentTokenChanged;
                this.sIP.SupportedDataTypeChanged += sIP_SupportedDataTypeChanged;

                //Add (and connect) myself to the parent node.
                if (parent != null) {
                    parent.Children.Add(this);
                }
            }

            private void sIP_TokenUpdate(Port port, Token token) {
                OnUpdate(token);
            }

            private void sIP_CurrentTokenChanged(object sender, EventArgs e) {
                OnCurrentTokenChanged();
            }

            private void sIP_SupportedDataTypeChanged(object sender, EventArgs e) {
                OnSupportedDataTypeChanged();
            }


            /// <summary>
            ///   Returns the wrapped in port.
            /// </summary>
            public InPort WrappedInPort {
                get { return sIP; }
            }


            public override bool CanHaveQueue {
                get { return sIP.CanHaveQueue; }
            }

            public override bool HasQueue {
                get {
                    return sIP.HasQueue;
                }
                set {
                    sIP.HasQueue = value;
                }
            }

            public override void Disconnect() {
                sIP.Disconnect();
            }

            public override OutPort ConnectedOutPort {
                get { return sIP.ConnectedOutPort; }
            }

            public override InPort ConnectionEndPoint {
                // Links made to the wrapper use this end point, so they end on the inner port.
                get { return sIP; }
            }

            internal override void InternalConnect(OutPort outPort, Type typeSelection) {
                sIP.InternalConnect(outPort, typeSelection);
            }

            internal override void InternalDisconnect() {
                sIP.InternalDisconnect();
            }

            public override bool IsConnectableTo(
                IPort port, out Type possibleTypeSelection
                ) {
                return sIP.IsConnectableTo(port, out possibleTypeSelection);
            }

            public override bool IsConnected {
                get { return sIP.IsConnected; }
            }

            public override Type[] SupportedTypes {
                get { return sIP.SupportedTypes; }
            }

            public override Type SupportedDataType {
                get {
                    return sIP.SupportedDataType;
                }
                internal set {
                    sIP.SupportedDataType = value;
                }
            }

            public override CompatibilityChecker<OutPort>
                CompatibilityChecker {
                get { return sIP.CompatibilityChecker; }
                set {
                    sIP.CompatibilityChecker = value;
                }
            }

            public override void NotifyTypeSupportChanged() {
                sIP.NotifyTypeSupportChanged();
            }

            public override bool IsCurrentTokenNew {
                get { return sIP.IsCurrentTokenNew; }
            }


            public override bool HasWaitingToken {
                get { return sIP.HasWaitingToken; }
            }

            public override Token CurrentToken {
                get { return sIP.CurrentToken; }
            }

            public override T GetCurrentValue<T>(T def) {
                return sIP.GetCurrentValue(def);
            }

            public override T GetCurrentValue<T>(T def, bool mustBeValid) {
                return sIP.GetCurrentValue(def, mustBeValid);
            }

            public override void UpdateToken(Token token) {
                // Raises this wrapper's update first, then hands the token to the inner port.
                OnUpdate(token);
                sIP.UpdateToken(token);
            }

            public override bool UpdateWithNotSetAtDisconnect {
                get { return sIP.UpdateWithNotSetAtDisconnect; }
                set { sIP.UpdateWithNotSetAtDisconnect = value; }
            }
        }

        /// <summary>
        /// Stands in for an inner out port. It mirrors the inner port's token updates, fires when
        /// the inner port fires and hands connectability and type queries to it.
        /// </summary>
        public class WrappingOutPort : OutPort {
            private readonly OutPort sOP;

            public WrappingOutPort(INode parent, OutPort sOP) : base(null, sOP.SuperName) {
                if (sOP == null) {
                    throw new ArgumentNullException("sOP");
                }

                this.sOP = sOP;
                sOP.TokenUpdate += sOP_TokenUpdate;
                sOP.Fired += sOP_Fired;
                sOP.TypeSupportChanged += sOP_TypeSupportChanged;

                if (parent != null) {
                    parent.Children.Add(this);
                }
            }

            private void sOP_TokenUpdate(Port port, Token token) {
                UpdateToken(token);
            }

            /// <summary>
            /// Firing the wrapper alone does not run outer nodes, so each distinct node connected
            /// to the wrapper is activated once; in ports without a parent are skipped.
            /// </summary>
            private void sOP_Fired(OutPort oP, Token token) {
                Fire();

                // activate successors
                var successors = new List<INode>();
                foreach (InPort iP in ConnectedPorts) {
                    INode node = iP.Parent;
                    if (node != null && !successors.Contains(node)) {
                        successors.Add(iP.Parent);
                    }
                }
                successors.ForEach(
                    delegate(INode node) {
                        node.Activate();
                    }
                    );
            }

            private void sOP_TypeSupportChanged(object sender, EventArgs e) {
                // Passes an inner type change on through this port's own notification.
                NotifyTypeSupportChanged(false);
            }


            /// <summary>
            ///   Returns the wrapped out port.
            /// </summary>
            public OutPort WrappedOutPort {
                get { return sOP; }
            }


            public override bool IsConnectableTo(
                IPort port, out Type possibleTypeSelection
                ) {
                return sOP.IsConnectableTo(port, out possibleTypeSelection);
            }

            internal override bool InternalIsConnectableTo(
                InPort iP, out Type typeSelection
                ) {
                return sOP.InternalIsConnectableTo(iP, out typeSelection);
            }

            public override CompatibilityChecker<InPort>
                CompatibilityChecker {
                get { return sOP.CompatibilityChecker; }
                set {
                    sOP.CompatibilityChecker = value;
                }
            }

            public override Type SupportedType {
                get { return sOP.SupportedType; }
            }
        }
        #endregion
    }
}
