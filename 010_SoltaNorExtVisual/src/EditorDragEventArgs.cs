using System.Windows.Forms;

namespace SoltaNor.Ext.Visual
{
    /// <summary>
    /// Drag arguments extended with the drop point in workspace coordinates.
    /// </summary>
    public class EditorDragEventArgs : DragEventArgs
    {
        private readonly System.Drawing.PointF location;

        public EditorDragEventArgs(DragEventArgs e, IEditor editor)
            : base(e.Data, e.KeyState, e.X, e.Y, e.AllowedEffect, e.Effect)
        {
            // X and Y are passed through from the drag event without conversion to client
            // coordinates, unlike the node drop handler in Editor, which converts them first.
            location = new System.Drawing.PointF(editor.PixelToWorkspaceX(e.X), editor.PixelToWorkspaceY(e.Y));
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
    }
}
