/*
 * Static handlers for editor commands, wired to menus, toolbars and controls through the (sender,
 * EventArgs) event signature. Each handler first resolves its target from the event arguments or
 * from the sender's Tag, using GetDocWrapper, GetNodeWrapper, GetPortWrapper or GetTypedTag. If
 * nothing is found it returns without acting; otherwise it acts on the document, the node set, a
 * port or a pin. Node and port resolution goes through the static TargetCore, so TargetCore must
 * be assigned before those handlers fire. Copy and paste share a SerializedNodeSet on the
 * clipboard, and grouping turns a selection into a saved module that an NSubGraph node then
 * replaces.
 */
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Model;
using SoltaNor.WinApp.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SoltaNor.Core.Nodes;

namespace SoltaNor.WinApp.Tools
{
    internal class Actions
    {
        /// <summary>
        /// Carries the document a command acts on. It can be stored as a control's Tag so that
        /// GetDocWrapper returns it as it is.
        /// </summary>
        internal class DocWrapper
        {
            public readonly IGraphDocument Doc;

            public DocWrapper(IGraphDocument doc)
            {
                Doc = doc;
            }
        }

        /// <summary>
        /// A primary node plus the set of nodes a command acts on. The primary node is the
        /// reference for the align handlers, while the loops in the other handlers cover the whole
        /// set.
        /// </summary>
        internal class NodeWrapper : DocWrapper, IEnumerable<INode>
        {
            public readonly INode Node;
            public readonly IEnumerable<INode> Nodeset;
            /// <summary>
            /// Always null from the shorter constructor and from GetNodeWrapper, so a non-null code
            /// reaches NodeCommandHandler only through a wrapper placed in a sender's Tag.
            /// </summary>
            public readonly string CmdCode;

            public NodeWrapper(IGraphDocument doc, INode node, IEnumerable<INode> nodeset)
                : base(doc)
            {
                Node = node;
                Nodeset = nodeset;
                CmdCode = null;
            }

            public NodeWrapper(IGraphDocument doc, INode node, IEnumerable<INode> nodeset, string cmdCode)
                : base(doc)
            {
                Node = node;
                Nodeset = nodeset;
                CmdCode = cmdCode;
            }

            /// <summary>
            /// Builds a new list on each call, giving the caller a snapshot of the current contents
            /// of Nodeset.
            /// </summary>
            public IList<INode> ToList()
            {
                return new List<INode>(Nodeset);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// Enumerates a fresh copy, so a loop that removes nodes from their graph is not
            /// affected by changes to the sequence that backs Nodeset.
            /// </summary>
            public IEnumerator<INode> GetEnumerator()
            {
                return ToList().GetEnumerator();
            }
        }

        internal class PortWrapper : DocWrapper
        {
            public readonly IPort Port;

            public PortWrapper(IGraphDocument doc, IPort port)
                : base(doc)
            {
                Port = port;
            }
        }

        internal class PinWrapper : DocWrapper
        {
            public readonly Pin Pin;

            public PinWrapper(IGraphDocument doc, Pin pin)
                : base(doc)
            {
                Pin = pin;
            }
        }

        /// <summary>
        /// Lets code invoke a handler directly with a tag, without a control or menu item as
        /// sender.
        /// </summary>
        internal class ActionSender
        {
            private readonly object tag;

            public ActionSender(object tag)
            {
                this.tag = tag;
            }

            public object Tag
            {
                get { return tag; }
            }
        }

        internal static IAssetContainer AssetContainer { get; set; }
        /// <summary>
        /// Maps a graph to its open document, hosts the sub-graph dialog, creates documents and
        /// provides the node factory; GetNodeWrapper and GetPortWrapper read it.
        /// </summary>
        internal static GUICore TargetCore;

        /// <summary>
        /// Clipboard format key shared by NodeCopyHandler and NodePasteHandler.
        /// </summary>
        public const string CLIPBOARD_NODESET_ID = "SoltaNors.NodeSet";

        /// <summary>
        /// Checks the sender kinds in this order and returns the first matching Tag cast with "as".
        /// The result is null for an unknown sender or for a tag of another type, e.g. a PinWrapper
        /// tag requested as NodeWrapper.
        /// </summary>
        public static T GetTypedTag<T>(object sender) where T : class
        {
            if (sender is ActionSender) 
                return (sender as ActionSender).Tag as T;
            if (sender is Control) 
                return (sender as Control).Tag as T;
            if (sender is ToolStripItem) 
                return (sender as ToolStripItem).Tag as T;
            if (sender is ToolBarButton) 
                return (sender as ToolBarButton).Tag as T;
            if (sender is Menu) 
                return (sender as Menu).Tag as T;
            return null;
        }

        /// <summary>
        /// Document event arguments take priority. Otherwise any DocWrapper tag is returned
        /// unchanged, including a NodeWrapper or PortWrapper, since both derive from it. Warning
        /// 750 is logged when neither source yields a document.
        /// </summary>
        public static DocWrapper GetDocWrapper(object sender, EventArgs e)
        {
            IGraphDocument doc = null;
            if (e is EditorDocumentEventArgs)
            {
                var de = (EditorDocumentEventArgs)e;
                doc = de.Document;
            }
            else
            {
                var r = GetTypedTag<DocWrapper>(sender);
                if (r != null) 
                    return r;
            }

            // Also reached when the document event arguments carry a null Document.
            if (doc == null)
            {
                CoreTrace.Warning(750, Resources.Actions_GetDocWrapper_NoDocumentReferenceFound);
                return null;
            }

            return new DocWrapper(doc);
        }

        /// <summary>
        /// Three kinds of node event arguments are accepted, and only the selection kind supplies a
        /// node set. A NodeWrapper tag is returned as stored, CmdCode included. The node must
        /// belong to a graph so that its document can be found.
        /// </summary>
        public static NodeWrapper GetNodeWrapper(object sender, EventArgs e)
        {
            INode node = null;
            IEnumerable<INode> nodeset = null;
            if (e is NodeEventArgs)
            {
                var ne = (NodeEventArgs)e;
                node = ne.Node;
            }
            else
            if (e is EditorNodeEventArgs)
            {
                var ne = (EditorNodeEventArgs)e;
                node = ne.Node;
            }
            else
            if (e is EditorNodeSelectionEventArgs)
            {
                var ne = (EditorNodeSelectionEventArgs)e;
                node = ne.Node;
                nodeset = ne.NodeSet;
            }
            else
            {
                var r = GetTypedTag<NodeWrapper>(sender);
                if (r != null) 
                    return r;
            }

            if (node == null)
            {
                CoreTrace.Warning(751, Resources.Actions_GetNodeWrapper_NoNodeReferenceFound);
                return null;
            }

            IGraphDocument doc;
            // A node already removed from its graph has no Graph, which logs warning 752 instead
            // of creating a wrapper.
            if (node.Graph != null)
                doc = TargetCore.GetDocumentByGraph(node.Graph);
            else
            {
                CoreTrace.Warning(752, Resources.Actions_GetNodeWrapper_NodeHasNoParentGraph);
                return null;
            }

            // A single node becomes a set of one, so handlers that iterate the wrapper treat
            // single and multiple selection alike.
            if (nodeset == null) 
                nodeset = new[] { node };

            return new NodeWrapper(doc, node, nodeset);
        }

        /// <summary>
        /// Same resolution pattern as GetNodeWrapper. The port must hang on a node that is inside a
        /// graph, otherwise warning 754 is logged.
        /// </summary>
        public static PortWrapper GetPortWrapper(object sender, EventArgs e)
        {
            IPort port = null;
            if (e is EditorPortEventArgs)
            {
                var pe = (EditorPortEventArgs)e;
                port = pe.Port;
            }
            else
            {
                var r = GetTypedTag<PortWrapper>(sender);
                if (r != null) 
                    return r;
            }

            if (port == null)
            {
                CoreTrace.Warning(753, Resources.Actions_GetPortWrapper_NoPortReferenceFound);
                return null;
            }

            IGraphDocument doc;
            if (port.Node != null && port.Node.Graph != null)
                doc = TargetCore.GetDocumentByGraph(port.Node.Graph);
            else
            {
                CoreTrace.Warning(754, Resources.Actions_GetPortWrapper_PortHasNoParentGraph);
                return null;
            }

            return new PortWrapper(doc, port);
        }

        public static void GraphPropertiesHandler(object sender, EventArgs e)
        {
            var dw = GetDocWrapper(sender, e);
            if (dw == null) 
                return;
            dw.Doc.OnGraphProperties(new EditorDocumentEventArgs(dw.Doc));
        }

        /// <summary>
        /// Rebuilds nodes from the clipboard into the current graph and selects only the pasted
        /// nodes.
        /// </summary>
        public static void NodePasteHandler(object sender, EventArgs e)
        {
            var dw = GetDocWrapper(sender, e);
            if (dw == null)
                return;

            // Returns quietly when the clipboard holds no node set in this format.
            if (!Clipboard.ContainsData(CLIPBOARD_NODESET_ID))
                return;

            // Data stored under the key but of another type turns into null here and ends the
            // paste.
            var snset = Clipboard.GetData(CLIPBOARD_NODESET_ID) as SerializedNodeSet;
            if (snset == null) 
                return;

            // Instance Nodes
            var graph = dw.Doc.Graph;
            var nodeset = snset.Instantiate(graph, false);

            // The selection is cleared first, so the copies end up as the only selected nodes.
            dw.Doc.SelectNothing();
            dw.Doc.ExtendNodeSelection(nodeset);
        }

        public static void GraphSelectAllHandler(object sender, EventArgs e)
        {
            var dw = GetDocWrapper(sender, e);
            if (dw == null)
                return;
            dw.Doc.SelectNothing();
            // The selection is replaced with every direct child of the document's graph.
            dw.Doc.ExtendNodeSelection(dw.Doc.Graph.Children);
        }

        public static void NodeHelpHandler(object sender, EventArgs e)
        {
            var nw = GetNodeWrapper(sender, e);
            if (nw == null)
                return;

            nw.Doc.OnNodeHelp(new EditorNodeEventArgs(nw.Node));
        }

        public static void NodeCommandHandler(object sender, EventArgs e)
        {
            var nw = GetNodeWrapper(sender, e);
            if (nw == null)
                return;

            // Passes the wrapper's command code, which is null unless the wrapper came from a
            // sender's Tag.
            nw.Node.OnCommand(nw.CmdCode);
        }

        public static void NodeIsolateHandler(object sender, EventArgs e)
        {
            var nw = GetNodeWrapper(sender, e);
            if (nw == null) 
                return;
            nw.Node.Isolate();
        }

        public static void NodeSwitchMoveableHandler(object sender, EventArgs e)
        {
            var nw = GetNodeWrapper(sender, e);
            if (nw == null) 
                return;

            var nv = NodeVisualization.GetFrom(nw.Node);
            // Toggles the flag, so invoking the handler twice restores the original state.
            nv.IsMovable = !nv.IsMovable;
        }

        /// <summary>
        /// Both steps resolve the same sender and event arguments, so they act on the same nodes.
        /// Copy has to run first, because delete disposes the nodes.
        /// </summary>
        public static void NodeCutHandler(object sender, EventArgs e)
        {
            var nw = GetNodeWrapper(sender, e);
            if (nw == null)
                return;

            NodeCopyHandler(sender, e);
            NodeDeleteHandler(sender, e);
        }

        public static void NodeCopyHandler(object sender, EventArgs e)
        {
            var nw = GetNodeWrapper(sender, e);
            if (nw == null)
                return;

            // Keeps an in-port connection only when the out-port feeding it belongs to a copied
            // node. Copying A and B with links A→B and C→B keeps A→B and drops C→B.
            var snset = new SerializedNodeSet(nw.Nodeset, (ip) =>
            {
                return ip.IsConnected && nw.Nodeset.Contains(ip.ConnectedOutPort.Node);
            });

            var data = new DataObject(CLIPBOARD_NODESET_ID, snset);
            // Passing true keeps the data on the clipboard after the application exits.
            Clipboard.SetDataObject(data, true);
        }

        public static void NodeDeleteHandler(object sender, EventArgs e)
        {
            var nw = GetNodeWrapper(sender, e);
            if (nw == null)
                return;

            foreach(var n in nw)
            {
                // Each node is detached from its own parent graph before it is disposed.
                n.Graph.Children.Remove(n);
                n.Dispose();
            }
        }

        /// <summary>
        /// Moves two or more nodes into a new module document, saves it, and replaces them with one
        /// NSubGraph node rewired to the outside connections. If the dialog or the save is
        /// cancelled, the original graph stays unchanged.
        /// </summary>
        public static void NodeGroupToSubGraphHandler(object sender, EventArgs e)
        {
            var nw = GetNodeWrapper(sender, e);
            if (nw == null)
                return;

            var nodelist = nw.ToList();
            if (nodelist.Count <= 1)
                return;

            // Collect graph edge-ports

            var outPorts = nodelist.SelectMany(n => n.GetChildrenByType<OutPort>());
            // These are deferred queries, so they are evaluated again on each Contains call. The
            // external in-ports and out-ports that follow are keyed by (parent node name, port
            // name), and ToDictionary throws if two grouped nodes share a name and a port name.
            // Each value begins with a null super name plus the outside out-port, or the outside
            // in-ports.
            var inPorts = nodelist.SelectMany(n => n.GetChildrenByType<InPort>());

            // Find external respected inports
            var inPortsExternal = nodelist
                .SelectMany(n => n.GetChildrenByType<InPort>(), (n, iP) => new { n, iP })
                .Where(c => c.iP.IsConnected && !outPorts.Contains(c.iP.ConnectedOutPort))
                .Select(c => c.iP);

            // Store data
            var inputPorts = inPortsExternal.ToDictionary(
                iP => Tuple.Create(iP.Parent.Name, iP.Name),
                iP => Tuple.Create<string, OutPort>(null, iP.ConnectedOutPort));

            // Find external respected outports
            var outPortsInternal = nodelist
                .SelectMany(n => n.GetChildrenByType<OutPort>(), (n, oP) => new { n, oP })
                .Where(c => c.oP.ConnectedPorts.Any(iP => !inPorts.Contains(iP)))
                .Select(c => c.oP);


            // Store data
            var outputPorts = outPortsInternal.ToDictionary(
                oP => Tuple.Create(oP.Parent.Name, oP.Name),
                oP => Tuple.Create<string, InPort[]>(null, oP.ConnectedPorts.Where(iP => !inPorts.Contains(iP)).ToArray()));

            // Ok, that all was easy....
            // From this point on we have to go step by step through the grouping rugby...

            var originX = float.MaxValue;
            // The origin is the smallest position in the group. For nodes at (100,40) and
            // (250,90), the origin is (100,40), the copies move to (16,16) and (166,66), and the
            // average (175,65) places the sub-graph node.
            var originY = float.MaxValue;
            {
                // Find the origin and the center of the grouped nodes to place the sub-graph module
                var positions = nodelist.Select(NodeVisualization.GetFrom).ToList();
                foreach (var pos in positions)
                {
                    originX = Math.Min(originX, pos.PosX);
                    originY = Math.Min(originY, pos.PosY);
                }

                var posSumX = positions.Sum(v => v.PosX);
                var posSumY = positions.Sum(v => v.PosY);
                // This averages the nodes' stored positions, not the centers of their rectangles.
                var centX = posSumX / nodelist.Count();
                var centY = posSumY / nodelist.Count();
            
                // Grab port names for the new module's scheme editing
                var inPName = inPortsExternal.Select(iP => new SuperPortCreationDefinition(iP.Parent.TypeCaption, iP.Parent.Name, iP.Name)).ToList();
                // After the dialog, the code reads SuperPortName and SuperSortIndex back from
                // these definition objects.
                var outPName = outPortsInternal.Select(oP => new SuperPortCreationDefinition(oP.Parent.TypeCaption, oP.Parent.Name, oP.Name)).ToList();
            
                // Get sub-graph creation details
                var frm = new SubGraphCreationForm() 
                { 
                    GraphName = Resources.Unknown, 
                    GraphDescription = Resources.NoDescription,
                    InPortDefinitions = inPName, OutPortDefinitions = outPName };
                // A cancel returns before anything is created or removed; any other result
                // continues.
                if (frm.ShowDialog(TargetCore.GuiHost) == DialogResult.Cancel)
                    return;

                // Updated stored data with user edited port-names
                
                foreach (var p in inPName)
                {
                    var tp = Tuple.Create(p.ParentNodeName, p.PortName);
                    var bp = inputPorts[tp];
                    // Keeps the outside connection and replaces the null placeholder with the
                    // super name edited in the dialog.
                    inputPorts[tp] = Tuple.Create(p.SuperPortName, bp.Item2);
                }
                foreach (var p in outPName)
                {
                    var tp = Tuple.Create(p.ParentNodeName, p.PortName);
                    var bp = outputPorts[tp];
                    outputPorts[tp] = Tuple.Create(p.SuperPortName, bp.Item2);
                }

                // Serialize nodes for the new sub-graph-document (after editing of port-names!)
                // Predicate: Keep connection, if connected in-port leads to out-port of this node
                var srn = new SerializedNodeSet(nodelist, (ip) => (ip.IsConnected && outPorts.Contains(ip.ConnectedOutPort)));

                // Create document for the new sub-graph module

                Document doc = TargetCore.NewDocument();
                doc.Graph.Name = frm.GraphName;
                doc.Graph.Description = frm.GraphDescription;

                // Repainting is switched off while nodes are instantiated and moved, then switched
                // back on with a full repaint further down.
                doc.AutoRepaint = false;
                // Only connections whose out-port lies inside the group are serialized, so
                // internal wiring is copied and outside links are left out. The outside links are
                // restored later through the super ports.
                var nset = srn.Instantiate(doc.Graph, false);

                foreach (var p in nset.Select(NodeVisualization.GetFrom))
                {
                    p.PosX = p.PosX - originX + 16;
                    p.PosY = p.PosY - originY + 16;
                }

                // Stamp super port infos
                foreach (var p in inPName)
                {
                    // The copy is found by node name and port name, which relies on instantiated
                    // nodes keeping the names they had in the original graph.
                    var iP = doc.Graph[p.ParentNodeName][p.PortName];
                    iP.IsSuperPort = true;
                    iP.SuperName = p.SuperPortName;
                    iP.SuperSortIndex = p.SuperSortIndex;
                }
                foreach (var p in outPName)
                {
                    var oP = doc.Graph[p.ParentNodeName][p.PortName];
                    oP.IsSuperPort = true;
                    oP.SuperName = p.SuperPortName;
                    oP.SuperSortIndex = p.SuperSortIndex;
                }

                // Note, yes we could generate the scheme files, but we don't know
                // which assets might be packed appropriate (see createform)

                // Save changes and opened document of module
                doc.AutoRepaint = true;
                doc.Repaint(true);


                string modFile = null;

                // If SaveAs returns false, modFile stays null and the method ends. The new
                // document then stays open and the original nodes stay in place.
                if (doc.SaveAs(ProjectKind.WorkspaceModule))
                {
                    modFile = doc.FileName;
                    doc.CloseView();
                }

                // If something went wrong, not going on...
                if (modFile == null)
                    return;

                // Remove nodes from current document
                foreach (var n in nodelist)
                    n.Graph.Children.Remove(n);

                // Instantiate sub-graph node...
                var subNode = (NSubGraph)TargetCore.Runtime.NodeFactory.CreateNodeInstance(typeof(NSubGraph));
                // The grouped nodes were only removed from the original graph, not disposed,
                // before this node is added in their place.
                nw.Doc.Graph.Children.Add(subNode);
            
                // Position the node as created grouping
                var pSubNode = NodeVisualization.GetFrom(subNode);
                pSubNode.PosX = centX;
                pSubNode.PosY = centY;

                // Assign module
                subNode.ModuleFile = modFile;

                // Connect input ports

                foreach (var d2p in inputPorts)
                {
                    // The port is looked up by the super name chosen in the dialog, after
                    // ModuleFile has been set above.
                    var iP = subNode[d2p.Value.Item1];
                    var oP = d2p.Value.Item2;

                    // The result of TryConnect is ignored, so a connection that fails leaves that
                    // port unconnected.
                    iP.TryConnect(oP);
                }

                // Connect output ports

                foreach (var d2p in outputPorts)
                {
                    var oP = subNode[d2p.Value.Item1];
                    var iPs = d2p.Value.Item2;

                    // Every outside in-port that was fed by the grouped out-port is now fed by the
                    // sub-graph's port of the same super name.
                    foreach (var iP in iPs)
                        oP.TryConnect(iP);
                }

            }
        }

        /// <summary>
        /// The primary node's X is the reference, and every node in the set, the primary included,
        /// is moved to it.
        /// </summary>
        public static void NodeAlignLeft(object sender, EventArgs e)
        {
            var nw = GetNodeWrapper(sender, e);
            if (nw == null)
                return;

            var target = NodeVisualization.GetFrom(nw.Node).PosX;
            foreach (var n in nw)
            {
                NodeVisualization.GetFrom(n).PosX = target;
            }

            nw.Doc.Repaint(true);
        }

        /// <summary>
        /// Right edges are aligned. A reference at X=100 with Width=80 gives a target of 180, so a
        /// node 50 wide gets PosX 130.
        /// </summary>
        public static void NodeAlignRight(object sender, EventArgs e)
        {
            var nw = GetNodeWrapper(sender, e);
            if (nw == null)
                return;

            var tv = NodeVisualization.GetFrom(nw.Node);
            var tr = tv.Rectangle;
            var target = tr.X + tr.Width;
            foreach (var n in nw)
            {
                NodeVisualization v = NodeVisualization.GetFrom(n);
                var rect = v.Rectangle;
                v.PosX = target - rect.Width;
            }

            nw.Doc.Repaint(true);
        }

        /// <summary>
        /// Same as NodeAlignLeft, but along Y.
        /// </summary>
        public static void NodeAlignTop(object sender, EventArgs e)
        {
            var nw = GetNodeWrapper(sender, e);
            if (nw == null)
                return;

            var target = NodeVisualization.GetFrom(nw.Node).PosY;
            foreach (var n in nw)
                NodeVisualization.GetFrom(n).PosY = target;

            nw.Doc.Repaint(true);
        }

        /// <summary>
        /// Bottom edges are aligned. A reference at Y=40 with Height=60 gives a target of 100, so a
        /// node 30 high gets PosY 70.
        /// </summary>
        public static void NodeAlignBottom(object sender, EventArgs e)
        {
            var nw = GetNodeWrapper(sender, e);
            if (nw == null)
                return;

            var tv = NodeVisualization.GetFrom(nw.Node);
            var tr = tv.Rectangle;
            var target = tr.Y + tr.Height;
            foreach (var n in nw)
            {
                NodeVisualization v = NodeVisualization.GetFrom(n);
                var rect = v.Rectangle;
                v.PosY = target - rect.Height;
            }

            nw.Doc.Repaint(true);
        }

        /// <summary>
        /// Horizontal centers are aligned. A reference at X=100 with Width=80 gives a center of
        /// 140, so a node 40 wide gets PosX 120.
        /// </summary>
        public static void NodeAlignCenteredHorizontal(object sender, EventArgs e)
        {
            var nw = GetNodeWrapper(sender, e);
            if (nw == null)
                return;

            var tv = NodeVisualization.GetFrom(nw.Node);
            var tr = tv.Rectangle;
            var target = tr.X + tr.Width / 2;
            foreach (var n in nw)
            {
                NodeVisualization v = NodeVisualization.GetFrom(n);
                var rect = v.Rectangle;
                v.PosX = target - rect.Width / 2;
            }
            
            nw.Doc.Repaint(true);
        }

        /// <summary>
        /// Vertical centers are aligned by the same calculation as NodeAlignCenteredHorizontal,
        /// using Y and Height.
        /// </summary>
        public static void NodeAlignCenteredVertical(object sender, EventArgs e)
        {
            var nw = GetNodeWrapper(sender, e);
            if (nw == null)
                return;

            var tv = NodeVisualization.GetFrom(nw.Node);
            var tr = tv.Rectangle;
            var target = tr.Y + tr.Height / 2;
            foreach (var n in nw)
            {
                NodeVisualization v = NodeVisualization.GetFrom(n);
                var rect = v.Rectangle;
                v.PosY = target - rect.Height / 2;
            }

            nw.Doc.Repaint(true);   
        }

        public static void NodePropertiesHandler(object sender, EventArgs e)
        {
            var nw = GetNodeWrapper(sender, e);
            if (nw == null)
                return;

            nw.Doc.OnNodeProperties(new EditorNodeEventArgs(nw.Node));
        }

        public static void NodeViewPortHandler(object sender, EventArgs e)
        {
            // The tag here is the extension itself rather than a wrapper, and each call flips its
            // visibility.
            var vp = GetTypedTag<ViewPortExtension>(sender);
            if (vp == null)
                return;

            vp.Visible = !vp.Visible;
        }

        /// <summary>
        /// Each of the four move handlers shifts every node in the set by 8 units; moving up
        /// subtracts from Y and moving down adds to it.
        /// </summary>
        public static void NodeMoveRightHandler(object sender, EventArgs e)
        {
            var nw = GetNodeWrapper(sender, e);
            if (nw == null)
                return;

            foreach (var n in nw)
                NodeVisualization.GetFrom(n).PosX += 8f;

            nw.Doc.Repaint(true);
        }

        public static void NodeMoveLeftHandler(object sender, EventArgs e)
        {
            var nw = GetNodeWrapper(sender, e);
            if (nw == null)
                return;

            foreach (var n in nw)
                NodeVisualization.GetFrom(n).PosX -= 8f;

            nw.Doc.Repaint(true);
        }

        public static void NodeMoveUpHandler(object sender, EventArgs e)
        {
            var nw = GetNodeWrapper(sender, e);
            if (nw == null)
                return;

            foreach (var n in nw)
                NodeVisualization.GetFrom(n).PosY -= 8f;

            nw.Doc.Repaint(true);
        }

        public static void NodeMoveDownHandler(object sender, EventArgs e)
        {
            var nw = GetNodeWrapper(sender, e);
            if (nw == null)
                return;

            foreach (var n in nw)
                NodeVisualization.GetFrom(n).PosY += 8f;

            nw.Doc.Repaint(true);
        }

        /// <summary>
        /// An in-port drops its single connection, and an out-port drops all of its connections. A
        /// port of any other type is left unchanged.
        /// </summary>
        public static void PortDisconnectHandler(object sender, EventArgs e)
        {
            var pw = GetPortWrapper(sender, e);
            if (pw == null)
                return;

            var iP = pw.Port as InPort;
            if (iP != null)
            {
                iP.Disconnect();
                return;
            }

            var oP = pw.Port as OutPort;
            if (oP != null) 
                oP.DisconnectAll();
        }

        public static void PortPropertiesHandler(object sender, EventArgs e)
        {
            var pw = GetPortWrapper(sender, e);
            if (pw == null)
                return;

            pw.Doc.OnPortProperties(new EditorPortEventArgs(pw.Port));
        }

        /// <summary>
        /// The pin handlers read only the sender's Tag and ignore the event arguments.
        /// </summary>
        public static void PinBindToInPortHandler(object sender, EventArgs e)
        {
            var pw = GetTypedTag<PinWrapper>(sender);
            if (pw == null)
                return;

            pw.Pin.PositionMode = PinPositionMode.INPORT;
            pw.Doc.Repaint(false);
        }

        public static void PinBindToOutPortHandler(object sender, EventArgs e)
        {
            var pw = GetTypedTag<PinWrapper>(sender);
            if (pw == null)
                return;

            pw.Pin.PositionMode = PinPositionMode.OUTPORT;
            pw.Doc.Repaint(false);
        }

        public static void PinUnbindHandler(object sender, EventArgs e)
        {
            var pw = GetTypedTag<PinWrapper>(sender);
            if (pw == null)
                return;

            pw.Pin.PositionMode = PinPositionMode.ABSOLUTE;
            pw.Doc.Repaint(false);
        }

        /// <summary>
        /// The pin is removed through the in-port visualization that holds it.
        /// </summary>
        public static void PinDeleteHandler(object sender, EventArgs e)
        {
            var pw = GetTypedTag<PinWrapper>(sender);
            if (pw == null)
                return;

            pw.Pin.InPortVisualization.RemovePin(pw.Pin);
            pw.Doc.Repaint(false);
        }
    }
}
