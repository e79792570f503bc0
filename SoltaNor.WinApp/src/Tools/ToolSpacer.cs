using System;
using System.Collections.Generic;
using SoltaNor.Ext.Visual;
using SoltaNor.WinApp.Properties;
using System.Windows.Forms;
using System.Drawing;
using SoltaNor.Core;
using System.Linq;
using SoltaNor.Model;
using Tuple = System.Tuple;

namespace SoltaNor.WinApp.Tools
{
    class ToolSpacer : AbstractTool
    {
        public ToolSpacer()
        {
            this.ToolCursor = Cursors.HSplit;
        }

        /// <summary>
        /// Caption des Werkzeugs.
        /// </summary>
        public override string Caption
        {
            get { return Resources.ToolSpacer_Caption; }
        }
        
        /// <summary>
        /// Beschreibung des Werkzeugs.
        /// </summary>
        public override string Description
        {
            get { return Resources.ToolSpacer_Description; }
        }

        /// <summary>
        /// Icon des Werkzeugs.
        /// </summary>
        public override Image Icon
        {
            get { return Resources.img_ToolSpacer; }
        }
        

        /// <summary>
        /// Erstellt eine neue Instanz des Werkzeugs.
        /// </summary>
        /// <returns>Neue Instanz des Werkzeugs.</returns>
        public override IEditorTool GetNewInstance()
        {
            return new ToolSpacer();
        }

        /// <summary>
        /// Tritt auf wenn die Maus das Graphdocument betritt.
        /// </summary>
        /// <param name="sender">Sender-Objekt.</param>
        /// <param name="e">Event-Daten.</param>
        protected override void GraphDocument_MouseEnter(object sender, System.EventArgs e)
        {
            doc.Repaint(false);
        }

        /// <summary>
        /// Tritt auf wenn die Maus das Graphdocument verlässt.
        /// </summary>
        /// <param name="sender">Sender-Objekt.</param>
        /// <param name="e">Event-Daten.</param>
        protected override void GraphDocument_MouseLeave(object sender, System.EventArgs e)
        {
            doc.Repaint(false);
        }

        ICollection<Tuple<NodeVisualization, float>> nodesUnderMouse;
        float mouseDownPos;
        bool vertical;
        float lastMouseX;
        float lastMouseY;

        /// <summary>
        /// Wird aufgerufen wenn eine Maustaste im GraphDocument-Control gedrückt wird.
        /// </summary>
        /// <param name="sender">Sender-Objekt.</param>
        /// <param name="e">Mausargumente.</param>
        protected override void GraphDocument_MouseDown(object sender, EditorMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // verticale ausdehnende ebene
                if (Control.ModifierKeys == Keys.None)
                {
                    ToolCursor = Cursors.HSplit;
                    vertical = true;

                    // Positions are remembered at press time so each move sets an absolute offset
                    // from the start and does not add up rounding drift.
                    mouseDownPos = e.WorkspaceY;

                    // select all nodes under mouse
                    nodesUnderMouse = (from node in doc.Graph.Children
                                      let nv = NodeVisualization.GetFrom(node)
                                      where nv.PosY >= e.WorkspaceY
                                      select nv).Select(nv => Tuple.Create(nv, nv.PosY)).ToList();
                }
                // horizontale ausdehnende ebene
                else if (Control.ModifierKeys == Keys.Shift)
                {
                    ToolCursor = Cursors.VSplit;
                    vertical = false;

                    mouseDownPos = e.WorkspaceX;

                    // select all nodes right of mouse
                    nodesUnderMouse = (from node in doc.Graph.Children
                                      let nv = NodeVisualization.GetFrom(node)
                                      where nv.PosX >= e.WorkspaceX
                                      select nv).Select(nv=>Tuple.Create(nv, nv.PosX)).ToList();
                }
            }
        }

        /// <summary>
        /// Wird aufgerufen wenn sich die Maus im GraphDocument-Control bewegt.
        /// </summary>
        /// <param name="sender">Sender-Objekt.</param>
        /// <param name="e">Mausargumente.</param>
        protected override void GraphDocument_MouseMove(object sender, EditorMouseEventArgs e)
        {
            lastMouseX = e.WorkspaceX;
            lastMouseY = e.WorkspaceY;

            if (nodesUnderMouse != null)
            {
                if (vertical)
                {
                    float actY = e.WorkspaceY;
                    // Dragging up gives a negative offset, which can move captured nodes above the
                    // press line or onto others.
                    float offsetY = actY - mouseDownPos;

                    foreach (var item in nodesUnderMouse)
                    {
                        var node = item.Item1;
                        var initialPos = item.Item2;
                        node.PosY = initialPos + offsetY;
                    }
                }
                else
                {
                    float actX = e.WorkspaceX;
                    float offsetX = actX - mouseDownPos;

                    foreach (var item in nodesUnderMouse)
                    {
                        var node = item.Item1;
                        var initialPos = item.Item2;
                        node.PosX = initialPos + offsetX;
                    }
                }

                // The view is resized so nodes pushed beyond the current bounds stay reachable.
                doc.Editor.ResizeView();
            }
            else
            {
                // verticale ausdehnende ebene
                if (Control.ModifierKeys == Keys.None)
                {
                    ToolCursor = Cursors.HSplit;
                }
                // horizontale ausdehnende ebene
                else if (Control.ModifierKeys == Keys.Shift)
                {
                    ToolCursor = Cursors.VSplit;
                }
            }

            doc.Editor.Painter.Paint(true);
        }

        /// <summary>
        /// Wird aufgerufen wenn eine Maustaste im GraphDocument-Control losgelassen wird.
        /// </summary>
        /// <param name="sender">Sender-Objekt.</param>
        /// <param name="e">Mausargumente.</param>
        protected override void GraphDocument_MouseUp(object sender, EditorMouseEventArgs e)
        {
            // Clearing the list ends the drag; later moves only update the cursor and guide line.
            nodesUnderMouse = null;
        }

        /// <summary>
        /// Wird aufgerufen wenn eine GraphOverlay gezeichnet wird.
        /// </summary>
        /// <param name="sender">Sender-Objekt.</param>
        /// <param name="e">Paintingargumente.</param>
        protected override void Painter_PaintOverlay(object sender, GraphPaintEventArgs e)
        {
            if (!doc.IsMouseOverDocument) return;

            // During a drag the orientation chosen at press time holds even if Shift changes;
            // otherwise the guide follows the current Shift state.
            bool visualizeVertical = nodesUnderMouse!=null ? vertical : Control.ModifierKeys != Keys.Shift;
            var helplinesCol = doc.GetGraphVis().PaintProperties.GetColor(ThemeColor.NodeSelection);

            // Alpha 127 draws the guide line half transparent in the theme's selection colour.
            using (Pen pen = new Pen(Color.FromArgb(127, helplinesCol), 2))
            {
                if (visualizeVertical)
                    e.Graphics.DrawLine(pen, e.Graphics.ClipBounds.Left, lastMouseY, e.Graphics.ClipBounds.Right, lastMouseY);
                else
                    e.Graphics.DrawLine(pen, lastMouseX, e.Graphics.ClipBounds.Top, lastMouseX, e.Graphics.ClipBounds.Bottom);
            }
        }
    }

}
