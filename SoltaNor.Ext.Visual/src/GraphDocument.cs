/*
 * Presents an IGraph as an editable document: it listens to the graph's child, connection and
 * disposing events and turns them into view resizes, repaints and selection cleanup. The On*
 * methods relay editor input to the matching public events. It tracks a primary node, port or pin
 * plus a list of selected nodes, and drives rubber-band selection and port connecting through
 * Editor.Painter's animation calls (PrepareAnimation, StartAnimationStep/EndAnimationStep per
 * frame, EndAnimation). Context menu items carry a command string in their Tag, and one click
 * handler dispatches on it. Dispose detaches all graph handlers and the editor.
 */
using System;
using System.Collections.Generic;
using SoltaNor.Model;
using SoltaNor.Core;
using SoltaNor.Core.Nodes;
using System.Windows.Forms;
using System.Drawing;

namespace SoltaNor.Ext.Visual
{
	/// <summary>
	/// Klasse für ein Repäsentation eines Graphen als GUI-Objekt.
	/// </summary>
	public class GraphDocument : IGraphDocument, IDisposable
	{
		/// <summary>
		/// Subscribed to in the constructor and unsubscribed in Dispose, so the handlers must stay
		/// paired with the same methods.
		/// </summary>
		private readonly IGraph graph;
		/// <summary>
		/// Assigned only through the Editor property, which also sets the editor's back-link to
		/// this document.
		/// </summary>
		private IEditor editor;
		private bool pinVisible;
		/// <summary>
		/// Setting any of these three to non-null through its property clears the other two; the
		/// node selection methods below write selectedNode directly and skip that clearing.
		/// </summary>
		private INode selectedNode;
		private IPort selectedPort;
		private Pin selectedPin;
		/// <summary>
		/// True from BeginConnectingProcess until EndConnectingProcess.
		/// </summary>
		private bool connectingInProgress;
		/// <summary>
		/// Rubber-band corners: the start is fixed when the drag begins and the current corner
		/// follows the mouse; both are read only while selectionInProgress is true.
		/// </summary>
		private PointF selectionStartPos;
		private PointF currentSelectionPos;
		private bool selectionInProgress;

		public GraphDocument(IGraph graph)
		{
			// Handlers are attached before the visualization is linked, so graph changes from here
			// on reach this document.
			this.graph = graph;
			this.graph.ChildAdded += new EventHandler<ChildEventArgs<IGraph, INode>>(NotifyNodeAdded);
			this.graph.ChildRemoved += new EventHandler<ChildEventArgs<IGraph, INode>>(NotifyNodeRemoved);
			this.graph.ConnectionAffected += new EventHandler<ConnectionEventArgs>(NotifyConnectionAffected);
			this.graph.Disposing += new EventHandler(NotifyGraphDisposing);

			// Links the graph's visualization extension back to this document so it can reach the
			// current selection state.
			GraphVisualization gv = GetGraphVis();
			gv.GraphDocument = this;

			CoreTrace.Verbose(601, SoltaNor.Ext.Visual.Properties.Resources.GraphDocument_Initialized);
		}


		// Events:
		public event EventHandler<EditorMouseEventArgs> MouseDown;
		public event EventHandler<EditorMouseEventArgs> MouseMove;
		public event EventHandler<EditorMouseEventArgs> MouseUp;
		public event EventHandler MouseEnter;
		public event EventHandler MouseLeave;
		public event EventHandler MouseHover;
		public event EventHandler<EditorMouseEventArgs> MouseClick;
		public event EventHandler<EditorMouseEventArgs> MouseDoubleClick;
		public event EventHandler<EditorMouseEventArgs> MouseWheel;
		public event EventHandler Disposing;
		public event EventHandler<EditorDocumentEventArgs> GraphProperties;
		public event EventHandler<EditorNodeEventArgs> MouseNodeEnter;
		public event EventHandler<EditorNodeEventArgs> MouseNodeLeave;
		public event EventHandler<EditorNodeSelectionEventArgs> NodeSelect;
		public event EventHandler<EditorNodeEventArgs> NodeHelp;
		public event EventHandler<EditorNodeEventArgs> NodeProperties;
		public event EventHandler<EditorPortEventArgs> MousePortEnter;
		public event EventHandler<EditorPortEventArgs> MousePortLeave;
		public event EventHandler<EditorPortEventArgs> PortProperties;
		public event EventHandler<SubGraphEventArgs> ShowSubGraph;

		/// <summary>
		/// Each On* method raises its event with this document as sender and does nothing when no
		/// handler is attached.
		/// </summary>
		public void OnGraphProperties(EditorDocumentEventArgs e)
		{
			if(GraphProperties != null) GraphProperties(this, e);
		}

		public void OnMouseMove(EditorMouseEventArgs e)
		{
			if(MouseMove != null) MouseMove(this, e);
		}

		public void OnMouseDown(EditorMouseEventArgs e)
		{
			if(MouseDown != null) MouseDown(this, e);
		}

		public void OnMouseUp(EditorMouseEventArgs e)
		{
			if(MouseUp != null) MouseUp(this, e);
		}

		public void OnMouseEnter()
		{
			// The flag is updated before handlers run, so they already see the new state.
			IsMouseOverDocument = true;
			if(MouseEnter != null) MouseEnter(this, EventArgs.Empty);
		}

		public void OnMouseLeave()
		{
			IsMouseOverDocument = false;
			if(MouseLeave != null) MouseLeave(this, EventArgs.Empty);
		}

		public void OnMouseHover()
		{
			if(MouseHover != null) MouseHover(this, EventArgs.Empty);
		}

		public void OnMouseClick(EditorMouseEventArgs e)
		{
			if(MouseClick != null) MouseClick(this, e);
		}

		public void OnMouseDoubleClick(EditorMouseEventArgs e)
		{
			if(MouseDoubleClick != null) MouseDoubleClick(this, e);
		}

		public void OnMouseWheel(EditorMouseEventArgs e)
		{
			if(MouseWheel != null) MouseWheel(this, e);
		}

		public void OnMouseNodeEnter(EditorNodeEventArgs e)
		{
			if(MouseNodeEnter != null) MouseNodeEnter(this, e);
		}

		public void OnMouseNodeLeave(EditorNodeEventArgs e)
		{
			if(MouseNodeLeave != null) MouseNodeLeave(this, e);
		}

		public void OnNodeSelect(EditorNodeSelectionEventArgs e)
		{
			if(NodeSelect != null) NodeSelect(this, e);
		}

		public void OnNodeHelp(EditorNodeEventArgs e)
		{
			if(NodeHelp != null) NodeHelp(this, e);
		}

		public void OnNodeProperties(EditorNodeEventArgs e)
		{
			if(NodeProperties != null) NodeProperties(this, e);
		}

		public void OnMousePortEnter(EditorPortEventArgs e)
		{
			if(MousePortEnter != null) MousePortEnter(this, e);
		}

		public void OnMousePortLeave(EditorPortEventArgs e)
		{
			if(MousePortLeave != null) MousePortLeave(this, e);
		}

		public void OnPortProperties(EditorPortEventArgs e)
		{
			if(PortProperties != null) PortProperties(this, e);
		}

		public void OnShowSubGraph(SubGraphEventArgs e)
		{
			if(ShowSubGraph != null) ShowSubGraph(this, e);
		}

		/// <summary>
		/// Diese Methode gibt alle Objekte für <code>x</code> und <code>y</code> zurück.
		/// </summary>
		/// <param name="x">Die x-Koordinate </param>
		public void HitTest(float x, float y, out INode node, out IPort port, out Pin pin)
		{
			// Outputs start as null, so a miss or a null graph leaves all three null; at most one
			// output is set. Node bodies and ports are tested first, in graph.Children order, and
			// the first match returns. Pins are searched only when no node or port was hit.
			node = null;
			port = null;
			pin = null;

			if(graph == null) return;

			// Test Knoten:
			foreach(INode node2 in graph.Children)
			{
				// Nodes without a visualization are logged as warning 620 and skipped instead of
				// aborting the test.
				NodeVisualization visNode = NodeVisualization.GetFrom(node2);

				if(visNode == null)
				{
					CoreTrace.Warning(620, "HitTest für Knoten ohne Visualisierung.");
					continue;
				}

				if(visNode.IsMouseInside(x, y, false))
				{
					node = node2;
					return;
				}
				else if(visNode.IsMouseInside(x, y, true))
				{
					// The point lies in the border band but not in the body, so it is checked
					// against the node's ports; if none matches, the loop moves on to the next
					// node.
					IPort port2 = visNode.GetPortByMouse(x, y);
					if(port2 != null)
					{						
						port = port2;
						return;
					}
				}
			}

			// Test Pins:
			foreach(INode node2 in graph.Children)
			{
				// Pins are looked up only through input ports, via each port's visualization.
				foreach(InPort port2 in node2.GetChildrenByType<InPort>())
				{
					PortVisualization visPort = PortVisualization.GetFrom(port2);
					Pin pin2 = visPort.GetPinByMouse(x, y);
					if(pin2 != null)
					{
						pin = pin2;
						return;
					}
				}
			}			
		}

		// ---------------------------------

		/// <summary>
		/// Diese Methode gibt das in der Position <code>x</code> und <code>y</code> liegende Objekt
		/// zurück insofern sich an dieser Position ein Objekt befindet, ansonsten void.
		/// </summary>
		/// <param name="x">Die x-Koordinate des Mouscursors.</param>
		[Obsolete("Benutzen Sie HitTest.")]
		public INode GetNodeByMouse(float x, float y, bool border)
		{
			// Durchsucht die Knoten-Objekte nach der Position des Mouse-Cursors
			if(graph != null)
			{
				// Returns the first node in Children order whose area contains the point, with the
				// border band included when border is true.
				foreach(INode node in graph.Children)
				{
					NodeVisualization visNode = NodeVisualization.GetFrom(node);
					if(visNode.IsMouseInside(x, y, border))
						return node;
				}
			}

			return null;
		}

		/// <summary>
		/// Diese Methode gibt das in der Position <code>x</code> und <code>y</code> liegende Port-Objekt
		/// zurück insofern sich an dieser Position ein Objekt befindet, ansonsten void.
		/// </summary>
		/// <param name="x">Die x-Koordinate des Mouscursors.</param>
		[Obsolete("Benutzen Sie HitTest.")]
		public IPort GetPortByMouse(float x, float y)
		{
			// Durchsucht die Ports-Objekte der Knoten nach der Position des Mouse-Cursors
			foreach(INode node in graph.Children)
			{
				// Returns the port lookup of the first node whose border-inclusive area contains
				// the point, even if that lookup is null; later nodes are not examined.
				if(NodeVisualization.GetFrom(node).IsMouseInside(x, y, true))
				{
					return NodeVisualization.GetFrom(node).GetPortByMouse(x, y);
				}
			}

			return null;
		}

		/// <summary>
		/// Diese Methode gibt das in der Position <code>x</code> und <code>y</code> liegende Pin-Objekt
		/// zurück insofern sich an dieser Position ein Objekt befindet, ansonsten void.
		/// </summary>
		/// <param name="x">Die x-Koordinate des Mouscursors.</param>
		[Obsolete("Benutzen Sie HitTest.")]
		public Pin GetPinByMouse(float x, float y)
		{
			// Same pin search as the second half of HitTest: the first input port in node order
			// that reports a pin wins.
			foreach(INode node in graph.Children)
			{
				foreach(InPort port in node.GetChildrenByType<InPort>())
				{
					PortVisualization visPort = PortVisualization.GetFrom(port);
										
					Pin pin = visPort.GetPinByMouse(x, y);
					if(pin != null) return pin;
				}
			}

			return null;
		}
		
		#region Selection/Multiselection

		/// <summary>
		/// Maintained by OnMouseEnter and OnMouseLeave.
		/// </summary>
		public bool IsMouseOverDocument { get; private set; }

		/// <summary>
		/// Clears pin, port and node in that order; NodeSelect is raised and the node list is
		/// cleared only if a node was selected, because the SelectedNode setter ignores an
		/// unchanged value.
		/// </summary>
		public void SelectNothing()
		{
			SelectedPin = null;
			SelectedPort = null;
			SelectedNode = null;
		}

		/// <summary>
		/// All selected nodes, normally including the primary one; the Contains checks keep entries
		/// unique.
		/// </summary>
		private readonly List<INode> secondarySelectedNodes = new List<INode>();

		/// <summary>
		/// Makes the node primary by writing the field directly, so a selected port or pin stays
		/// set. Callers get a copied array in the NodeSelect event.
		/// </summary>
		public void ExtendNodeSelection(INode node)
		{
			if(node == null)
				throw new ArgumentNullException("node");
			if(!secondarySelectedNodes.Contains(node))
				secondarySelectedNodes.Add(node);
			
			selectedNode = node;			
			Repaint(false);

			OnNodeSelect(new EditorNodeSelectionEventArgs(selectedNode, secondarySelectedNodes.ToArray()));
		}

		/// <summary>
		/// The primary node changes only when none was set. Example: no primary and nodes A, B
		/// gives the list [A, B] with A primary; if C was already primary, C stays primary.
		/// </summary>
		public void ExtendNodeSelection(IEnumerable<INode> nodes)
		{
			if(nodes == null)
				throw new ArgumentNullException("nodes");

			foreach(INode node in nodes)
			{
				if(!secondarySelectedNodes.Contains(node))
					secondarySelectedNodes.Add(node);
				if(selectedNode == null)
					selectedNode = node;
			}
			
			Repaint(false);

			OnNodeSelect(new EditorNodeSelectionEventArgs(selectedNode, secondarySelectedNodes.ToArray()));
		}

		/// <summary>
		/// If the primary node is removed, the first remaining entry takes its place. Example: list
		/// [A, B, C] with B primary; reducing B gives [A, C] with A primary, and reducing both
		/// leaves null.
		/// </summary>
		public void ReduceNodeSelection(INode node)
		{
			if(node == null) 
				throw new ArgumentNullException("node");
			if(secondarySelectedNodes.Contains(node))
				secondarySelectedNodes.Remove(node);
			if(selectedNode == node)
				selectedNode = secondarySelectedNodes.Count > 0 ? secondarySelectedNodes[0] : null;
			Repaint(false);
			OnNodeSelect(new EditorNodeSelectionEventArgs(selectedNode, secondarySelectedNodes.ToArray()));
		}

		public bool IsNodeSecondarySelected(INode node)
		{
			if(node == null) throw new ArgumentNullException("node");
			return secondarySelectedNodes.Contains(node);
		}

		/// <summary>
		/// Throws when a drag is already active. Both corners start at the click point, so the
		/// first painted rectangle has zero size. The flag must be set before
		/// BuildSelectionRectangle, which throws otherwise.
		/// </summary>
		public void BeginVisualSelectionProcess(float x, float y)
		{
			if(selectionInProgress) throw new InvalidOperationException();

			currentSelectionPos = selectionStartPos = new PointF(x, y);

			Editor.Painter.PrepareAnimation();
			selectionInProgress = true;

			Editor.Painter.StartAnimationStep();
			Editor.Painter.PaintSelectionRectangle(BuildSelectionRectangle());
			Editor.Painter.EndAnimationStep();
		}		

		/// <summary>
		/// Each mouse move updates the moving corner and repaints the rectangle inside one
		/// animation step.
		/// </summary>
		public void WhileVisualSelectionProcess(float x, float y)
		{
			if(!selectionInProgress) throw new InvalidOperationException();

			currentSelectionPos = new PointF(x, y);

			Editor.Painter.StartAnimationStep();
			Editor.Painter.PaintSelectionRectangle(BuildSelectionRectangle());
			Editor.Painter.EndAnimationStep();
		}

		public void EndVisualSelectionProcess()
		{
			if(!selectionInProgress) throw new InvalidOperationException();

			// The rectangle is built before the flag is cleared, because BuildSelectionRectangle
			// throws once it is false.
			RectangleF selectionRect = BuildSelectionRectangle();
			selectionInProgress = false;

			Editor.Painter.EndAnimation();

			// finden und merken

			List<INode> newSelection = new List<INode>();

			foreach(INode node in Graph.Children)
			{
				NodeVisualization visNode = NodeVisualization.GetFrom(node);
				// Only nodes whose whole rectangle lies inside the selection are picked; partly
				// covered nodes are left out.
				if(selectionRect.Contains(visNode.Rectangle))
					newSelection.Add(node);
			}

			// An empty drag clears all selection, including port and pin.
			if(newSelection.Count == 0)
			{
				SelectNothing();
			}
			else
			{
				// The list is replaced with the hits; selectedNode is reset first so the setter
				// sees a change and raises NodeSelect. Since the new primary is already in the
				// list, the setter keeps the whole group.
				secondarySelectedNodes.Clear();
				secondarySelectedNodes.AddRange(newSelection);

				selectedNode = null;
				SelectedNode = secondarySelectedNodes[0];
			}
		}

		private RectangleF BuildSelectionRectangle()
		{
			if(!selectionInProgress) throw new InvalidOperationException();

			// Normalizes a drag in any direction. Example: start (10, 50) and current (30, 20)
			// give x0 10, y0 20, width 20, height 30.
			float x0 = Math.Min(selectionStartPos.X, currentSelectionPos.X);
			float y0 = Math.Min(selectionStartPos.Y, currentSelectionPos.Y);
			float width = Math.Max(selectionStartPos.X, currentSelectionPos.X) - x0;
			float height = Math.Max(selectionStartPos.Y, currentSelectionPos.Y) - y0;
			return new RectangleF(x0, y0, width, height);
		}
		
		#endregion
		#region Diverses

		public GraphVisualization GetGraphVis()
		{
			// 'graph' kann der Workspace sein, wenn auch der nicht im Namen des 
			// DNCore und einem Namespace-Besitzer stehen wird.
			// Die Extension-API nutzen wir, da damit der selbe Referenz-Mechanismus
			// bereits verwendet wird.
			// Hier kennt die DNVisual den Namespace ihres Besitzers.
			string gvExtName = "DNVisual:VisualGraph";

			// Returns null when the graph lacks the extension; the as-cast also yields null when
			// the extension is of another type.
			if(false == graph.IsExtensionSupported(gvExtName))
				return null;
			else
				return graph.GetExtension(gvExtName) as GraphVisualization;
		}

		public void Repaint(bool imidiate)
		{
			// Painting happens only with AutoRepaint on and an editor with a painter attached;
			// otherwise the call is silently skipped.
			if(autoRepaint)
				if (editor != null && editor.Painter != null)
				{
					editor.Painter.Paint(imidiate);
				}
		}

		public void BeginConnectingProcess(IPort p)
		{
			// Selecting the port through the property clears node and pin selection. The editor
			// must be set before this call, since its painter is used unguarded.
			SelectedPort = p;
			connectingInProgress = true;
			editor.Painter.PrepareAnimation();			
		}

		public void WhileConnectingProcess(float x, float y, IPort portUnderCursor)
		{
			editor.Painter.StartAnimationStep();

			// With no port under the cursor, or a port that cannot accept the connection, the line
			// is drawn to the cursor; only a connectable port makes it snap to that port.
			if(portUnderCursor == null)
			{
				editor.Painter.PaintConnection(selectedPort, x, y);
			}
			else
			{
				Type contentType;
				if(selectedPort.IsConnectableTo(portUnderCursor, out contentType))
				{
					editor.Painter.PaintConnection(selectedPort, portUnderCursor);
				}
				else
				{
					// Mouse-Connection durchziehen:
					editor.Painter.PaintConnection(selectedPort, x, y);
				}
			}

			editor.Painter.EndAnimationStep();			
		}

		public void EndConnectingProcess(IPort p)
		{
			InPort inPort = selectedPort as InPort;
			OutPort outPort = selectedPort as OutPort;
			InPort newInPort = p as InPort;
			OutPort newOutPort = p as OutPort;

			// A drag that starts at an input port always drops that port's existing connection,
			// even when the drop then fails. Example: dragging a connected input port into empty
			// space leaves it unconnected.
			if(inPort != null) inPort.Disconnect();

			Type contentType;
			if(p != null && selectedPort.IsConnectableTo(p, out contentType))
			{
				// A target input port gives up its old connection before the new one is made.
				if(newInPort != null && newInPort.IsConnected) newInPort.Disconnect();

				// Connects only output to input, in either drag direction; input-to-input and
				// output-to-output drops make no connection even when IsConnectableTo succeeds.
				if(newInPort != null && outPort != null) outPort.Connect(newInPort, contentType);
				else if(newOutPort != null && inPort != null) newOutPort.Connect(inPort, contentType);				
			}

			// Ends the drag in every case: the port selection is cleared and the painter animation
			// finished.
			SelectedPort = null;
			connectingInProgress = false;
			editor.Painter.EndAnimation();
		}
		#endregion

		#region  Eigenschaften 

		public IRuntime Runtime { get { return graph.Runtime; } }
		public IGraph Graph { get { return graph; } }

		/// <summary>
		/// Only concrete Editor instances get the back-link: the old one is unlinked before the
		/// field changes, then the new one is linked.
		/// </summary>
		public IEditor Editor
		{
			get { return editor; }
			set
			{
				Editor oldVisEditor = editor as Editor;
				if(oldVisEditor != null)
				{
					oldVisEditor.GraphDocument = null;
				}

				editor = value;

				Editor newVisEditor = editor as Editor;
				if(newVisEditor != null)
				{
					newVisEditor.GraphDocument = this;
				}
			}
		}

		public bool AutoRepaint
		{
			get { return autoRepaint; }
			set { autoRepaint = value; }
		}

		public bool IsPinVisible
		{
			get { return pinVisible; }
			set { pinVisible = value; }
		}

		public INode SelectedNode
		{
			get { return selectedNode; }
			set
			{
				// Assigning the current node again returns at once, with no repaint or event.
				if(value == selectedNode) return;

				selectedNode = value;
				if(selectedNode != null)
				{
					SelectedPort = null;
					SelectedPin = null;

					// Selecting a node that is already in the group keeps the multiselection; any
					// other node replaces the group with itself alone.
					if(!secondarySelectedNodes.Contains(selectedNode))
					{
						secondarySelectedNodes.Clear();
						secondarySelectedNodes.Add(selectedNode);
					}
				}
				else
				{
					// Clearing the primary node clears the whole group as well.
					secondarySelectedNodes.Clear();
				}

				Repaint(false);

				OnNodeSelect(new EditorNodeSelectionEventArgs(selectedNode, secondarySelectedNodes.ToArray()));
			}
		}
		/// <summary>
		/// Returns the list itself rather than a copy, so callers see later selection changes.
		/// </summary>
		public IEnumerable<INode> SecondarySelectedNodes { get { return secondarySelectedNodes; } }
		public int SecondarySelectedNodesCount { get { return secondarySelectedNodes.Count; } }

		public IPort SelectedPort
		{
			get { return selectedPort; }
			set
			{
				// Port and pin changes neither repaint nor raise NodeSelect.
				if(selectedPort == value) return;

				selectedPort = value;
				if(selectedPort != null)
				{
					SelectedNode = null;
					SelectedPin = null;
				}
			}
		}

		public Pin SelectedPin
		{
			get { return selectedPin; }
			set
			{
				if(selectedPin == value) return;

				selectedPin = value;
				if(selectedPin != null)
				{
					SelectedPort = null;
					SelectedNode = null;
				}
			}
		}

		public bool IsConnectingInProgress { get { return connectingInProgress; } }
		#endregion

		#region NotifyEvents

		/// <summary>
		/// Defaults to true, so repaints run until AutoRepaint is switched off.
		/// </summary>
		bool autoRepaint = true;

		private void NotifyNodeAdded(object sender, ChildEventArgs<IGraph, INode> nea)
		{
			// Sub-graph nodes get an Open handler that is forwarded as ShowSubGraph.
			if(nea.Child is NSubGraph)
			{
				NSubGraph sg = (NSubGraph)nea.Child;
				sg.Open += new EventHandler(NSubGraph_Open);
			}

			// A changed node set can change the needed view size, so the view is resized before an
			// immediate repaint.
			NotifyNodeAffected();
		}

		private void NotifyNodeRemoved(object sender, ChildEventArgs<IGraph, INode> nea)
		{
			// A removed primary node is unselected first so the selection never points at it.
			if(nea.Child == SelectedNode)
				SelectedNode = null;

			if(nea.Child is NSubGraph)
			{
				NSubGraph sg = (NSubGraph)nea.Child;
				// A new delegate with the same target and method removes the one added in
				// NotifyNodeAdded.
				sg.Open -= new EventHandler(NSubGraph_Open);
			}

			NotifyNodeAffected();
		}

		private void NSubGraph_Open(object sender, EventArgs e)
		{
			OnShowSubGraph(new SubGraphEventArgs((NSubGraph)sender));
		}

		private void NotifyNodeAffected()
		{
			if(editor != null)
			{
				editor.ResizeView();
			}
			Repaint(true);
		}

		private void NotifyConnectionAffected(object sender, ConnectionEventArgs cea)
		{
			// Connection changes only need a deferred repaint; the view size is left as it is.
			Repaint(false);
		}

		private void NotifyContextMenuItemClick(object sender, EventArgs e)
		{
			ToolStripMenuItem mi = (ToolStripMenuItem)sender;
			// Node commands act on selectedNode and pin commands on selectedPin at click time. Any
			// tag without its own case comes from the node's Commands and goes to OnCommand.
			switch((string)mi.Tag)
			{
				default:
					selectedNode.OnCommand((string)mi.Tag);
					break;
				case "help_node":					
					OnNodeHelp(new EditorNodeEventArgs(selectedNode));
					break;
				case "lock_node":
					NodeVisualization visNode = NodeVisualization.GetFrom(selectedNode);
					visNode.IsMovable = false;
					editor.Painter.PaintNode(visNode);
					break;
				case "free_node":
					visNode = NodeVisualization.GetFrom(selectedNode);
					visNode.IsMovable = true;
					editor.Painter.PaintNode(visNode);
					break;
				case "delete_node":
					// wegen der Quell-/Ziel-Suche...
					INode n = selectedNode;
					ReduceNodeSelection(n);
					
					graph.Children.Remove(n);
					n.Dispose();
					break;
				case "isolate_node":
					selectedNode.Isolate();
					break;

				case "relInPort_pin":
					selectedPin.PositionMode = PinPositionMode.INPORT;
					// The pin field is cleared directly, so no port or node selection is touched
					// and no event is raised.
					selectedPin = null;
					break;
				case "relOutPort_pin":
					selectedPin.PositionMode = PinPositionMode.OUTPORT;
					selectedPin = null;
					break;
				case "absolute_pin":
					selectedPin.PositionMode = PinPositionMode.ABSOLUTE;
					selectedPin = null;
					break;
				case "delete_pin":
					selectedPin.InPortVisualization.RemovePin(selectedPin);
					selectedPin = null;
					Repaint(false);
					break;
			}
		}

		#endregion
		#region ContextMenu

		/// <summary>
		/// The menu is built for n, but its commands act on whatever node is selected when an item
		/// is clicked.
		/// </summary>
		private ContextMenuStrip CreateNodeContextMenu(INode n)
		{
			ContextMenuStrip menu = new ContextMenuStrip();

			menu.Items.Add(CreateContextMenuItem("&Hilfe für diesen Knoten", "help_node"));
			menu.Items.Add(new ToolStripSeparator());

			menu.Items.Add(CreateContextMenuItem("&Isolieren", "isolate_node"));
			NodeVisualization visNode = NodeVisualization.GetFrom(n);
			// Only one of freeze or release is offered, depending on the node's current
			// movability.
			if(visNode.IsMovable)
				menu.Items.Add(CreateContextMenuItem("Ein&frieren", "lock_node"));
			else
				menu.Items.Add(CreateContextMenuItem("Freigeben", "free_node"));
			if(visNode.Deletable)
				menu.Items.Add(CreateContextMenuItem("&Löschen", "delete_node"));

			IDictionary<string, string> commands = n.Commands;
			
			// Node-specific commands use the value as caption and the key as command tag.
			if(commands.Count > 0)
			{
				menu.Items.Add(new ToolStripSeparator());

				foreach(KeyValuePair<string, string> kvp in commands)
				{
					menu.Items.Add(CreateContextMenuItem(kvp.Value, kvp.Key));
				}
			}

			return menu;
		}

		private ContextMenuStrip CreatePinContextMenu(Pin p)
		{
			ContextMenuStrip menu = new ContextMenuStrip();

			// Offers the two position modes other than the current one, followed by delete.
			switch(p.PositionMode)
			{
				case PinPositionMode.ABSOLUTE:
					menu.Items.Add(CreateContextMenuItem("An &Eingang binden", "relInPort_pin"));
					menu.Items.Add(CreateContextMenuItem("An &Ausgang binden", "relOutPort_pin"));
					break;
				case PinPositionMode.INPORT:
					menu.Items.Add(CreateContextMenuItem("&Fixieren", "absolute_pin"));
					menu.Items.Add(CreateContextMenuItem("An &Ausgang binden", "relOutPort_pin"));
					break;
				case PinPositionMode.OUTPORT:
					menu.Items.Add(CreateContextMenuItem("&Fixieren", "absolute_pin"));
					menu.Items.Add(CreateContextMenuItem("An &Eingang binden", "relInPort_pin"));
					break;
			}
			menu.Items.Add(new ToolStripSeparator());

			menu.Items.Add(CreateContextMenuItem("&Löschen", "delete_pin"));			

			return menu;
		}

		/// <summary>
		/// Every item routes to NotifyContextMenuItemClick, which reads the command back from Tag.
		/// </summary>
		private ToolStripMenuItem CreateContextMenuItem(string caption, string command)
		{
			ToolStripMenuItem menuItem = new ToolStripMenuItem(caption);
			menuItem.Tag = command;
			menuItem.Click += new EventHandler(NotifyContextMenuItemClick);
			return menuItem;
		}

		#endregion

		#region IDisposable Members

		bool disposed = false;

		public virtual void Dispose()
		{
			// Dispose can be reached from the graph's Disposing event and direct calls; the flag
			// makes it run only once.
			if(disposed) return;
			disposed = true;

			// The graph handlers go first, so events raised during the steps below no longer reach
			// this document.
			this.graph.ChildAdded -= new EventHandler<ChildEventArgs<IGraph, INode>>(NotifyNodeAdded);
			this.graph.ChildRemoved -= new EventHandler<ChildEventArgs<IGraph, INode>>(NotifyNodeRemoved);
			this.graph.ConnectionAffected -= new EventHandler<ConnectionEventArgs>(NotifyConnectionAffected);
			this.graph.Disposing -= new EventHandler(NotifyGraphDisposing);

			// Subscribers are told before the selection is cleared and the editor detached, so
			// they still see the old state.
			if(Disposing != null) Disposing(this, EventArgs.Empty);

			SelectNothing();

			this.Editor = null;
		}

		private void NotifyGraphDisposing(object sender, EventArgs e)
		{
			// Disposing the graph disposes this document too.
			Dispose();
		}

		#endregion
	}
}
