/*
 * Bridges a WinForms editor control to a graph document. The constructor subscribes to the
 * control's view, toolbar and drag events, and most handlers forward the event to the current
 * document, converting pixel positions to workspace coordinates and hit-testing them on the way.
 * The editor owns a painter that draws the document's graph visualization and repaints it when the
 * zoom or the paint settings change. It also holds the active tool, switched through CurrentTool,
 * and turns dropped new-node data into nodes placed at the drop point.
 */
using System;
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.Model;

namespace SoltaNor.Ext.Visual
{
    public class Editor : IEditor
    {
        private readonly EditorControl control;
        /// <summary>
        /// Null until GraphDocument is set. The mouse and drop handlers check it first, so their
        /// events are dropped while no document is present.
        /// </summary>
        private IGraphDocument doc;
        /// <summary>
        /// Created in the constructor and never replaced; its visualization follows GraphDocument.
        /// </summary>
        private readonly IPainter painter;
        /// <summary>
        /// Active tool; only this tool is subscribed to ToolCursorChanged, see CurrentTool.
        /// </summary>
        private IEditorTool currentTool;

        /// <summary>
        /// Node and port found under the cursor at the last mouse move while a document was set;
        /// NotifyViewMouseMove compares each new hit-test result against them to raise enter and
        /// leave events.
        /// </summary>
        private INode nodeUnderCursor;
        private IPort portUnderCursor;

        /// <summary>
        /// Painting goes straight to the painter and every other view event goes through the Notify
        /// handlers below. The theme takes the given settings, and their Changed event triggers a
        /// repaint.
        /// </summary>
        public Editor(EditorControl control, PaintSettings ps)
        {
            this.control = control;

            painter = new Painter();
            painter.Theme = new DefaultTheme { PaintSettings = ps };
            ps.Changed += PaintSettings_Changed;

            control.ToolButtonClick += NotifyToolButtonClick;
            control.ViewZoomChanged += NotifyViewZoomChanged;
            control.ViewSizeChanged += NotifyViewSizeChanged;
            control.ViewPaint += painter.OnPaint;
            control.ViewDragEnter += NotifyViewPanelDragEnter;
            control.ViewDragDrop += NotifyViewPanelDragDrop;
            control.ViewMouseEnter += NotifyViewMouseEnter;
            control.ViewMouseLeave += NotifyViewMouseLeave;
            control.ViewMouseClick += NotifyViewMouseClick;
            control.ViewMouseDoubleClick += NotifyViewMouseDoubleClick;
            control.ViewMouseDown += NotifyViewMouseDown;
            control.ViewMouseHover += NotifyViewMouseHover;
            control.ViewMouseMove += NotifyViewMouseMove;
            control.ViewMouseUp += NotifyViewMouseUp;
            control.ViewMouseWheel += NotifyViewMouseWheel;
        }

        /// <summary>
        /// Repaints with Paint(false) whenever the paint settings raise Changed; no document check
        /// is made here.
        /// </summary>
        private void PaintSettings_Changed(object sender, EventArgs e)
        {
            painter.Theme.PaintSettings = painter.Theme.PaintSettings;
            painter.Paint(false);
        }

        private void NotifyViewMouseEnter(object sender, EventArgs e)
        {
            if (doc != null)
            {
                doc.OnMouseEnter();
            }
        }

        private void NotifyViewMouseLeave(object sender, EventArgs e)
        {
            if (doc != null)
            {
                doc.OnMouseLeave();
            }
        }

        /// <summary>
        /// Mouse down, up, click, double click and wheel each wrap the raw event in an
        /// EditorMouseEventArgs, which converts the position to workspace coordinates and hit-tests
        /// the document, then pass it on.
        /// </summary>
        private void NotifyViewMouseUp(object sender, MouseEventArgs e)
        {
            if (doc != null)
            {
                doc.OnMouseUp(new EditorMouseEventArgs(e, this));
            }
        }

        /// <summary>
        /// Leave events for the old items are raised before enter events for the new ones, and the
        /// move itself is forwarded last. Example: moving from node A onto node B raises
        /// NodeLeave(A), then NodeEnter(B); moving from A onto empty space raises only NodeLeave(A)
        /// and clears the field.
        /// </summary>
        private void NotifyViewMouseMove(object sender, MouseEventArgs e)
        {
            if (doc != null)
            {
                var emea = new EditorMouseEventArgs(e, this);

                // Leave is raised only when something was under the cursor before and the hit
                // result now differs.
                if (emea.Node != nodeUnderCursor && nodeUnderCursor != null)
                { 
                    doc.OnMouseNodeLeave(new EditorNodeEventArgs(nodeUnderCursor));
                }
                if (emea.Port != portUnderCursor && portUnderCursor != null)
                {
                    doc.OnMousePortLeave(new EditorPortEventArgs(portUnderCursor));
                }

                // The field is updated even when the new value is null, so the next move starts
                // from empty space.
                if (emea.Node != nodeUnderCursor)
                {
                    nodeUnderCursor = emea.Node;
                    if (nodeUnderCursor != null)
                    {
                        doc.OnMouseNodeEnter(new EditorNodeEventArgs(nodeUnderCursor));
                    }
                }

                if (emea.Port != portUnderCursor)
                {
                    portUnderCursor = emea.Port;
                    if (portUnderCursor != null)
                    {
                        doc.OnMousePortEnter(new EditorPortEventArgs(portUnderCursor));
                    }
                }

                doc.OnMouseMove(emea);
            }
        }

        private void NotifyViewMouseHover(object sender, EventArgs e)
        {
            if (doc != null)
            {
                doc.OnMouseHover();
            }
        }

        private void NotifyViewMouseDown(object sender, MouseEventArgs e)
        {
            if (doc != null)
            {
                doc.OnMouseDown(new EditorMouseEventArgs(e, this));
            }
        }

        private void NotifyViewMouseClick(object sender, MouseEventArgs e)
        {
            if (doc != null)
            {
                doc.OnMouseClick(new EditorMouseEventArgs(e, this));
            }
        }

        private void NotifyViewMouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (doc != null)
            {
                doc.OnMouseDoubleClick(new EditorMouseEventArgs(e, this));
            }
        }

        private void NotifyViewMouseWheel(object sender, MouseEventArgs e)
        {
            if (doc != null)
            {
                doc.OnMouseWheel(new EditorMouseEventArgs(e, this));
            }
        }

        /// <summary>
        /// Setting the document swaps the painter's visualization, or clears it for null; it
        /// neither resizes the view nor repaints.
        /// </summary>
        public IGraphDocument GraphDocument
        {
            get { return doc; }
            internal set
            {
                doc = value;
                painter.GraphVisualization = doc != null ? doc.GetGraphVis() : null;
            }
        }

        public EditorControl Control
        {
            get { return control; }
        }

        public IPainter Painter
        {
            get { return painter; }
        }

        /// <summary>
        /// Assigning the same tool does nothing. Otherwise the old tool is deactivated, the cursor
        /// is reset and the tool's cursor event is dropped. The new tool is then stored, shown as
        /// selected on the toolbar, activated with the current document (which may still be null)
        /// and given the view cursor.
        /// </summary>
        public IEditorTool CurrentTool
        {
            get { return currentTool; }
            set
            {
                if (currentTool != value)
                {
                    if (currentTool != null)
                    {
                        currentTool.Deactivate();
                        control.ViewControl.Cursor = Cursors.Default;
                        currentTool.ToolCursorChanged -= ToolToolCursorChangedHandler;
                    }
                    currentTool = value;
                    // Runs for a null tool as well.
                    control.SelectUserToolButton(currentTool);
                    if (currentTool != null)
                    {
                        currentTool.Activate(doc);
                        control.ViewControl.Cursor = currentTool.ToolCursor;
                        currentTool.ToolCursorChanged += ToolToolCursorChangedHandler;
                    }
                }
            }
        }

        /// <summary>
        /// Each toolbar click installs the object returned by the clicked tool's GetNewInstance
        /// rather than the registered object itself.
        /// </summary>
        private void NotifyToolButtonClick(object sender, ToolButtonEventArgs e)
        {
            CurrentTool = e.Tool.GetNewInstance();
        }

        /// <summary>
        /// Registers one or more Tools instances at this editor. This editor holds a
        /// prototype instance of every registered tool, which is used to create tool
        /// instances for each invocation of an editor tool.
        /// </summary>
        /// <param name="tools">The tool instances to register.</param>
        public void RegisterTools(params IEditorTool[] tools)
        {
            // The buttons are registered first, then the first tool becomes current; an empty
            // array makes tools[0] throw.
            control.RegisterUserToolButtons(tools);
            CurrentTool = tools[0].GetNewInstance();
        }

        /// <summary>
        /// Needs a document to be set; the pixel position is converted to workspace coordinates
        /// before the document's own lookup.
        /// </summary>
        public INode GetNodeByMouse(int x, int y, bool border)
        {
            return doc.GetNodeByMouse(PixelToWorkspaceX(x), PixelToWorkspaceY(y), border);
        }

        /// <summary>
        /// Pixel to workspace: add the scroll offset, then divide by zoom. Example: x 100, OffsetX
        /// 50, Zoom 2 gives (100 + 50) / 2 = 75.
        /// </summary>
        public float PixelToWorkspaceX(int x)
        {
            return (x + control.OffsetX) / control.Zoom;
        }

        public float PixelToWorkspaceY(int y)
        {
            return (y + control.OffsetY) / control.Zoom;
        }

        public System.Drawing.PointF PixelToWorkspace(System.Drawing.Point p)
        {
            return new System.Drawing.PointF(PixelToWorkspaceX(p.X), PixelToWorkspaceY(p.Y));
        }

        /// <summary>
        /// Width and height are only divided by zoom, since the offset shifts position but not
        /// size.
        /// </summary>
        public System.Drawing.RectangleF PixelToWorkspace(System.Drawing.Rectangle r)
        {
            return new System.Drawing.RectangleF(
                (r.X + control.OffsetX) / control.Zoom,
                (r.Y + control.OffsetY) / control.Zoom,
                r.Width / control.Zoom,
                r.Height / control.Zoom);
        }

        /// <summary>
        /// Inverse of PixelToWorkspaceX, rounded up to whole pixels. Workspace 75 with Zoom 2 and
        /// OffsetX 50 gives ceiling(150 - 50) = 100; 75.2 gives ceiling(100.4) = 101.
        /// </summary>
        public int WorkspaceToPixelX(float x)
        {
            return (int)Math.Ceiling((x * control.Zoom) - control.OffsetX);
        }

        public int WorkspaceToPixelY(float y)
        {
            return (int)Math.Ceiling((y * control.Zoom) - control.OffsetY);
        }

        public System.Drawing.Point WorkspaceToPixel(System.Drawing.PointF p)
        {
            return new System.Drawing.Point(WorkspaceToPixelX(p.X), WorkspaceToPixelY(p.Y));
        }

        /// <summary>
        /// Position and size are each rounded up on their own; size is only scaled, never offset.
        /// </summary>
        public System.Drawing.Rectangle WorkspaceToPixel(System.Drawing.RectangleF r)
        {
            return new System.Drawing.Rectangle(
                (int)Math.Ceiling((r.X * control.Zoom) - control.OffsetX),
                (int)Math.Ceiling((r.Y * control.Zoom) - control.OffsetY),
                (int)Math.Ceiling((r.Width * control.Zoom)),
                (int)Math.Ceiling((r.Height * control.Zoom)));
        }

        /// <summary>
        /// Resizes the viewport to properly show the whole graph.
        /// </summary>
        public void ResizeView()
        {
            // The graph's bounding box plus a 16 unit margin, scaled by zoom, minus the view size
            // gives how far the view may scroll, and a view larger than the graph clamps to 0.
            // Example: Right 500, Zoom 1, view width 400 gives 516 - 400 = 116.
            if (doc != null)
            {
                var bbox = painter.GraphVisualization.GetBoundingBox();

                var w = (int)((bbox.Right + 16) * control.Zoom) - control.ViewControl.Width;
                var h = (int)((bbox.Bottom + 16) * control.Zoom) - control.ViewControl.Height;
                control.MaxOffsetX = w > 0 ? w : 0;
                control.MaxOffsetY = h > 0 ? h : 0;
            }
            else
            {
                control.MaxOffsetX = 0;
                control.MaxOffsetY = 0;
            }
        }

        /// <summary>
        /// A zoom change alters both the scroll range and the drawn scale, so it resizes and
        /// repaints; a size change only resizes.
        /// </summary>
        private void NotifyViewZoomChanged(object sender, EventArgs e)
        {
            ResizeView();
            painter.Paint(false);
        }

        private void NotifyViewSizeChanged(object sender, EventArgs e)
        {
            ResizeView();
        }


        /// <summary>
        /// Only string data starting with the new-node marker prefix is accepted, as a move;
        /// anything else shows no drop effect.
        /// </summary>
        private void NotifyViewPanelDragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.StringFormat))
            {
                string s = (string)e.Data.GetData(DataFormats.StringFormat);
                if (s.StartsWith("SoltaNors_NewNode"))
                {
                    e.Effect = DragDropEffects.Move;
                }
                else
                {
                    e.Effect = DragDropEffects.None;
                }
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// A drop without a document is ignored. Errors while finishing the drag are logged with
        /// code 610 and do not reach the event source.
        /// </summary>
        private void NotifyViewPanelDragDrop(object sender, DragEventArgs e)
        {
            if (doc == null)
            {
                return;
            }
            try
            {
                // The drag event is passed through as the callback's drop info so the callback can
                // read the drop position.
                DragAndDropHelper.EndDragAndDrop(e.Data, DragAndDropNodeCreatedCallBack, e);
            }
            catch (Exception ex)
            {
                CoreTrace.Error(610, Visual.Properties.Resources.Editor_ErrorWhileEndingDragAndDrop, ex);
            }
        }

        /// <summary>
        /// Called back with the created node, or with null when creation failed, which is logged
        /// with code 611.
        /// </summary>
        private void DragAndDropNodeCreatedCallBack(INode n, object dropInfo)
        {
            if (n == null)
            {
                CoreTrace.Error(611, Visual.Properties.Resources.Editor_CreatingNodeFailed);
                return;
            }
            var e = (DragEventArgs)dropInfo;
            // Automatic repainting is off while the node gets its port defaults, joins the graph
            // and is positioned; a single forced paint then shows the finished result.
            doc.AutoRepaint = false;

            n.OnInitPortDefaults();
            ((IParent<IGraph, INode>)doc.Graph).Children.Add(n);
            NodeVisualization visualization = NodeVisualization.GetFrom(n);
            // Drag coordinates are screen coordinates, so they are mapped to client coordinates
            // before the workspace conversion.
            var p = control.ViewControl.PointToClient(new System.Drawing.Point(e.X, e.Y));
            visualization.SetPosition(PixelToWorkspaceX(p.X), PixelToWorkspaceY(p.Y));

            doc.AutoRepaint = true;
            doc.Editor.Painter.Paint(true);

            // Activation happens only after the node has been painted.
            if (n.IsActivationRequired)
            {
                n.Activate();
            }
        }

        /// <summary>
        /// The sender is cast to IEditorTool; only the current tool is subscribed to this handler.
        /// </summary>
        private void ToolToolCursorChangedHandler(object sender, EventArgs e)
        {
            IEditorTool tool = (IEditorTool) sender;
            control.ViewControl.Cursor = tool.ToolCursor;
        }
    }
}
