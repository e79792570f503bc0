/*
 * Implements a layout mouse tool for a graph document. Besides selecting, dragging nodes, panning,
 * zooming and context menus, it lets the user place and move pins belonging to connected input
 * ports. Activate turns pin display on, and Deactivate turns it off and drops the selected port.
 * MouseDown records the press position and chooses the gesture, MouseMove moves nodes or a pin
 * relative to the positions captured at the press, and MouseUp finishes the gesture, creates a new
 * pin on a Ctrl+left release and resets the shared drag state. Selecting a port here only marks
 * it; no drag starts from a port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

using SoltaNor.Core;
using SoltaNor.Ext.Visual;

namespace SoltaNor.WinApp.Tools
{
    internal class ToolLayout : AbstractTool
    {
        /// <summary>
        /// Pixel position of the press, used only for panning.
        /// </summary>
        private int mouseDownX;
        private int mouseDownY;
        /// <summary>
        /// Workspace position of the press; node and pin moves add the workspace delta from here.
        /// </summary>
        private float workspaceMouseDownX;
        private float workspaceMouseDownY;
        private int viewOffsetX;
        private int viewOffsetY;
        /// <summary>
        /// Position of the selected pin at the press; the pin is placed at this point plus the
        /// workspace delta rather than moved step by step.
        /// </summary>
        private float lastPinPosX;
        private float lastPinPosY;
        /// <summary>
        /// Set when a press starts a drag and cleared at MouseUp; each MouseMove branch checks it
        /// before acting. Selecting a port does not set it.
        /// </summary>
        private bool dragAndDropActive;

        public override void Activate(IGraphDocument document)
        {
            // base.Activate runs first, and doc is used only after it.
            base.Activate(document);
            doc.IsPinVisible = true;
            doc.Editor.Painter.Paint(false);
        }

        public override void Deactivate()
        {
            // Undoes Activate by hiding pins and clearing the selected port before base.Deactivate
            // runs, so no port stays marked once the tool is left.
            doc.IsPinVisible = false;
            doc.SelectedPort = null;
            doc.Editor.Painter.Paint(false);
            base.Deactivate();
        }





        public override string Caption
        {
            get
            {
                return Properties.Resources.ToolLayout_Caption;
            }
        }

        public override string Description
        {
            get
            {
                return Properties.Resources.ToolLayout_Description;
            }
        }

        public override Image Icon
        { 
            get 
            {
                return Properties.Resources.img_ToolLayout;
            }
        }

        public override IEditorTool GetNewInstance()
        {
            return new ToolLayout();
        }

        protected override void GraphDocument_MouseDown(object sender, EditorMouseEventArgs e)
        {
            // Clear state from the previous gesture before choosing what this press starts.
            dragAndDropActive = false;
            lastNodePositions.Clear();
            mouseDownX = e.X;
            mouseDownY = e.Y;
            workspaceMouseDownX = e.WorkspaceX;
            workspaceMouseDownY = e.WorkspaceY;


            // A plain left press chooses by priority: port, node, pin, then empty space. A port is
            // selected only if it is a connected InPort; any other port is ignored and no drag
            // starts.
            if (e.Button == MouseButtons.Left && Control.ModifierKeys == Keys.None)
            {
                if (e.Port != null)
                {
                    if (e.Port is InPort && ((InPort)e.Port).IsConnected)
                    {
                        doc.SelectedPort = e.Port;
                        doc.Repaint(false);
                    }
                }
                else if (e.Node != null)
                {
                    doc.SelectedNode = e.Node;
                    dragAndDropActive = true;
                }
                else if (e.Pin != null)
                {
                    // The pin's current position is kept so MouseMove can place it relative to
                    // where the drag began.
                    doc.SelectedPin = e.Pin;
                    lastPinPosX = e.Pin.PosX;
                    lastPinPosY = e.Pin.PosY;
                    doc.Repaint(false);
                    dragAndDropActive = true;
                }
                else
                {
                    // Empty space clears node, port and pin selection and begins a rubber-band
                    // selection.
                    doc.SelectedNode = null;
                    doc.SelectedPort = null;
                    doc.SelectedPin = null;
                    doc.BeginVisualSelectionProcess(e.WorkspaceX, e.WorkspaceY);
                    dragAndDropActive = true;
                }
            }

            // Ctrl+left on a node toggles it in the secondary selection. A selected port stays
            // selected, which MouseUp relies on when placing a new pin.
            if (e.Button == MouseButtons.Left
                && Control.ModifierKeys == Keys.Control
                && e.Node != null)
            {
                if (doc.IsNodeSecondarySelected(e.Node))
                {
                    doc.ReduceNodeSelection(e.Node);
                }
                else
                {
                    doc.ExtendNodeSelection(e.Node);
                }
            }

            // A middle press stores the view offsets so panning can subtract the pixel delta from
            // them.
            if (e.Button == MouseButtons.Middle && Control.ModifierKeys == Keys.None)
            {
                viewOffsetX = doc.Editor.Control.OffsetX;
                viewOffsetY = doc.Editor.Control.OffsetY;
                dragAndDropActive = true;
            }


            // Snapshot the positions of every movable secondary-selected node, to be used while
            // dragging.
            foreach (NodeVisualization nVis in doc.SecondarySelectedNodes.Select(nd => NodeVisualization.GetFrom(nd)).Where(nVis => nVis.IsMovable))
            {

                lastNodePositions.Add(nVis, new PointF(nVis.PosX, nVis.PosY));
            }
        }

        protected override void GraphDocument_MouseMove(object sender, EditorMouseEventArgs e)
        {
            // There is no early return here; each button branch below checks dragAndDropActive on
            // its own.
            int mouseX = e.X;
            int mouseY = e.Y;
            int deltaX = mouseX - mouseDownX;
            int deltaY = mouseY - mouseDownY;

            float wsMouseX = e.WorkspaceX;
            float wsMouseY = e.WorkspaceY;
            // Workspace delta since the press, used for nodes and pins; the pixel delta above is
            // used only for panning.
            float wsDeltaX = wsMouseX - workspaceMouseDownX;
            float wsDeltaY = wsMouseY - workspaceMouseDownY;


            if (e.Button == MouseButtons.Left && Control.ModifierKeys == Keys.None)
            {
                if (!dragAndDropActive) return;

                // Node drag: each snapshot node goes to its start position plus the delta,
                // provided CheckForNewPosition accepts it.
                if (doc.SelectedNode != null)
                {
                    foreach (KeyValuePair<NodeVisualization, PointF> kvp in lastNodePositions)
                    {
                        NodeVisualization curNVis = kvp.Key;
                        PointF startPosition = kvp.Value;
                        float newPosX = startPosition.X + wsDeltaX;
                        float newPosY = startPosition.Y + wsDeltaY;
                        if (curNVis.CheckForNewPosition(newPosX, newPosY))
                        {
                            curNVis.PosX = newPosX;
                            curNVis.PosY = newPosY;
                        }
                    }
                    doc.Editor.ResizeView();
                    doc.Repaint(false);
                }
                else if (doc.SelectedPort == null)
                {
                    // A pin is dragged only while no port is selected; with no selected pin, the
                    // rubber-band selection follows the pointer instead.
                    if (doc.SelectedPin != null)
                    {
                        Pin pin = doc.SelectedPin;

                        // The pin moves only once a rounded delta is nonzero. Example: a delta of
                        // (0.4, 0.3) rounds to (0, 0) and leaves the pin in place, while (0.6, 0)
                        // moves it to its start X plus 0.6. Math.Round rounds 0.5 to even, so 0.5
                        // also gives 0.
                        if (Math.Round(wsDeltaX) != 0 || Math.Round(wsDeltaY) != 0)
                        {
                            pin.PosX = lastPinPosX + wsDeltaX;
                            pin.PosY = lastPinPosY + wsDeltaY;
                            doc.Editor.ResizeView();
                            doc.Editor.Painter.Paint(true);
                        }
                    }
                    else
                    {
                        doc.WhileVisualSelectionProcess(wsMouseX, wsMouseY);
                    }
                }
            }


            if (e.Button == MouseButtons.Middle && Control.ModifierKeys == Keys.None)
            {
                if (!dragAndDropActive) return;

                // Panning sets each offset to its start value minus the pixel delta, only on axes
                // whose MaxOffset is above zero.
                if (doc.Editor.Control.MaxOffsetX > 0) doc.Editor.Control.OffsetX = viewOffsetX - deltaX;
                if (doc.Editor.Control.MaxOffsetY > 0) doc.Editor.Control.OffsetY = viewOffsetY - deltaY;
                doc.Repaint(false);

            }
        }

        protected override void GraphDocument_MouseUp(object sender, EditorMouseEventArgs e)
        {
            float wsx = e.WorkspaceX;
            float wsy = e.WorkspaceY;

            // A plain left release with neither node nor port selected either ends a pin drag by
            // deselecting the pin or ends the rubber-band selection.
            if (e.Button == MouseButtons.Left && Control.ModifierKeys == Keys.None)
            {
                if (!dragAndDropActive) return;
                if (doc.SelectedNode == null && doc.SelectedPort == null)
                {

                    if (doc.SelectedPin != null)
                    {
                        doc.SelectedPin = null;
                        doc.Repaint(false);
                    }
                    else
                    {
                        doc.EndVisualSelectionProcess();
                    }
                }
            }

            // A Ctrl+left release on empty space while an InPort is selected places a new pin at
            // the release point in workspace units. The port must come from an earlier plain left
            // click, because Ctrl+left presses never change the port selection.
            if (e.Button == MouseButtons.Left && Control.ModifierKeys == Keys.Control
                && e.Node == null && e.Port == null && e.Pin == null && doc.SelectedPort != null && doc.SelectedPort is InPort)
            {
                PortVisualization portVis = PortVisualization.GetFrom(doc.SelectedPort);

                // The new Pin is not kept here; the port visualization is passed to its
                // constructor.
                new Pin(portVis, wsx, wsy);

                doc.Repaint(false);
            }

            // A plain right click opens the menu for what lies under the pointer, checking node,
            // then port, then pin, then the graph.
            if (e.Button == MouseButtons.Right && Control.ModifierKeys == Keys.None)
            {
                if (e.Node != null)
                {
                    ContextMenuFactory.GenerateNodeMenu(doc, e.Node, new INode[] { e.Node })
                        .Show(Cursor.Position);
                }
                else if (e.Port != null)
                {
                    ContextMenuFactory.GeneratePortMenu(doc, e.Port)
                        .Show(Cursor.Position);

                }
                else if (e.Pin != null)
                {
                    ContextMenuFactory.GeneratePinMenu(doc, e.Pin)
                        .Show(Cursor.Position);
                }
                else
                {
                    ContextMenuFactory.GenerateGraphMenu(doc)
                        .Show(Cursor.Position);
                }
            }

            // Reset for every button so the next press starts from a clean state.
            lastNodePositions.Clear();
            dragAndDropActive = false;
        }

        protected override void GraphDocument_MouseDoubleClick(object sender, EditorMouseEventArgs e)
        {
            // A plain left double-click on a node runs its default command.
            if (e.Button == MouseButtons.Left && Control.ModifierKeys == Keys.None)
            {
                INode node = e.Node;
                if (node != null)
                {
                    node.OnDefaultCommand();
                }
            }
        }

        protected override void GraphDocument_MouseWheel(object sender, EditorMouseEventArgs e)
        {
            // zoom on pointer position
            double newZoom = doc.Editor.Control.Zoom;

            // Each wheel notch scales the zoom by 2^0.25, about 1.189, up or down, so four notches
            // double or halve it.
            if (e.Delta > 0)
            {
                newZoom *= Math.Pow(2, 0.25);
            }
            else if (e.Delta < 0)
            {
                newZoom *= Math.Pow(2, -0.25);
            }

            // remember current workspace coordinates of mouse pointer
            PointF oldWorkspacePos = e.WorkspaceLocation;

            // change zoom factor
            doc.Editor.Control.Zoom = (float)newZoom;
            doc.Editor.ResizeView();

            // re-calculate the pixel location of the remembered workspace coordinates with the new zoom factor
            Point newPixelPos = doc.Editor.WorkspaceToPixel(oldWorkspacePos);

            // compensate by adjusting the view offset
            doc.Editor.Control.OffsetX -= e.X - newPixelPos.X;
            // Example for X: the pointer is at pixel 200 and the remembered point lands at 238
            // after zooming, so OffsetX increases by 38 and the point returns under the pointer.
            doc.Editor.Control.OffsetY -= e.Y - newPixelPos.Y;

            doc.Repaint(false);
        }

        /// <summary>
        /// Start positions of the dragged nodes, filled at MouseDown and cleared at the next press
        /// and at every release.
        /// </summary>
        private readonly Dictionary<NodeVisualization, PointF> lastNodePositions = new Dictionary<NodeVisualization, PointF>();

    }
}
