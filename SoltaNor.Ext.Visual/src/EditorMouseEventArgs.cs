/*
 * Mouse event data for the editor. The constructor copies the raw event, converts its pixel
 * position to workspace coordinates through the editor and hit-tests the editor's document at that
 * point, storing the node, port and pin it reports. All of this is computed once at construction,
 * and the editor's document must be set because HitTest is called on it.
 */
using System.Windows.Forms;
using SoltaNor.Core;

namespace SoltaNor.Ext.Visual
{
    public class EditorMouseEventArgs : MouseEventArgs
    {
        private readonly System.Drawing.PointF location;
        private readonly INode node;
        private readonly IPort port;
        private readonly Pin pin;

        public EditorMouseEventArgs(MouseEventArgs e, IEditor editor)
            : base(e.Button, e.Clicks, e.X, e.Y, e.Delta)
        {
            this.location = new System.Drawing.PointF(editor.PixelToWorkspaceX(e.X), editor.PixelToWorkspaceY(e.Y));
            editor.GraphDocument.HitTest(location.X, location.Y, out node, out port, out pin);
        }

        public System.Drawing.PointF WorkspaceLocation
        {
            get { return location; }
        }

        public float WorkspaceX
        {
            get { return location.X; }
        }

        public float WorkspaceY
        {
            get { return location.Y; }
        }

        
        public INode Node
        {
            get { return node; }
        }

        public IPort Port
        {
            get { return port; }
        }

        public Pin Pin
        {
            get { return pin; }
        }
    }
}
