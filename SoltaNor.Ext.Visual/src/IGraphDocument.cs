using System;
using System.Collections.Generic;
using SoltaNor.Core;

namespace SoltaNor.Ext.Visual {

  /// <summary>
  /// Dies ist die einzige Schnittstelle, ueber welche ein
  /// GraphEditor mit einem Tree kommuniziert.
  /// Diese Implementation ist dafuer gedacht visualisierte Graphen im Editor anzeigen /
  /// editierbar anzuzeigen. Auf Nodeseite gibt es dafuer die Extension-Implementation
  /// "NodeVisualization".
  /// </summary>
  public interface IGraphDocument : IDisposable {


    #region Externe Events, die der Container an die Umgebung abgibt

    #region Basic mouse events
    /// <summary>
    /// Occurrs when the mouse was moved.
    /// </summary>
    event EventHandler<EditorMouseEventArgs> MouseMove;

    /// <summary>
    /// Occurs when a mouse button was pressed.
    /// </summary>
    event EventHandler<EditorMouseEventArgs> MouseDown;

    /// <summary>
    /// Occurs when a mouse button was released.
    /// </summary>
    event EventHandler<EditorMouseEventArgs> MouseUp;

    /// <summary>
    /// Occurs when the mouse enters in the document.
    /// </summary>
    event EventHandler MouseEnter;

    /// <summary>
    /// Occurs when the mouse leaves the document.
    /// </summary>
    event EventHandler MouseLeave;

    /// <summary>
    /// Occurs when the mouse hovers the document.
    /// </summary>
    event EventHandler MouseHover;

    /// <summary>
    /// Occurs when the mouse clicks on document.
    /// </summary>
    event EventHandler<EditorMouseEventArgs> MouseClick;

    /// <summary>
    /// Occurs when the mouse double clicks on document.
    /// </summary>
    event EventHandler<EditorMouseEventArgs> MouseDoubleClick;

    /// <summary>
    /// Occurs when the mouse wheel is scrolled on document.
    /// </summary>
    event EventHandler<EditorMouseEventArgs> MouseWheel;

    /// <summary>
    /// Occurs when the document is disposing.
    /// </summary>
    event EventHandler Disposing;

    /// <summary>
    /// Each On method raises the matching event; editors call them to forward input to the
    /// document.
    /// </summary>
    void OnMouseMove(EditorMouseEventArgs e);
    void OnMouseDown(EditorMouseEventArgs e);
    void OnMouseUp(EditorMouseEventArgs e);
    /// <summary>
    /// Enter, leave and hover carry no position, matching their plain EventHandler events.
    /// </summary>
    void OnMouseEnter();
    void OnMouseLeave();
    void OnMouseHover();
    void OnMouseClick(EditorMouseEventArgs e);
    void OnMouseDoubleClick(EditorMouseEventArgs e);
    void OnMouseWheel(EditorMouseEventArgs e);
    #endregion

    #region Graph mouse events
    /// <summary>
    /// Occurs when the graph area of the Document was clicked.
    /// </summary>
    event EventHandler<EditorDocumentEventArgs> GraphProperties;

    /// <summary>
    /// Occurrs when the mouse enters a (possible other) node component.
    /// </summary>
    event EventHandler<EditorNodeEventArgs> MouseNodeEnter;

    /// <summary>
    /// Occurrs when the mouse leaves a (possible other) node component.
    /// </summary>
    event EventHandler<EditorNodeEventArgs> MouseNodeLeave;

    /// <summary>
    /// Occurrs when the current node selection state changes.
    /// </summary>
    event EventHandler<EditorNodeSelectionEventArgs> NodeSelect;

    /// <summary>
    /// Occurrs when the help property of the node was requested.
    /// </summary>
    event EventHandler<EditorNodeEventArgs> NodeHelp;

    /// <summary>
    /// Occurrs when the properties of the node should be shown.
    /// </summary>
    event EventHandler<EditorNodeEventArgs> NodeProperties;


    /// <summary>
    /// Occurrs when the mouse enters a (possible other) port component.
    /// </summary>
    event EventHandler<EditorPortEventArgs> MousePortEnter;

    /// <summary>
    /// Occurrs when the mouse leaves a (possible other) port component.
    /// </summary>
    event EventHandler<EditorPortEventArgs> MousePortLeave;

    /// <summary>
    /// Occurrs when the properties of the port should be shown.
    /// </summary>
    event EventHandler<EditorPortEventArgs> PortProperties;

    /// <summary>
    /// Occurs when a ShowSubGraph-Event arrives this editor.
    /// </summary>
    event EventHandler<SubGraphEventArgs> ShowSubGraph;


    /// <summary>
    /// Callers of these methods pick the target node or port and put it in the event args.
    /// </summary>
    void OnGraphProperties(EditorDocumentEventArgs e);
    void OnMouseNodeEnter(EditorNodeEventArgs e);
    void OnMouseNodeLeave(EditorNodeEventArgs e);
    void OnNodeSelect(EditorNodeSelectionEventArgs e);
    void OnNodeHelp(EditorNodeEventArgs e);
    void OnNodeProperties(EditorNodeEventArgs e);

    /// <summary>
    /// Port enter and leave are separate from node enter and leave; a pointer over a port may raise
    /// both kinds.
    /// </summary>
    void OnMousePortEnter(EditorPortEventArgs e);
    void OnMousePortLeave(EditorPortEventArgs e);
    void OnPortProperties(EditorPortEventArgs e);
    /// <summary>
    /// Raises ShowSubGraph so the host can open the sub graph named in the args.
    /// </summary>
    void OnShowSubGraph(SubGraphEventArgs e);
    
    #endregion

    #endregion Events, die der Container an die Umgebung abgibt





    #region Marking / Selection
    /// <summary>
    /// Deselects the selection (including all marked aka marking-color) elements.
    /// </summary>
    void SelectNothing();

    /// <summary>
    /// Gets or sets the currently selected Node.
    /// </summary>
    INode SelectedNode { get; set; }

    /// <summary>
    /// Gets an IEnumerable (supporting iterate-access and remove-access) to iterate
    /// each node of the secondary selection.
    /// </summary>
    IEnumerable<INode> SecondarySelectedNodes { get; }

    /// <summary>
    /// Gets the amount of nodes in the secondary selection list.
    /// </summary>
    int SecondarySelectedNodesCount { get; }

    /// <summary>
    /// Extends the seondary selection by a node.
    /// </summary>
    /// <param name="node">Node which would be secondarily selected.</param>
    void ExtendNodeSelection(INode node);

    /// <summary>
    /// Extends the seondary selection by a set of nodes.
    /// </summary>
    /// <param name="nodes">Nodes which should be secondarily selected.</param>
    void ExtendNodeSelection(IEnumerable<INode> nodes);

    /// <summary>
    /// Reduces the node selection by the given node.
    /// </summary>
    /// <param name="node">Node which should be removed from the selection.</param>
    void ReduceNodeSelection(INode node);

    /// <summary>
    /// Determines whether the node is in the secondary selection.
    /// </summary>
    /// <param name="node">Node which would be checked.</param>
    /// <returns>True, when the node is in the secondary selection, otherwise false.</returns>
    bool IsNodeSecondarySelected(INode node);


    /// <summary>
    /// Gets or sets the currently selected port.
    /// </summary>
    IPort SelectedPort { get; set; }

    /// <summary>
    /// Gets or sets the currently selected pin.
    /// </summary>
    Pin SelectedPin { get; set; }
    #endregion
    
    
    #region Visual Selection Process
    /// <summary>
    /// Begin a selection process usually called by the editor.
    /// Normally this is started by a down event by an negligable component (picked by initial coordinates)
    /// </summary>
    /// <param name="x">Current X-coordinate of the pointer device.</param>
    /// <param name="y">Current Y-coordinate of the pointer device.</param>
    /// <seealso cref="WhileVisualSelectionProcess"/>
    /// <seealso cref="EndVisualSelectionProcess"/>
    void BeginVisualSelectionProcess(float x, float y);

    /// <summary>
    /// Executes the while selecting process which is usually called during the visual selection process.
    /// <seealso cref="EndVisualSelectionProcess"/>
    /// </summary>
    /// <param name="x">Current X-coordinate of the pointer device.</param>
    /// <param name="y">Current Y-coordinate of the pointer device.</param>
    /// <seealso cref="BeginVisualSelectionProcess"/>
    /// <seealso cref="EndVisualSelectionProcess"/>
    void WhileVisualSelectionProcess(float x, float y);

    /// <summary>
    /// Ends the visual selection process.
    /// </summary>
    /// <seealso cref="BeginVisualSelectionProcess"/>
    /// <seealso cref="WhileVisualSelectionProcess"/>
    void EndVisualSelectionProcess();
    #endregion

    #region Connection Process

    /// <summary>
    /// Starts the connection process.
    /// </summary>
    /// <param name="p">The port from which the connect process is started.</param>
    /// <seealso cref="WhileConnectingProcess"/>
    /// <seealso cref="EndConnectingProcess"/>
    void BeginConnectingProcess(IPort p);

    /// <summary>
    /// Executes the while connecting process.
    /// </summary>
    /// <param name="x">Current X-coordinate of the pointer device.</param>
    /// <param name="y">Current Y-coordinate of the pointer device.</param>
    /// <param name="portUnderCursor">Port which is under the pointer devices position.</param>
    /// <seealso cref="BeginConnectingProcess"/>
    /// <seealso cref="EndConnectingProcess"/>
    void WhileConnectingProcess(float x, float y, IPort portUnderCursor);

    /// <summary>
    /// Ends the connection process by connecting to the specified port.
    /// </summary>
    /// <param name="p">The port to which the connect process is ended.</param>
    /// <seealso cref="BeginConnectingProcess"/>
    /// <seealso cref="WhileConnectingProcess"/>
    void EndConnectingProcess(IPort p);


    /// <summary>
    /// Gets a value which indicates whether the application is in the connection process.
    /// </summary>
    bool IsConnectingInProgress { get; }
    #endregion


    /// <summary>
    /// Gets the visual representation of the graph which is regularly the GraphVisualization.
    /// </summary>
    GraphVisualization GetGraphVis();

    /// <summary>
    /// Rises the paint event with the deactivation of timed animation.
    /// </summary>
    /// <param name="imidiate">True for activation of timed animation effects,
    /// otherwise false for drawing in the next step in the timed step chain.</param>
    void Repaint(bool imidiate);


    #region Zugriff auf Grafikobjekte
    /// <summary>
    /// Detects the visual component beneath the cursor.
    /// </summary>
    /// <param name="x">X-coordinate of the search point.</param>
    /// <param name="y">Y-coordinate of the search point.</param>
    /// <param name="node">Node beneath the given position or null.</param>
    /// <param name="port">Port beneath the given position or null.</param>
    /// <param name="pin">Pin beneath the given position or null.</param>
    void HitTest(float x, float y, out INode node, out IPort port, out Pin pin);
    /// <summary>
    /// Gets the node component beneath the given position.
    /// </summary>
    /// <param name="x">X-coordinate of the search point.</param>
    /// <param name="y">Y-coordinate of the search point.</param>
    /// <param name="border">Determines whether border should be detected or not.</param>
    /// <returns>Node beneath the given position or null.</returns>
    INode GetNodeByMouse(float x, float y, bool border);
    /// <summary>
    /// Gets the port component beneath the given position.
    /// </summary>
    /// <param name="x">X-coordinate of the search point.</param>
    /// <param name="y">Y-coordinate of the search point.</param>
    /// <returns>Port beneath the given position or null.</returns>
    IPort GetPortByMouse(float x, float y);
    /// <summary>
    /// Gets the pin component beneath the given position.
    /// </summary>
    /// <param name="x">X-coordinate of the search point.</param>
    /// <param name="y">Y-coordinate of the search point.</param>
    /// <returns>Pin beneath the given position or null.</returns>
    Pin GetPinByMouse(float x, float y);
    #endregion




    /// <summary>
    /// Gets the Runtime corresponding with the Graph technically.
    /// </summary>
    IRuntime Runtime { get; }

    /// <summary>
    /// Gets the current graph visualized by this container.
    /// </summary>
    IGraph Graph { get; }


    /// <summary>
    /// Gets or sets the current Editor assigned to this container.
    /// </summary>
    IEditor Editor { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether current valid pin components
    /// sould be shown or not.
    /// </summary>
    bool IsPinVisible { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the visual element should repaint by its own or not.
    /// </summary>
    bool AutoRepaint { get; set; }

    /// <summary>
    /// Read-only state that the document keeps up to date from OnMouseEnter and OnMouseLeave.
    /// </summary>
    bool IsMouseOverDocument { get; }
  }
}
