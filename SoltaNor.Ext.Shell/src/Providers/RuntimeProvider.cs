/*
 * Exposes one IRuntime as a PowerShell navigation provider named DNRuntime, so shell commands can
 * browse and change it as a four-level tree of runtime, graph, node and port. New-PSDrive must
 * pass the runtime through the mandatory Runtime dynamic parameter. NewDrive stores it in a
 * RuntimeDriveInfo, and every later operation reads it back through PSDriveInfo. Each operation
 * parses its path with ShellPath, maps the path depth to a NavNodeType and resolves the item by
 * name lookups from the runtime down. Setting or clearing input ports, clearing nodes and creating
 * nodes activate the affected node when it reports that activation is required.
 */
namespace SoltaNor.Ext.Shell.Providers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Management.Automation;
    using System.Management.Automation.Provider;
    using SoltaNor.Core;
    using SoltaNor.Ext.Shell.Properties;
    using SoltaNor.Model;

    [CmdletProvider("DNRuntime", ProviderCapabilities.None)]
    public class RuntimeProvider : NavigationCmdletProvider
    {
        /// <summary>
        /// The cast holds because Start replaces the provider info with a RuntimeProviderInfo.
        /// </summary>
        private RuntimeProviderInfo ProvInfo
        {
            get { return (RuntimeProviderInfo)ProviderInfo; }
        }

        /// <summary>
        /// The cast holds for drives built by NewDrive, which wraps each accepted drive in a
        /// RuntimeDriveInfo.
        /// </summary>
        private RuntimeDriveInfo RuntimeDrive
        {
            get { return (RuntimeDriveInfo)PSDriveInfo; }
        }

        /// <summary>
        /// This is the single runtime served by the current drive, and all path lookups start from
        /// it.
        /// </summary>
        private IRuntime Runtime
        {
            get
            {
                return RuntimeDrive.Runtime;
            }
        }

        /// <summary>
        /// Wrapping the info here is what makes the ProvInfo cast succeed.
        /// </summary>
        protected override ProviderInfo Start(ProviderInfo providerInfo)
        {
            return new RuntimeProviderInfo(providerInfo);
        }

        /// <summary>
        /// Adds the Runtime parameter to New-PSDrive for this provider; NewDrive reads it back from
        /// DynamicParameters.
        /// </summary>
        protected override object NewDriveDynamicParameters()
        {
            return new NewDriveParameters();
        }

        /// <summary>
        /// Checks, in order, the drive, the dynamic parameters, the runtime and a non-empty root.
        /// The first failure is reported as a non-terminating error and null is returned, so no
        /// drive is created.
        /// </summary>
        protected override PSDriveInfo NewDrive(PSDriveInfo drive)
        {
            if (drive == null)
            {
                WriteError(
                    new ErrorRecord(new ArgumentNullException("drive"), "NullDrive", ErrorCategory.InvalidArgument, null));
                return null;
            }
            
            // DynamicParameters holds the object from NewDriveDynamicParameters, filled from the
            // command line.
            NewDriveParameters param = DynamicParameters as NewDriveParameters;
            
            if (param == null)
            {
                WriteError(new ErrorRecord(new InvalidOperationException(Resources.Provider_NoDynamicParameters), "NoDynamicParameters", ErrorCategory.InvalidOperation, null));
                return null;
            }
            
            if (param.Runtime == null)
            {
                WriteError(new ErrorRecord(new NullReferenceException(Resources.Provider_NoConfiguration), "NoConfiguration", ErrorCategory.InvalidArgument, null));
                return null;
            }
            
            if (string.IsNullOrEmpty(drive.Root))
            {
                WriteError(new ErrorRecord(new NullReferenceException(Resources.Provider_NoRoot), "NoRoot", ErrorCategory.InvalidArgument, null));
                return null;
            }
            
            return new RuntimeDriveInfo(drive, param.Runtime);
        }

        /// <summary>
        /// Returns the drive unchanged, so removal goes ahead and the runtime itself is left as it
        /// is.
        /// </summary>
        protected override PSDriveInfo RemoveDrive(PSDriveInfo drive)
        {
            return drive;
        }

        /// <summary>
        /// Accepts a path only if ShellPath.IsValid passes with the given settings and any drive or
        /// provider prefix names this drive and DNRuntime. A null path is invalid.
        /// </summary>
        protected override bool IsValidPath(string path)
        {
            if (path == null)
                return false;

            ShellPath shellPath = new ShellPath(path);

            if (shellPath.IsValid(true, false, 3))
            {   
                if (!shellPath.IsDriveQualified || shellPath.Drive.Equals(PSDriveInfo.Name))
                {
                    if (!shellPath.IsProviderQualified || shellPath.Provider.Equals("DNRuntime"))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Walks the path one part at a time and returns false at the first missing part. For
        /// example, runtime/graph/node finds the runtime, then the graph named by part 1, then the
        /// node named by part 2, and returns true. Paths with more than four parts are never items.
        /// </summary>
        protected override bool ItemExists(string path)
        {
            ShellPath shellPath = new ShellPath(path);
            string[] pathParts = shellPath.ProviderPathParts;

            // The drive root always exists.
            if (shellPath.Level == 0)
            {
                return true;
            }
            // Part 0 must be the drive runtime's name.
            IRuntime runtime = GetRuntime(pathParts[0]);         
            
            if (runtime == null)
            {
                return false;
            }

            if (shellPath.Level == 1)
            {
                return true;
            }

            IGraph graph = GetGraph(runtime, pathParts[1]);

            if (graph == null)
            {
                return false;
            }

            if (shellPath.Level == 2)
            {
                return true;
            }

            INode node = GetNode(graph, pathParts[2]);

            if (node == null)
            {
                return false;
            }

            if (shellPath.Level == 3)
            {
                return true;
            }

            IPort port = GetPort(node, pathParts[3]);

            if (port == null)
            {
                return false;
            }

            if (shellPath.Level == 4)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes the resolved item for depths 1 to 4, marking ports as leaves and the rest as
        /// containers. The root and deeper paths write nothing.
        /// </summary>
        protected override void GetItem(string path)
        {
            ShellPath shellPath = new ShellPath(path);
            NavNodeType nodeType = GetNavNodeType(shellPath);

            switch (nodeType)
            {
                case NavNodeType.Runtime:
                    WriteItemObject(GetRuntime(shellPath), shellPath.Path, true);
                    break;

                case NavNodeType.Graph:
                    WriteItemObject(GetGraph(shellPath), shellPath.Path, true);
                    break;
                
                case NavNodeType.Node:
                    WriteItemObject(GetNode(shellPath), shellPath.Path, true);
                    break;
                
                case NavNodeType.Port:
                    WriteItemObject(GetPort(shellPath), shellPath.Path, false);
                    break;
            }
        }

        /// <summary>
        /// Only input ports can be set. Other depths and other port kinds throw
        /// NotSupportedException, and a port path that resolves to nothing is ignored.
        /// </summary>
        protected override void SetItem(string path, object value)
        {
            ShellPath shellPath = new ShellPath(path);
            NavNodeType nodeType = GetNavNodeType(shellPath);

            switch (nodeType)
            {
                case NavNodeType.Port:
                    IPort port = GetPort(shellPath);
                    if (port != null)
                    {
                        if (port is InPort)
                        {
                            InPort iPort = (InPort)port;
                            // The value is checked before the token is replaced, so an
                            // incompatible value leaves the port's current token in place.
                            if (GetValueCompatibility(iPort, value))
                            {
                                // The new value is wrapped in a Valid token; ClearItem uses an
                                // Invalid one for the opposite.
                                iPort.UpdateToken(new Token(value, TokenState.Valid));

                                // The owning node reruns only when it reports that activation is
                                // required.
                                if (iPort.Parent.IsActivationRequired)
                                {
                                    iPort.Parent.Activate();
                                }
                            }
                            else
                            {
                                // value is non-null here, because GetValueCompatibility accepts
                                // null.
                                throw new InvalidOperationException(string.Format(Resources.RuntimeProvider_SetItem_ValueIncompatible,
                                    value.GetType()));
                            }
                        }
                        else
                        {
                            throw new NotSupportedException();
                        }
                    }
                    break;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Decides whether value can go into iP. A port with a compatibility checker is refused
        /// with an exception, PSObject wrappers are unwrapped, and null is accepted. Any other
        /// value must be assignable to one of SupportedTypes. For example, a string passes against
        /// {Object} but fails against {Int32}, and with no supported types every non-null value
        /// fails.
        /// </summary>
        private static bool GetValueCompatibility(InPort iP, object value)
        {
            bool ret = true;
            
            if (iP.CompatibilityChecker != null)
            {
                throw new InvalidOperationException(
                    Resources.
                        RuntimeProvider_GetValueCompatibility_InvalidBecauseOfCompatibilityChecker);
            }

            // Shell pipelines wrap values in PSObject, so the type test must see the underlying
            // object.
            if (value is PSObject)
                value = ((PSObject) value).BaseObject;

            if (value != null)
            {
                ret = false;
                var type = value.GetType();
                foreach (var supportedType in iP.SupportedTypes)
                {
                    if (supportedType.IsAssignableFrom(type))
                    {
                        ret = true;
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Clearing a node calls OnInitPortDefaults on it, and clearing an input port gives it an
        /// Invalid token. Either way, the affected node is activated if it requires it. Missing
        /// items are ignored, and other depths throw.
        /// </summary>
        protected override void ClearItem(string path)
        {
            ShellPath shellPath = new ShellPath(path);
            NavNodeType nodeType = GetNavNodeType(shellPath);
            
            switch (nodeType)
            {                
                case NavNodeType.Node:
                    INode node = GetNode(shellPath);
                    if (node != null)
                    {
                        node.OnInitPortDefaults();

                        if (node.IsActivationRequired)
                        {
                            node.Activate();
                        }
                    }
                    break;

                case NavNodeType.Port:
                    IPort port = GetPort(shellPath);
                    if (port != null)
                    {
                        if (port is InPort)
                        {
                            InPort iPort = (InPort)port;
                            iPort.UpdateToken(new Token(TokenState.Invalid));

                            if (iPort.Parent.IsActivationRequired)
                            {
                                iPort.Parent.Activate();
                            }
                        }
                        else
                        {
                            throw new NotSupportedException();
                        }
                    }
                    break;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The default action on a graph calls ActivateNodes. On a node it calls Activate without
        /// checking IsActivationRequired, unlike the other operations. Missing items are ignored,
        /// and other depths throw.
        /// </summary>
        protected override void InvokeDefaultAction(string path)
        {
            ShellPath shellPath = new ShellPath(path);
            NavNodeType nodeType = GetNavNodeType(shellPath);
            
            switch (nodeType)
            {
                case NavNodeType.Graph:
                    IGraph graph = GetGraph(shellPath);
                    if (graph != null)
                    {
                        graph.ActivateNodes();
                    }
                    break;

                case NavNodeType.Node:
                    INode node = GetNode(shellPath);
                    if (node != null)
                    {
                        node.Activate();
                    }
                    break;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The root always reports children because it holds the drive's runtime. Runtimes, graphs
        /// and nodes report children only if they resolve and have at least one child, and ports
        /// never do.
        /// </summary>
        protected override bool HasChildItems(string path)
        {
            ShellPath shellPath = new ShellPath(path);
            NavNodeType nodeType = GetNavNodeType(shellPath);

            switch (nodeType)
            {
                case NavNodeType.Root:
                    return true;

                case NavNodeType.Runtime:
                    IRuntime runtime = GetRuntime(shellPath);
                    return runtime != null && runtime.Children.Count > 0;

                case NavNodeType.Graph:
                    IGraph graph = GetGraph(shellPath);
                    return graph != null && graph.Children.Count > 0;

                case NavNodeType.Node:
                    INode node = GetNode(shellPath);
                    return node != null && node.Children.Count > 0;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Writes the direct children of path and, with recurse, their descendants depth-first,
        /// each item before its subtree. Stopping is checked on every call, so a cancelled listing
        /// ends at the next recursive step.
        /// </summary>
        protected override void GetChildItems(string path, bool recurse)
        {
            if (Stopping)
            {
                return;
            }

            ShellPath shellPath = new ShellPath(path);
            NavNodeType nodeType = GetNavNodeType(shellPath);

            switch (nodeType)
            {
                case NavNodeType.Root:
                    // The root has exactly one child, the drive's runtime, listed under the
                    // runtime's own name.
                    var rootPath = shellPath.AppendChild(Runtime.Name).Path;
                    WriteItemObject(Runtime, rootPath, true);
                  
                    if (recurse)
                    {
                        GetChildItems(rootPath, true);
                    }  
                    break;

                // Each graph is written as a container at runtime/graph.
                case NavNodeType.Runtime:
                    IRuntime runtime = GetRuntime(shellPath);
                    foreach (IGraph graph in runtime.Children)
                    {
                        string itemPath = shellPath.AppendChild(graph.Name).Path;
                        WriteItemObject(graph, itemPath, true);

                        if (recurse)
                        {
                            GetChildItems(itemPath, true);
                        }
                    }
                    break;

                case NavNodeType.Graph:
                    IGraph graph1 = GetGraph(shellPath);
                    foreach (INode node in graph1.Children)
                    {
                        string itemPath = shellPath.AppendChild(node.Name).Path;
                        WriteItemObject(node, itemPath, true);

                        if (recurse)
                        {
                            GetChildItems(itemPath, true);
                        }
                    }
                    break;

                // Ports are written as leaves and never recursed into.
                case NavNodeType.Node:
                    INode node1 = GetNode(shellPath);
                    foreach (IPort port in node1.Children)
                    {
                        string itemPath = shellPath.AppendChild(port.Name).Path;
                        WriteItemObject(port, itemPath, false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Renames runtimes, graphs and nodes by setting Name directly. A missing item is ignored,
        /// and ports or the root throw NotSupportedException.
        /// </summary>
        protected override void RenameItem(string path, string newName)
        {
            ShellPath shellPath = new ShellPath(path);
            NavNodeType nodeType = GetNavNodeType(shellPath);

            switch (nodeType)
            {
                case NavNodeType.Runtime:
                    IRuntime runtime = GetRuntime(shellPath);
                    if (runtime != null)
                    {
                        runtime.Name = newName;
                    }
                    break;

                case NavNodeType.Graph:
                    IGraph graph = GetGraph(shellPath);
                    if (graph != null)
                    {
                        graph.Name = newName;
                    }
                    break;

                case NavNodeType.Node:
                    INode node = GetNode(shellPath);
                    if (node != null)
                    {
                        node.Name = newName;
                    }
                    break;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Only nodes can be created, so path must give the runtime, the graph and the new node's
        /// name. The node's type comes from itemTypeName, and newItemValue is not read.
        /// </summary>
        protected override void NewItem(string path, string itemTypeName, object newItemValue)
        {
            ShellPath shellPath = new ShellPath(path);
            NavNodeType nodeType = GetNavNodeType(shellPath);

            switch (nodeType)
            {
                case NavNodeType.Node:
                    IGraph graph = GetGraph(shellPath);
                    if (graph != null)
                    {
                        var node = CreateNodeFromTypeName(itemTypeName);
                        if (node != null)
                        {
                            // Defaults are set and the name is assigned before the node joins the
                            // graph, and activation comes after the add. The node therefore runs
                            // inside its graph with its port defaults already set.
                            node.OnInitPortDefaults();
                            node.Name = shellPath.ProviderPathParts[2];
                            graph.Children.Add(node);
                            if (node.IsActivationRequired)
                            {
                                node.Activate();
                            }
                            // Returns the new node to the pipeline under the path it was created
                            // at.
                            WriteItemObject(node, path, true);
                        }
                        else
                        {
                            // An unknown type name is a terminating error, while a missing graph
                            // leaves the command silent.
                            throw new ArgumentException(string.Format(
                                        Resources.RuntimeProvider_NewItem_NodeTypeNotFound, itemTypeName));
                        }
                    }
                    break;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Returns a new instance of the first registered node type whose full name, short name or
        /// caption equals typeName, or null if none match. The comparison is case-sensitive: a type
        /// Demo.Adder matches "Demo.Adder" or "Adder" but not "adder".
        /// </summary>
        private INode CreateNodeFromTypeName(string typeName)
        {
           foreach (var wrapper in Runtime.NodeFactory.NodeTypeWrappers)
            {
                if (wrapper.Type.FullName.Equals(typeName) || wrapper.Type.Name.Equals(typeName) || wrapper.Caption.Equals(typeName))
                {
                    return Runtime.NodeFactory.CreateNodeInstance(wrapper.Type);
                }
            }

            return null;
        }

        /// <summary>
        /// Removes a graph or node from its parent's Children, and recurse is not read. Missing
        /// items are ignored, and the root, runtimes and ports throw NotSupportedException.
        /// </summary>
        protected override void RemoveItem(string path, bool recurse)
        {
            ShellPath shellPath = new ShellPath(path);
            NavNodeType nodeType = GetNavNodeType(shellPath);

            switch (nodeType)
            {                
                case NavNodeType.Graph:
                    IGraph graph = GetGraph(shellPath);
                    if (graph != null)
                    {
                        graph.Parent.Children.Remove(graph);
                    }
                    break;

                case NavNodeType.Node:
                    INode node = GetNode(shellPath);
                    if (node != null)
                    {
                        node.Parent.Children.Remove(node);
                    }
                    break;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The root, runtimes, graphs and nodes are containers. A missing item at depths 1 to 3
        /// throws NullReferenceException rather than returning false, and ports and deeper paths
        /// are not containers.
        /// </summary>
        protected override bool IsItemContainer(string path)
        {
            ShellPath shellPath = new ShellPath(path);
            NavNodeType nodeType = GetNavNodeType(shellPath);

            switch (nodeType)
            {
                case NavNodeType.Root:
                    return true;

                case NavNodeType.Runtime:
                    IRuntime runtime = GetRuntime(shellPath);
                    if (runtime == null)
                    {
                        throw new NullReferenceException();
                    }
                    return true;

                case NavNodeType.Graph:
                    IGraph graph = GetGraph(shellPath);
                    if (graph == null)
                    {
                        throw new NullReferenceException();
                    }
                    return true;

                case NavNodeType.Node:
                    INode node = GetNode(shellPath);
                    if (node == null)
                    {
                        throw new NullReferenceException();
                    }
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Path joining and splitting are delegated to ShellPath, the same parser every other
        /// operation here uses.
        /// </summary>
        protected override string MakePath(string parent, string child)
        {
            ShellPath shellPath = new ShellPath(parent);
            return shellPath.AppendChild(child).Path;
        }

        /// <summary>
        /// root is not used, so ShellPath alone decides the parent.
        /// </summary>
        protected override string GetParentPath(string path, string root)
        {
            return new ShellPath(path).GetParentPath();
        }

        protected override string GetChildName(string path)
        {
            ShellPath shellPath = new ShellPath(path);
            return shellPath.GetChildName();
        }

        /// <summary>
        /// A drive holds a single runtime, so the name must equal its name exactly; anything else
        /// yields null.
        /// </summary>
        private IRuntime GetRuntime(string name)
        {
            if (!name.Equals(Runtime.Name))
            {
                return null;
            }
            return Runtime;
        }

        private IRuntime GetRuntime(ShellPath path)
        {
            return GetRuntime(path.ProviderPathParts[0]);
        }

        /// <summary>
        /// Each name lookup checks ContainsChildWithName before indexing, so a missing child yields
        /// null instead of reaching the indexer.
        /// </summary>
        private IGraph GetGraph(IRuntime runtime, string name)
        {
            if (!runtime.ContainsChildWithName(name))
            {
                return null;
            }
            return runtime[name];
        }

        private IGraph GetGraph(IRuntime runtime, ShellPath path)
        {
            return GetGraph(runtime, path.ProviderPathParts[1]);
        }

        /// <summary>
        /// The ShellPath overloads resolve from the top down. A graph uses part 0 for the runtime
        /// and part 1 for itself; a node adds part 2, and a port adds part 3.
        /// </summary>
        private IGraph GetGraph(ShellPath path)
        {
            return GetGraph(GetRuntime(path), path);
        }

        private INode GetNode(IGraph graph, string name)
        {
            if (!graph.ContainsChildWithName(name))
            {
                return null;
            }
            return graph[name];
        }

        private INode GetNode(IGraph graph, ShellPath path)
        {
            return GetNode(graph, path.ProviderPathParts[2]);
        }

        private INode GetNode(ShellPath path)
        {
            return GetNode(GetGraph(path), path);
        }

        private IPort GetPort(INode node, string name)
        {
            if (!node.ContainsChildWithName(name))
            {
                return null;
            }
            return node[name];
        }

        private IPort GetPort(INode node, ShellPath path)
        {
            return GetPort(node, path.ProviderPathParts[3]);
        }

        private IPort GetPort(ShellPath path)
        {
            return GetPort(GetNode(path), path);
        }

        /// <summary>
        /// Path depth alone sets the item kind: 0 parts is the drive root, 1 a runtime, 2 a graph,
        /// 3 a node and 4 a port. Anything deeper is Invalid.
        /// </summary>
        private NavNodeType GetNavNodeType(ShellPath path)
        {
            switch (path.Level)
            {
                case 0:
                    return NavNodeType.Root;

                case 1:
                    return NavNodeType.Runtime;

                case 2:
                    return NavNodeType.Graph;

                case 3:
                    return NavNodeType.Node;

                case 4:
                    return NavNodeType.Port;

                default:
                    return NavNodeType.Invalid;
            }
        }

        private enum NavNodeType
        {
            Root,
            Runtime,
            Graph,
            Node,
            Port,
            Invalid
        }

        /// <summary>
        /// Drive info that carries the runtime given to New-PSDrive, read back through
        /// RuntimeDrive.
        /// </summary>
        private class RuntimeDriveInfo : PSDriveInfo
        {
            public RuntimeDriveInfo(PSDriveInfo driveInfo, IRuntime runtime)
                : base(driveInfo)
            {
                Runtime = runtime;
            }

            public IRuntime Runtime { get; private set; }
        }

        /// <summary>
        /// Adds nothing to ProviderInfo; Start returns it so that the provider's info has this
        /// type.
        /// </summary>
        private class RuntimeProviderInfo : ProviderInfo
        {
            public RuntimeProviderInfo(ProviderInfo providerInfo)
                : base(providerInfo)
            {
            }
        }

        /// <summary>
        /// Dynamic parameters for New-PSDrive. Mandatory makes PowerShell require Runtime before
        /// NewDrive runs.
        /// </summary>
        private class NewDriveParameters
        {
            [Parameter(Mandatory = true)]
            public IRuntime Runtime { get; set; }
        }
    }
}
