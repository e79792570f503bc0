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
            // X and Y are passed through from the drag event in screen coordinates; the workspace
            // location is computed after converting them to client coordinates, as in Editor.
            System.Drawing.Point client = editor.Control.ViewControl.PointToClient(new System.Drawing.Point(e.X, e.Y));
            location = new System.Drawing.PointF(editor.PixelToWorkspaceX(client.X), editor.PixelToWorkspaceY(client.Y));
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
