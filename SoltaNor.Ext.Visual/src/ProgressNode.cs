/*
 * Shows a node's progress as a bar filled across its visualization area. The visualization is
 * built once, the first time the "DNVisual:VisualNode" extension is used. Subclasses can adjust it
 * in InitVisualization before it is attached. Each later change to Progress repaints the area.
 */
using SoltaNor.Core;
using System;
using SoltaNor.Model;
using System.Drawing;

namespace SoltaNor.Ext.Visual {
    public abstract class ProgressNode : StreamNode {
        private NodeVisualization nVis;
        private float progress = 0;

        protected ProgressNode() : base() {
            Parallelizing = Parallelizing.MultiThreaded;
        }

        protected override void BeforeUseExtension(string id) {
            // The null check keeps repeated uses of the extension from building a second
            // visualization for the same node.
            if (id == "DNVisual:VisualNode" && nVis == null) {
                nVis = new NodeVisualization((GraphVisualization)Parent.GetLoadedExtension("DNVisual:VisualGraph"));
                nVis.ClientHeight = 8;
                nVis.ClientWidth = 48;
                nVis.UseCaptionWidth = true;
                nVis.CustomAreaPaint += this.PaintCustomArea;

                InitVisualization(nVis);

                AttachExtension(nVis);
            }
        }

        protected virtual void InitVisualization(NodeVisualization nVis) {

        }

        public float Progress {
            get {
                return progress;
            }

            set {
                progress = value;
                // Before the visualization exists, the value is only stored, and the first paint
                // draws it.
                if (nVis != null) {
                    nVis.RepaintCustomArea();
                }
            }
        }
        private void PaintCustomArea(object sender, System.Windows.Forms.PaintEventArgs e) {
            RectangleF rect = nVis.ClientRectangle;
            if (rect.Height > 0) {
                // Progress works as a fraction of the width; for example, a 48-pixel area at 0.25
                // gives a 12-pixel bar.
                float width = rect.Width * progress;
                e.Graphics.FillRectangle(SystemBrushes.Highlight, rect.X, rect.Y, width, rect.Height);
            }
        }
    }
}
