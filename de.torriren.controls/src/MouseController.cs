/*
 * Turns mouse input on a Display into view changes on a SurfaceGraph. A button press picks a mode
 * and snapshots the matching surface values, each move sets those values from the snapshot plus
 * the drag distance and re-renders, and release ends the drag. A right click that barely moves
 * raises ContextMenu. The wheel zooms relative to the current angle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace de.torriren.controls
{
  class MouseController
  {
    #region declarations

    private readonly Display display;
    private readonly SurfaceGraph surface;

    private enum OpMode { None, Move, Zoom, Pan};
    private OpMode mode = OpMode.None;

    /// <summary>
    /// Press location; drags measure from here, not from the previous move, so values are set
    /// absolutely from the snapshots.
    /// </summary>
    private Point downPos;
    // für Move
    private OpenTK.Vector3 downScreenOffset;
    // für Pan
    private float downCamRotationX;
    private float downObjRotationZ;
    // für Zoom
    private float downZoomAngle;

    #endregion

    public event MouseEventHandler ContextMenu;

    public MouseController(Display display, SurfaceGraph surface)
    {
      this.display = display;
      this.surface = surface;

      display.MouseDown += Display_MouseDown;
      display.MouseMove += Display_MouseMove;
      display.MouseUp += Display_MouseUp;
      display.MouseWheel += Display_MouseWheel;
    }

    #region event handling

    /// <summary>
    /// Left pans, right moves, middle zooms; other buttons leave the mode as it was.
    /// </summary>
    private void Display_MouseDown(object sender, MouseEventArgs e)
    {
      downPos = e.Location;
      if (e.Button == MouseButtons.Left)
      {
        mode = OpMode.Pan;
        downObjRotationZ = surface.SurfaceZRotation;
        downCamRotationX = surface.CameraXRotation;
      }
      else if (e.Button == MouseButtons.Right)
      {
        mode = OpMode.Move;
        downScreenOffset = surface.ScreenOffset;
      }
      else if (e.Button == MouseButtons.Middle)
      {
        mode = OpMode.Zoom;
        downZoomAngle = surface.ZoomAngle;
      }
    }

    private void Display_MouseMove(object sender, MouseEventArgs e)
    {
      // Pixels are scaled so a full width or height is 2 units, and Y is negated because screen Y
      // grows downward; 400px wide with dx=100 gives mdx=0.5.
      int dx = e.X - downPos.X;
      int dy = e.Y - downPos.Y;
      // Bildschirmverschiebungen
      float mdx = dx/(float) display.Width*2;
      float mdy = dy/(float) display.Height*-2;
      switch (mode)
      {
        case OpMode.Pan:
          // Half a width of drag turns the surface 90 degrees.
          surface.SurfaceZRotation = downObjRotationZ + mdx*180f;
          // Tilt stays within 0..90 degrees; dragging up lowers it.
          surface.CameraXRotation = Math.Min(90, Math.Max(0, downCamRotationX - mdy*90f));
          break;
        case OpMode.Move:
          surface.ScreenOffset = downScreenOffset + new OpenTK.Vector3(mdx, mdy, 0);
          break;
        case OpMode.Zoom:
          // A full-height drag up divides the angle by 4, down multiplies it by 4; the result is
          // clamped to 0.5..160 degrees.
          surface.ZoomAngle = Math.Max(0.5f, Math.Min(160, (float) (downZoomAngle*Math.Pow(4, -mdy))));
          break;
        default:
          // No drag in progress, so nothing to render.
          return;
      }
      display.Render();
      display.Update();
    }

    private void Display_MouseUp(object sender, MouseEventArgs e)
    {
      mode = OpMode.None;
      int dx = e.X - downPos.X;
      int dy = e.Y - downPos.Y;
      // A right release within 2 pixels of the press counts as a click.
      if (e.Button == MouseButtons.Right && Math.Abs(dx) <= 2 && Math.Abs(dy) <= 2)
        if (ContextMenu != null)
          ContextMenu(this, e);
    }

    private void Display_MouseWheel(object sender, MouseEventArgs e)
    {
      // One notch (Delta 120) gives 0.24, shrinking the angle by 2^-0.24, about 15%.
      float delta = e.Delta/500f;
      surface.ZoomAngle = Math.Max(0.5f, Math.Min(160, (float) (surface.ZoomAngle*Math.Pow(2, -delta))));
      display.Render();
      display.Update();
    }

    #endregion

    #region control methods

    public void ResetMove()
    {
      surface.ScreenOffset = OpenTK.Vector3.Zero;
    }

    /// <summary>
    /// 20 is the zoom angle SurfaceGraph sets on construction.
    /// </summary>
    public void ResetZoom()
    {
      surface.ZoomAngle = 20;
    }

    public void ResetPan()
    {
      surface.CameraXRotation = 40;
      surface.SurfaceZRotation = 15;
    }

    #endregion
  }
}
