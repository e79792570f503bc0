using System;
using System.Drawing;

namespace SoltaNor.Ext.Visual
{
    /// <summary>
    /// Event data of IPainter.PaintOverlay: the graphics the graph was just painted on, still in
    /// workspace coordinates.
    /// </summary>
    public class GraphPaintEventArgs : EventArgs
    {
        private readonly Graphics graphics;

        public GraphPaintEventArgs(Graphics graphics)
        {
            this.graphics = graphics;
        }

        public Graphics Graphics
        {
            get { return graphics; }
        }
    }
}
