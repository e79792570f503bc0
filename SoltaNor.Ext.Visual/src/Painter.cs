/*
 * Draws a graph visualization onto its editor's view control, or into a bitmap, by delegating each
 * element to the current theme. Full repaints go through OnPaint, which applies the editor's
 * offset and zoom. It then draws the background, then every node's connections, then every node,
 * then the overlay event. Incremental calls draw directly on the control, or into the active
 * animation buffer. Animation uses a fixed order: PrepareAnimation snapshots the scene,
 * StartAnimationStep and EndAnimationStep wrap each frame, and EndAnimation releases the snapshot
 * and repaints.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.Model;
using SoltaNor.Ext.Visual.Properties;

namespace SoltaNor.Ext.Visual
{
    public class Painter : IPainter
    {
        /// <summary>
        /// A private buffer context owned by this painter. It is used for the custom-area repaint
        /// and for animation frames.
        /// </summary>
        private readonly BufferedGraphicsContext bgc = new BufferedGraphicsContext();
        private GraphVisualization gVis;
        private ITheme theme;
        /// <summary>
        /// Non-null only between StartAnimationStep and EndAnimationStep. While set, GetGraphics
        /// returns its Graphics, and callers must not dispose it.
        /// </summary>
        private BufferedGraphics currentBG;
        private Graphics currentTarget;
        /// <summary>
        /// A snapshot of the fully painted view made by PrepareAnimation, which StartAnimationStep
        /// copies under each frame.
        /// </summary>
        private Bitmap buffer;
        /// <summary>
        /// Set when an animation step starts and cleared in EndAnimation. While it is set,
        /// single-node and custom-area repaints are skipped.
        /// </summary>
        private bool animation;

        /// <summary>
        /// Raised at the end of PaintGraph with the transformed Graphics, so handlers draw in
        /// workspace coordinates on top of nodes.
        /// </summary>
        public event EventHandler<GraphPaintEventArgs> PaintOverlay;

        public GraphVisualization GraphVisualization
        {
            get { return gVis; }
            set { gVis = value; }
        }

        /// <summary>
        /// Does nothing when there is no view control. When imidiate is true it uses Refresh, which
        /// repaints synchronously; otherwise it uses Invalidate, which queues a repaint. Either
        /// call is marshalled to the UI thread when needed.
        /// </summary>
        public void Paint(bool imidiate)
        {
            Control viewControl = ViewControl;
            if (viewControl == null) return;

            SimpleMethod refresh = imidiate ? (SimpleMethod)viewControl.Refresh : viewControl.Invalidate;
            if (viewControl.InvokeRequired)
                viewControl.Invoke(refresh);
            else
                refresh();
        }

        public void PaintNode(NodeVisualization nVis)
        {
            if (animation) return;

            Control viewControl = ViewControl;
            if (viewControl == null) return;
            if (viewControl.InvokeRequired)
            {
                // Re-enters this same method on the UI thread and returns, so the drawing below
                // runs only on the control's thread.
                viewControl.Invoke(new Action<NodeVisualization>(PaintNode), new object[] { nVis });
                return;
            }

            Graphics g = GetGraphics();
            if (g != null)
            {
                PaintNodeWithGraphics(g, nVis);
                // Graphics from GetGraphics are disposed only when they were freshly created, not
                // when they belong to the animation buffer.
                if (currentBG == null) g.Dispose();
            }
        }

        /// <summary>
        /// Redraws only the node's custom area through a buffered surface clipped to its pixel
        /// rectangle. It skips nodes without a custom area and areas that lie entirely outside the
        /// visible client area.
        /// </summary>
        public void PaintNodeCustomArea(NodeVisualization nVis)
        {
            Control viewControl = ViewControl;
            if (animation) return;
            if (!nVis.CustomArea) return;
            if (viewControl == null) return;
            if (viewControl.InvokeRequired)
            {
                viewControl.Invoke(new Action<NodeVisualization>(PaintNodeCustomArea), new object[] { nVis });
                return;
            }

            Graphics g = null;
            try { g = ViewControl.CreateGraphics(); }
            catch(Exception) { }
            if (g != null)
            {
                // Converts the node's workspace rectangle to pixels, so that the intersection test
                // and the buffer size are in control coordinates.
                Rectangle rect = this.Editor.WorkspaceToPixel(nVis.ClientRectangle);
                if (viewControl.ClientRectangle.IntersectsWith(rect))
                {
                    BufferedGraphics bg = bgc.Allocate(g, rect);
                    // The buffer is transformed the same way as the full view, so the theme draws
                    // the area at its workspace position.
                    TransformGraphics(bg.Graphics);
                    theme.DrawNodeCustomArea(bg.Graphics, nVis);
                    bg.Render();
                    bg.Dispose();
                }
                g.Dispose();
            }
        }

        /// <summary>
        /// Draws a connection from a port to a free point, such as one following the pointer.
        /// Nothing is drawn if the port has no visualization.
        /// </summary>
        public void PaintConnection(IPort p, float x, float y)
        {
            Graphics g = GetGraphics();
            if (g != null)
            {
                PortVisualization pVis = PortVisualization.GetFrom(p);
                if (pVis != null)
                    theme.DrawConnection(g, pVis, x, y);
                if (currentBG == null) g.Dispose();
            }
        }

        public void PaintConnection(IPort p1, IPort p2)
        {
            Graphics g = GetGraphics();
            if (g != null)
            {
                theme.DrawConnection(g, PortVisualization.GetFrom(p1), PortVisualization.GetFrom(p2), true);
                if (currentBG == null) g.Dispose();
            }
        }

        public void PaintSelectionRectangle(RectangleF rect)
        {
            Graphics g = GetGraphics();
            if (g != null)
            {
                theme.DrawSelectionRectangle(g, rect);
                if (currentBG == null) g.Dispose();
            }
        }

        /// <summary>
        /// Setting the theme queues a full repaint. Any theme value is accepted, including null,
        /// which makes OnPaint draw nothing.
        /// </summary>
        public ITheme Theme
        {
            get { return theme; }
            set
            {
                theme = value;
                Paint(false);
            }
        }

        /// <summary>
        /// Renders the whole scene once into a bitmap the size of the client area, through the
        /// normal OnPaint path. Later animation frames reuse this bitmap instead of repainting
        /// everything.
        /// </summary>
        public void PrepareAnimation()
        {
            Control viewControl = ViewControl;
            if (viewControl == null) return;
            buffer = new Bitmap(viewControl.ClientSize.Width, viewControl.ClientSize.Height);
            Graphics g = Graphics.FromImage(buffer);
            // The bitmap is drawn with the offset and zoom already applied, so it is pixel-aligned
            // with the control.
            OnPaint(this, new PaintEventArgs(g, viewControl.ClientRectangle));
            g.Dispose();
        }

        /// <summary>
        /// Must follow PrepareAnimation, because it copies the buffer. It blits the snapshot before
        /// the transform is applied, then transforms the buffer so that frame drawing uses
        /// workspace coordinates.
        /// </summary>
        public void StartAnimationStep()
        {
            Control viewControl = ViewControl;
            if (viewControl == null) return;
            animation = true;
            currentTarget = viewControl.CreateGraphics();
            currentBG = bgc.Allocate(currentTarget, viewControl.ClientRectangle);
            Graphics g = currentBG.Graphics;
            g.DrawImageUnscaled(buffer, 0, 0);
            TransformGraphics(g);
        }

        /// <summary>
        /// Presents the frame to the control and releases both the buffer and the control Graphics.
        /// Clearing currentBG makes GetGraphics create fresh surfaces again.
        /// </summary>
        public void EndAnimationStep()
        {
            if (currentBG != null)
            {
                currentBG.Render();
                currentBG.Dispose();
                currentBG = null;
                currentTarget.Dispose();
                currentTarget = null;
            }
        }

        /// <summary>
        /// Does nothing unless PrepareAnimation created a buffer. The synchronous repaint runs
        /// before the animation flag is cleared.
        /// </summary>
        public void EndAnimation()
        {
            if (buffer != null)
            {
                buffer.Dispose();
                buffer = null;
                Paint(true);
                animation = false;
            }
        }

        /// <summary>
        /// The control's paint handler. It draws the entire view into a buffer the size of the
        /// control and renders it at once. Any exception is traced instead of being rethrown. The
        /// lookups before the try block run unguarded.
        /// </summary>
        public void OnPaint(object sender, PaintEventArgs e)
        {
            IGraphDocument gd = gVis.GraphDocument;
            if (gd == null) return;
            Control viewControl = ViewControl;
            if (viewControl == null) return;

            try
            {
                if (e == null)
                    throw new ArgumentNullException("e");
                if (theme == null)
                    return;

                Graphics g = e.Graphics;
                // Uses the shared buffered-graphics manager rather than the painter's own context.
                BufferedGraphics bg = BufferedGraphicsManager.Current.Allocate(g, new Rectangle(0, 0, viewControl.Width, viewControl.Height));
                Graphics gb = bg.Graphics;
                TransformGraphics(gb);

                PaintBackground(gb);
                PaintGraph(gb);

                bg.Render();
                bg.Dispose();
            }
            catch (Exception ex)
            {
                CoreTrace.Error(621, Resources.Painter_OnPaint_UnknownException, ex);
            }
        }

        /// <summary>
        /// Renders the graph off-screen at a given scale, with a margin around the bounding box.
        /// The bitmap starts transparent, so the background appears only when requested.
        /// </summary>
        public Bitmap CreateBitmap(float scale, float margin, Boolean paintBackground)
        {
            RectangleF boundingBox = this.GraphVisualization.GetBoundingBox();

            // The margin is added on both sides before scaling and rounded up, with a minimum of
            // 1. For example, a 100×50 box with margin 10 and scale 2 gives ceil(120×2) = 240 by
            // ceil(70×2) = 140 pixels.
            int width = Math.Max(1, (int)Math.Ceiling((boundingBox.Width + margin * 2d) * scale));
            int height = Math.Max(1, (int)Math.Ceiling((boundingBox.Height + margin * 2d) * scale));

            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            Graphics g = Graphics.FromImage(bitmap);
            g.Clear(Color.Transparent);

            // With the default prepend order, the translation applies first. The bounding box's
            // top-left corner moves to (margin, margin) and is then scaled, so it lands at
            // margin×scale pixels.
            g.ScaleTransform(scale, scale);
            g.TranslateTransform(margin - boundingBox.Left, margin - boundingBox.Top);

            if (paintBackground)
                PaintBackground(g);
            PaintGraph(g);

            g.Dispose();

            return bitmap;
        }

        private IEditor Editor
        {
            get
            {
                if (gVis != null && gVis.GraphDocument != null)
                    return gVis.GraphDocument.Editor;
                return null;
            }
        }

        private Control ViewControl
        {
            get
            {
                IEditor editor = this.Editor;
                if (editor != null && editor.Control != null && editor.Control.ViewControl != null)
                    return editor.Control.ViewControl;
                return null;
            }
        }

        /// <summary>
        /// Maps workspace to pixels as point×Zoom minus Offset, because the prepended scale applies
        /// before the translation. For example, with zoom 2 and offset (30, 0), the point (100, 50)
        /// maps to (170, 100). The editor must be set.
        /// </summary>
        private void TransformGraphics(Graphics g)
        {
            EditorControl ec = this.Editor.Control;
            g.TranslateTransform(-ec.OffsetX, -ec.OffsetY);
            g.ScaleTransform(ec.Zoom, ec.Zoom);
        }

        /// <summary>
        /// Returns the animation frame's Graphics when a step is active. Otherwise it returns a new
        /// transformed Graphics for the control, or null if creating one fails. The caller disposes
        /// only the second kind.
        /// </summary>
        private Graphics GetGraphics()
        {
			if (currentBG != null)
			{
				return currentBG.Graphics;
			}
			else
			{
				try
				{
					Graphics g2 = ViewControl.CreateGraphics();
					TransformGraphics(g2);
					return g2;
				}
				catch (Exception)
				{
					return null;
				}
			}
        }

        private void PaintBackground(Graphics g)
        {
            theme.DrawBackground(g);
        }

        /// <summary>
        /// Draws all connections before any node, so nodes cover the connection lines. Both loops
        /// run from the last node to the first, so earlier nodes end up on top.
        /// </summary>
        private void PaintGraph(Graphics g)
        {
            if (gVis.GraphDocument == null) return;
            IGraph graph = gVis.GraphDocument.Graph;

            INode[] nodes = graph.ToArray();
            for (int i = nodes.Length - 1; i >= 0; i--)
            {
                PaintNodeConnectionsWithGraphics(g, nodes[i]);
            }

            for (int i = nodes.Length - 1; i >= 0; i--)
            {
                NodeVisualization nVis = NodeVisualization.GetFrom(nodes[i]);               
                PaintNodeWithGraphics(g, nVis);
            }

            if (PaintOverlay != null)
                PaintOverlay(this, new GraphPaintEventArgs(g));
        }

        /// <summary>
        /// The node body comes from the node's own paint handler if it has one, otherwise from the
        /// theme. The PortsOnTop setting decides whether the body is drawn before or after the
        /// ports, and the custom area is always drawn last.
        /// </summary>
        private void PaintNodeWithGraphics(Graphics g, NodeVisualization nVis)
        {
            IGraphDocument gd = gVis.GraphDocument;
            INode node = nVis.OwnerNode;
            if (gd == null) return;

			NodePaintHandler nph = nVis.PaintHandler ?? theme.DrawNode;
            if (this.GraphVisualization.PaintProperties.PortsOnTop)
                nph(g, nVis, node == gd.SelectedNode, gd.IsNodeSecondarySelected(node));

            #region Input ports
            foreach (InPort port in node.GetChildrenByType<InPort>())
            {
                PortVisualization pVis = PortVisualization.GetFrom(port);

                // Outside a connect gesture, or without a selected port, ports are drawn in their
                // normal state.
                if (!gd.IsConnectingInProgress || gd.SelectedPort == null)
                {
                    theme.DrawPort(g, pVis, false);
                    continue;
                }

                Type commonType;
                // While connecting, a port that the selected port cannot connect to is drawn as
                // disabled.
                bool disabled = !gd.SelectedPort.IsConnectableTo(port, out commonType);
                theme.DrawPort(g, pVis, disabled);
            }
            #endregion
            #region Output ports

            foreach (OutPort port in node.GetChildrenByType<OutPort>())
            {
                PortVisualization pVis = PortVisualization.GetFrom(port);

                if (!gd.IsConnectingInProgress || gd.SelectedPort == null)
                {
                    theme.DrawPort(g, pVis, false);
                    continue;
                }

                Type commonType;
                bool disabled = !gd.SelectedPort.IsConnectableTo(port, out commonType);
                theme.DrawPort(g, pVis, disabled);
            }
            #endregion

			if (!this.GraphVisualization.PaintProperties.PortsOnTop)
				nph(g, nVis, node == gd.SelectedNode, gd.IsNodeSecondarySelected(node));

			if (nVis.CustomArea)
				theme.DrawNodeCustomArea(g, nVis);
        }

        /// <summary>
        /// Each connection is drawn once, from its input side. Connections whose output port
        /// belongs to a node in a different graph are skipped.
        /// </summary>
        private void PaintNodeConnectionsWithGraphics(Graphics g, INode node)
        {
            IGraphDocument gd = gVis.GraphDocument;
            if (gd == null) return;

            foreach (InPort input in node.GetChildrenByType<InPort>())
            {
                if (!input.IsConnected || input.ConnectedOutPort.Parent.Graph != node.Graph) continue;
                PortVisualization inputVis = PortVisualization.GetFrom(input);
                PortVisualization outputVis = PortVisualization.GetFrom(input.ConnectedOutPort);

                // The connection is highlighted when its input port is the selected port.
                bool selected = gd.SelectedPort == input;
                theme.DrawConnection(g, inputVis, outputVis, selected);

                // Pins are drawn on top of their own connection only while pins are visible.
                if (!gd.IsPinVisible) continue;
                foreach (Pin pin in inputVis.Pins)
                {
                    bool selectedPin = gd.SelectedPin == pin;
                    theme.DrawPin(g, pin, selectedPin);
                }
            }
        }        
    }
}
