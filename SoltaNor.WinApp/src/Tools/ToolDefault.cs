/*
 * Implements the editor's default mouse tool for a graph document: selecting nodes, dragging them,
 * drawing connections from ports, rubber-band selection, panning with the middle button, context
 * menus and zooming with the wheel. MouseDown records the pointer position in pixels and in
 * workspace units, decides which gesture starts and sets dragAndDropActive. MouseMove acts only
 * while that flag is set, and MouseUp finishes the gesture and resets the flag and the stored node
 * positions. The handlers share state through fields, so a drag in MouseMove or MouseUp depends on
 * an earlier MouseDown. Movement is computed from the MouseDown snapshot, not from the previous
 * move event.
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
    internal class ToolDefault : AbstractTool
    {
        /// <summary>
        /// Pixel position of the pointer at MouseDown; only middle-button panning uses it, because
        /// view offsets are in pixels.
        /// </summary>
        private int mouseDownX;
        private int mouseDownY;
        /// <summary>
        /// Workspace position of the pointer at MouseDown; node dragging adds the workspace delta
        /// from here, so it stays correct at any zoom.
        /// </summary>
        private float workspaceMouseDownX;
        private float workspaceMouseDownY;
        /// <summary>
        /// View offsets at the moment middle-button panning started.
        /// </summary>
        private int viewOffsetX;
        private int viewOffsetY;
        /// <summary>
        /// Set by MouseDown when a gesture begins and cleared by MouseUp; MouseMove ignores every
        /// event while it is false, so holding a button that started no gesture moves nothing.
        /// </summary>
        private bool dragAndDropActive;

        public override string Caption
        {
            get 
            { 
                return Properties.Resources.ToolDefault_Caption; 
            }
        }

        public override string Description
        {
            get 
            { 
                return Properties.Resources.ToolDefault_Description; 
            }
        }

        public override Image Icon
        {
            get 
            {
                return Properties.Resources.img_ToolDefault; 
            }
        }

        /// <summary>
        /// Returns a new tool so the drag state in these fields is not shared between instances.
        /// </summary>
        public override IEditorTool GetNewInstance()
        {
            return new ToolDefault();
        }

        protected override void GraphDocument_MouseDown(object sender, EditorMouseEventArgs e)
        {
            // Reset state left over from an earlier gesture before deciding what this press
            // starts.
            dragAndDropActive = false;
            lastNodePositions.Clear();
            mouseDownX = e.X;
            mouseDownY = e.Y;
            workspaceMouseDownX = e.WorkspaceX;
            workspaceMouseDownY = e.WorkspaceY;

            // A plain left press picks one gesture by priority: a port starts a connection, a node
            // is selected for dragging, and empty space clears node, port and pin selection and
            // starts a rubber-band selection at the press point.
            if (e.Button == MouseButtons.Left && Control.ModifierKeys == Keys.None)
            {
                if (e.Port != null)
                {
                    doc.BeginConnectingProcess(e.Port);
                    dragAndDropActive = true;
                }
                else if (e.Node != null)
                {
                    doc.SelectedNode = e.Node;
                    dragAndDropActive = true;
                }
                else
                {
                    doc.SelectedNode = null;
                    doc.SelectedPort = null;
                    doc.SelectedPin = null;
                    doc.BeginVisualSelectionProcess(e.WorkspaceX, e.WorkspaceY);
                    dragAndDropActive = true;
                }
            }

            // Ctrl+left toggles the clicked node in the secondary selection without starting a
            // drag, so dragAndDropActive stays false.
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

            // Middle press starts panning; the current offsets are kept so MouseMove can subtract
            // the pixel delta from them.
            if (e.Button == MouseButtons.Middle && Control.ModifierKeys == Keys.None)
            {
                viewOffsetX = doc.Editor.Control.OffsetX;
                viewOffsetY = doc.Editor.Control.OffsetY;
                dragAndDropActive = true;
            }

            // Snapshot the starting position of every movable secondary-selected node, whatever
            // button was pressed; nodes whose IsMovable is false get no entry and are therefore
            // never moved.
            foreach (NodeVisualization nVis in doc.SecondarySelectedNodes.Select(nd => NodeVisualization.GetFrom(nd)).Where(nVis => nVis.IsMovable))
            {

                lastNodePositions.Add(nVis, new PointF(nVis.PosX, nVis.PosY));
            }
        }

        protected override void GraphDocument_MouseMove(object sender, EditorMouseEventArgs e)
        {

            if (!dragAndDropActive) return;

            int mouseX = e.X;
            int mouseY = e.Y;
            // Pixel delta since MouseDown, used only for panning.
            int deltaX = mouseX - mouseDownX;
            int deltaY = mouseY - mouseDownY;

            float wsMouseX = e.WorkspaceX;
            float wsMouseY = e.WorkspaceY;
            // Workspace delta since MouseDown, used for moving nodes. Example: press at workspace
            // (10, 20) and pointer now at (25, 18) gives a delta of (15, -2), so a node that
            // started at (100, 50) goes to (115, 48).
            float wsDeltaX = wsMouseX - workspaceMouseDownX;
            float wsDeltaY = wsMouseY - workspaceMouseDownY;


            if (e.Button == MouseButtons.Left && Control.ModifierKeys == Keys.None)
            {
                if (!dragAndDropActive) return;

                // Nodes move only when a node was selected at MouseDown. Each node is placed
                // relative to its own snapshot, and if CheckForNewPosition refuses a position,
                // that node stays put while the others still move.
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
                else if (doc.SelectedPort != null)
                {
                    // With a port selected, the pending connection follows the pointer; e.Port is
                    // the port under the pointer, if there is one.
                    doc.WhileConnectingProcess(e.WorkspaceX, e.WorkspaceY, e.Port);
                }
                else if (doc.SelectedPin == null)
                {
                    doc.WhileVisualSelectionProcess(e.WorkspaceX, e.WorkspaceY);
                }
            }

            if (e.Button == MouseButtons.Middle && Control.ModifierKeys == Keys.None)
            {
                if (!dragAndDropActive) return;

                // Panning changes an axis only when its MaxOffset is above zero. Example: start
                // offset 100 and the pointer dragged 30 pixels right gives OffsetX 70, so the
                // content follows the pointer.
                if (doc.Editor.Control.MaxOffsetX > 0) doc.Editor.Control.OffsetX = viewOffsetX - deltaX;
                if (doc.Editor.Control.MaxOffsetY > 0) doc.Editor.Control.OffsetY = viewOffsetY - deltaY;
                doc.Repaint(false);

            }
        }

        protected override void GraphDocument_MouseUp(object sender, EditorMouseEventArgs e)
        {
            // Releasing a plain left drag with no selected node finishes what MouseDown started:
            // the connection, the pin selection or the rubber-band selection. A node drag needs no
            // closing step, because MouseMove has already set the positions.
            if (e.Button == MouseButtons.Left && Control.ModifierKeys == Keys.None)
            {
                if (!dragAndDropActive) return;

                if (doc.SelectedNode == null)
                {
                    if (doc.SelectedPort != null)
                    {
                        doc.EndConnectingProcess(e.Port);
                    }
                    else if (doc.SelectedPin != null)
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
            // A plain right click opens the context menu for whatever lies under the pointer,
            // checking node, then port, then the empty graph.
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
                else
                {
                    ContextMenuFactory.GenerateGraphMenu(doc)
                        .Show(Cursor.Position);
                }
            }
            // Shift+right on an output port opens a second port menu; on any other port or
            // elsewhere nothing opens.
            if (e.Button == MouseButtons.Right && Control.ModifierKeys == Keys.Shift)
            {
                // show recommendations only for output ports
                if (e.Port != null && e.Port is OutPort)
                {
                    ContextMenuFactory.GeneratePortMenu2(doc, (OutPort)e.Port)
                        .Show(Cursor.Position);
                }
            }

            // Cleared for every button so the next press starts from a clean state.
            lastNodePositions.Clear();
            dragAndDropActive = false;
        }

        protected override void GraphDocument_MouseDoubleClick(object sender, EditorMouseEventArgs e)
        {
            // A plain left double-click on a node runs its default command; on empty space nothing
            // happens.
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

            // One wheel notch scales the zoom by 2^0.25 (about 1.189) or by its inverse, so four
            // notches double or halve it; a zero delta leaves the zoom unchanged.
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
            // after zooming, so OffsetX grows by 38 and the point is back under the pointer.
            doc.Editor.Control.OffsetY -= e.Y - newPixelPos.Y;

            doc.Repaint(false);
        }

        /// <summary>
        /// Start positions of the nodes being dragged, filled at MouseDown and cleared at the next
        /// press and at every release.
        /// </summary>
        private readonly Dictionary<NodeVisualization, PointF> lastNodePositions = new Dictionary<NodeVisualization, PointF>();
    }
}
