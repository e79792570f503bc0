/*
 * Draws one image through a single affine transform built from offset, zoom and rotation, and maps
 * mouse positions back through its inverse for panning, zooming at the cursor and selecting pixel
 * corners. SetView is the only place that changes the view: it clamps the zoom, skips unchanged
 * values, repaints and raises ViewChanged. User actions go through UserSetView, which sends a
 * bound control's changes to its master. The control then follows the master through that master's
 * ViewChanged event. Tool buttons are laid out again on every paint and every hit test from the
 * visible tools, so painting and clicking always use the same rectangles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace de.torriren.controls
{
    /// <summary>
    /// Reports the new view of a ZoomPictureBox after zoom, offset or rotation changed.
    /// </summary>
    public delegate void ViewStateChangeHandler(ZoomPictureBox.ViewState state);

    /// <summary>
    /// Shows an image that can be zoomed (wheel, tool buttons), panned (drag), rotated and
    /// selected (rectangle or line, in image pixels), with an overlay of thirds or pixel measures.
    /// While bound to its Master it follows the master's view.
    /// </summary>
    public class ZoomPictureBox : UserControl
    {
        public enum SelectionStates { None, Rectangle, Line }

        public enum OverlayMode { THIRD, PixelMeasures2 }

        /// <summary>
        /// The offset is in image pixels from the centred position, the scale factor in screen
        /// pixels per image pixel, the rotation in degrees.
        /// </summary>
        public class ViewState
        {
            public float ImageOffsetX, ImageOffsetY, ScaleFactor, Rotation;
        }

        private enum Tool { ZoomIn, ZoomOut, Zoom1, ZoomFit, RotateLeft, RotateRight, Measure, SelectRect, SelectLine, ClearSelection, Bind }

        private const int BUTTON_HEIGHT = 20;
        /// <summary>
        /// Clamp limits for zoom, so zoom stays between 1/64 and 64 screen pixels per image pixel.
        /// </summary>
        private const float MIN_ZOOM = 1 / 64f, MAX_ZOOM = 64f;

        private Image image;
        private float zoom = 1f, rotation;
        private PointF imageOffset;
        private SelectionStates selectionState;
        private Point selectionPoint1, selectionPoint2;
        /// <summary>
        /// A null selectTool means a left drag pans; hoverTool is the button under the mouse, used
        /// only for highlighting.
        /// </summary>
        private Tool? selectTool, hoverTool;
        private bool measureOn, panning, selecting, waitingAnimation, isBoundToMaster;
        /// <summary>
        /// lastMouse is the previous drag position in screen pixels; mouseImage is the image pixel
        /// under the cursor, shown in the info box.
        /// </summary>
        private Point lastMouse, mouseImage;
        private ZoomPictureBox master;
        /// <summary>
        /// Each tick advances waitStep, which sets the phase of the spinner drawn in PaintWaiting.
        /// </summary>
        private readonly Timer waitTimer = new Timer { Interval = 50 };
        private int waitStep;

        public event EventHandler SelectionChanged;
        public event ViewStateChangeHandler ViewChanged;
        public event EventHandler IsBoundToMasterChanged;

        public ZoomPictureBox()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            waitTimer.Tick += (s, e) => { waitStep++; Invalidate(); };
            InterpolationMode = InterpolationMode.HighQualityBilinear;
            ButtonBack1 = SystemColors.Control; ButtonBack2 = SystemColors.ControlDark;
            ButtonBackDisabled1 = SystemColors.ControlLight; ButtonBackDisabled2 = SystemColors.Control;
            ButtonBackHover1 = SystemColors.ControlLightLight; ButtonBackHover2 = SystemColors.ControlDark;
            ButtonBackSwitched1 = SystemColors.ControlDark; ButtonBackSwitched2 = SystemColors.ControlLight;
            ButtonBorder = ButtonBorderDisabled = SystemColors.ControlDark;
            ButtonBorderHover = ButtonBorderSwitched = SystemColors.ControlDarkDark;
            InfoBackgroundColor = OrientationBackgroundColor = SystemColors.Window;
            InfoForegroundColor = OrientationForegroundColor = SystemColors.WindowText;
        }

        #region Properties

        /// <summary>
        /// The caller keeps the image; setting the same image again repaints it (e.g. after a
        /// palette change).
        /// </summary>
        public Image Image
        {
            get { return image; }
            // Always repaints, even when the same image object is assigned again.
            set { image = value; Invalidate(); }
        }

        public float Zoom
        {
            get { return zoom; }
            // These setters call SetView, not UserSetView, so they change this control directly
            // even while it is bound; the master is not told.
            set { SetView(imageOffset, value, rotation); }
        }

        public float Rotation
        {
            get { return rotation; }
            set { SetView(imageOffset, zoom, value); }
        }

        public PointF ImageOffset
        {
            get { return imageOffset; }
            set { SetView(value, zoom, rotation); }
        }

        public bool ShowZoomLevelTools { get; set; }
        public bool ShowMeasureTools { get; set; }
        public bool ShowRotationTools { get; set; }
        public bool ShowSelectionTools { get; set; }
        public bool AllowLineSelection { get; set; }
        public OverlayMode Overlay { get; set; }
        public bool AllwaysShowOverlay { get; set; }
        public bool SuppressInterpolation { get; set; }
        public InterpolationMode InterpolationMode { get; set; }

        public SelectionStates SelectionState { get { return selectionState; } }
        public Point SelectionPoint1 { get { return selectionPoint1; } }
        public Point SelectionPoint2 { get { return selectionPoint2; } }
        public Rectangle Selection { get { return ControlTools.CalcRectangle(selectionPoint1, selectionPoint2); } }

        /// <summary>
        /// The view this control follows while IsBoundToMaster is set.
        /// </summary>
        public ZoomPictureBox Master
        {
            get { return master; }
            set
            {
                // Unsubscribes from the old master first, so the control is never driven by two
                // masters at once.
                if (master != null) master.ViewChanged -= MasterViewChanged;
                master = value;
                if (master != null) master.ViewChanged += MasterViewChanged;
                // Takes the new master's view at once if bound; otherwise nothing changes until
                // binding is switched on.
                FollowMaster();
                Invalidate();
            }
        }

        public bool IsBoundToMaster
        {
            get { return isBoundToMaster; }
            set
            {
                // The early return keeps IsBoundToMasterChanged from firing when the value does
                // not change.
                if (isBoundToMaster == value) return;
                isBoundToMaster = value;
                FollowMaster();
                Invalidate();
                if (IsBoundToMasterChanged != null) IsBoundToMasterChanged(this, EventArgs.Empty);
            }
        }

        public bool WaitingAnimation
        {
            get { return waitingAnimation; }
            // Starting or stopping the timer starts or stops the animation; waitStep keeps its
            // value, so the spinner resumes where it stopped.
            set { waitingAnimation = value; waitTimer.Enabled = value; Invalidate(); }
        }

        /// <summary>
        /// Dims the image while the waiting animation runs.
        /// </summary>
        public bool WaitingAnimationBlend { get; set; }

        public int WaitAnimationInterval
        {
            get { return waitTimer.Interval; }
            set { waitTimer.Interval = value; }
        }

        public Color ButtonBack1 { get; set; }
        public Color ButtonBack2 { get; set; }
        public Color ButtonBackDisabled1 { get; set; }
        public Color ButtonBackDisabled2 { get; set; }
        public Color ButtonBackHover1 { get; set; }
        public Color ButtonBackHover2 { get; set; }
        public Color ButtonBackSwitched1 { get; set; }
        public Color ButtonBackSwitched2 { get; set; }
        public Color ButtonBorder { get; set; }
        public Color ButtonBorderDisabled { get; set; }
        public Color ButtonBorderHover { get; set; }
        public Color ButtonBorderSwitched { get; set; }
        public Color InfoBackgroundColor { get; set; }
        public Color InfoForegroundColor { get; set; }
        public Color OrientationBackgroundColor { get; set; }
        public Color OrientationForegroundColor { get; set; }

        #endregion

        #region View and selection

        /// <summary>
        /// Sets the selection without raising SelectionChanged.
        /// </summary>
        public void SetSelection(Point p1, Point p2, SelectionStates state)
        {
            // Neither point is clamped to the image here, unlike points taken from the mouse.
            selectionPoint1 = p1;
            selectionPoint2 = p2;
            selectionState = state;
            Invalidate();
        }

        private void SetView(PointF offset, float newZoom, float newRotation)
        {
            // Clamps before comparing, so zooming in again at 64 counts as no change and raises no
            // event.
            newZoom = Math.Max(MIN_ZOOM, Math.Min(MAX_ZOOM, newZoom));
            // Returning on an unchanged view also ends chains of controls that follow each other,
            // since a follower that already shows the view raises nothing.
            if (offset == imageOffset && newZoom == zoom && newRotation == rotation) return;
            imageOffset = offset;
            zoom = newZoom;
            rotation = newRotation;
            Invalidate();
            // Fields are updated before handlers run, so a handler that reads Zoom or ImageOffset
            // sees the new view.
            if (ViewChanged != null)
                ViewChanged(new ViewState { ImageOffsetX = offset.X, ImageOffsetY = offset.Y, ScaleFactor = newZoom, Rotation = newRotation });
        }

        /// <summary>
        /// A bound control hands the user's changes to its master and follows it from there.
        /// </summary>
        private void UserSetView(PointF offset, float newZoom, float newRotation)
        {
            // When bound, this control changes only later, when the master's ViewChanged reaches
            // MasterViewChanged through the subscription made in the Master setter.
            if (isBoundToMaster && master != null) master.SetView(offset, newZoom, newRotation);
            else SetView(offset, newZoom, newRotation);
        }

        private void MasterViewChanged(ViewState state)
        {
            // The subscription stays while unbound, so this check is what stops an unbound control
            // from following.
            if (isBoundToMaster) SetView(new PointF(state.ImageOffsetX, state.ImageOffsetY), state.ScaleFactor, state.Rotation);
        }

        private void FollowMaster()
        {
            if (isBoundToMaster && master != null) SetView(master.imageOffset, master.zoom, master.rotation);
        }

        private Rectangle ViewArea
        {
            get { return new Rectangle(Padding.Left, Padding.Top, ClientSize.Width - Padding.Horizontal, ClientSize.Height - Padding.Vertical); }
        }

        /// <summary>
        /// Image pixels to screen: the image centre, moved by the offset, sits at the view centre.
        /// </summary>
        private Matrix ImageToScreen(PointF offset, float scale, float angle)
        {
            var area = ViewArea;
            var m = new Matrix();
            m.Translate(area.Left + area.Width / 2f, area.Top + area.Height / 2f);
            m.Rotate(angle);
            m.Scale(scale, scale);
            // Matrix operations apply to points in reverse order: shift by minus the image centre
            // plus the offset, scale, rotate, then move to the view centre. Example: a 200x100
            // image with offset 0, zoom 2 and a 400x300 view at 0,0 maps image point (150,50) to
            // (50,0), then (100,0), then (300,150). This needs a non-null image.
            m.Translate(-image.Width / 2f + offset.X, -image.Height / 2f + offset.Y);
            return m;
        }

        private PointF ScreenToImage(Point p)
        {
            var pts = new PointF[] { p };
            // Matrix wraps a GDI+ object, so it is disposed after the inverse transform.
            using (var m = ImageToScreen(imageOffset, zoom, rotation))
            {
                m.Invert();
                m.TransformPoints(pts);
            }
            return pts[0];
        }

        /// <summary>
        /// The nearest pixel corner to a screen point, inside the image.
        /// </summary>
        private Point ScreenToImageCorner(Point p)
        {
            var q = ScreenToImage(p);
            // Rounds to the nearest corner and clamps to 0..Width and 0..Height, so a selection
            // can reach the right and bottom edges. For example, image point (10.6, -3) becomes
            // (11, 0).
            return new Point(Math.Max(0, Math.Min(image.Width, (int)Math.Round(q.X))),
                             Math.Max(0, Math.Min(image.Height, (int)Math.Round(q.Y))));
        }

        /// <summary>
        /// Zooms so that the image point under the screen point s stays there.
        /// </summary>
        private void ZoomAt(float newZoom, Point s)
        {
            // Clamps first, so the offset is computed for the zoom that is actually applied.
            newZoom = Math.Max(MIN_ZOOM, Math.Min(MAX_ZOOM, newZoom));
            var q = ScreenToImage(s);
            var area = ViewArea;
            // Takes the screen vector from the view centre to s and undoes rotation and the new
            // scale to get it in image units. Solving q - centre + offset = v gives the offset
            // that keeps q under s.
            var v = new PointF[] { new PointF(s.X - area.Left - area.Width / 2f, s.Y - area.Top - area.Height / 2f) };
            using (var m = new Matrix())
            {
                m.Rotate(rotation);
                m.Scale(newZoom, newZoom);
                m.Invert();
                m.TransformVectors(v);
            }
            // Worked example: a 200x100 image in a 400x300 view, zoom going from 1 to 2, s =
            // (300,150). Then q = (200,50), v = (50,0) and the offset is (50-200+100, 0-50+50) =
            // (-50,0). Mapping q again gives (50,0)×2 + (200,150) = (300,150).
            UserSetView(new PointF(v[0].X - q.X + image.Width / 2f, v[0].Y - q.Y + image.Height / 2f), newZoom, rotation);
        }

        private void ZoomToFit()
        {
            var area = ViewArea;
            double a = rotation * Math.PI / 180;
            // bw and bh are the bounding box of the rotated image; at 90 degrees they are the
            // image height and width.
            double bw = Math.Abs(Math.Cos(a)) * image.Width + Math.Abs(Math.Sin(a)) * image.Height;
            double bh = Math.Abs(Math.Sin(a)) * image.Width + Math.Abs(Math.Cos(a)) * image.Height;
            // Resets the offset to centre the image and picks the scale at which the box fits both
            // ways. Example: a 200x100 image in a 400x300 view at 0 degrees gives min(2, 3) = 2.
            UserSetView(PointF.Empty, (float)Math.Min(area.Width / bw, area.Height / bh), rotation);
        }

        #endregion

        #region Tool buttons

        /// <summary>
        /// The yield order is the left-to-right order of the buttons. Bind appears only while a
        /// master is set.
        /// </summary>
        private IEnumerable<Tool> VisibleTools()
        {
            if (ShowZoomLevelTools) { yield return Tool.ZoomIn; yield return Tool.ZoomOut; yield return Tool.Zoom1; yield return Tool.ZoomFit; }
            if (ShowRotationTools) { yield return Tool.RotateLeft; yield return Tool.RotateRight; }
            if (ShowMeasureTools) yield return Tool.Measure;
            if (ShowSelectionTools)
            {
                yield return Tool.SelectRect;
                if (AllowLineSelection) yield return Tool.SelectLine;
                yield return Tool.ClearSelection;
            }
            if (master != null) yield return Tool.Bind;
        }

        private static readonly Dictionary<Tool, string> toolLabels = new Dictionary<Tool, string>
            {
                {Tool.ZoomIn, "+"}, {Tool.ZoomOut, "-"}, {Tool.Zoom1, "1:1"}, {Tool.ZoomFit, "Fit"},
                {Tool.RotateLeft, "-90"}, {Tool.RotateRight, "+90"}, {Tool.Measure, "Grid"},
                {Tool.SelectRect, "Rect"}, {Tool.SelectLine, "Line"}, {Tool.ClearSelection, "Clear"}, {Tool.Bind, "Bind"}
            };

        private IEnumerable<KeyValuePair<Tool, Rectangle>> ToolButtons(Graphics g)
        {
            int x = Padding.Left;
            foreach (var tool in VisibleTools())
            {
                // Each button is at least square and otherwise as wide as its label plus 6.
                // Buttons sit 2 px apart along the top padding.
                int w = Math.Max(BUTTON_HEIGHT, (int)g.MeasureString(toolLabels[tool], Font).Width + 6);
                yield return new KeyValuePair<Tool, Rectangle>(tool, new Rectangle(x, Padding.Top, w, BUTTON_HEIGHT));
                x += w + 2;
            }
        }

        private Tool? ToolAt(Point p)
        {
            // A throwaway Graphics is used so hit testing measures labels exactly as painting
            // does.
            using (var g = CreateGraphics())
                foreach (var b in ToolButtons(g))
                    if (b.Value.Contains(p)) return b.Key;
            return null;
        }

        private bool IsToolEnabled(Tool tool)
        {
            // Bind is always usable and Clear needs a selection; every other tool needs an image.
            if (tool == Tool.Bind) return true;
            if (tool == Tool.ClearSelection) return selectionState != SelectionStates.None;
            return image != null;
        }

        private bool IsToolSwitched(Tool tool)
        {
            switch (tool)
            {
                case Tool.Measure: return measureOn;
                case Tool.Bind: return isBoundToMaster;
                case Tool.SelectRect:
                case Tool.SelectLine: return selectTool == tool;
                default: return false;
            }
        }

        private void RunTool(Tool tool)
        {
            switch (tool)
            {
                // Zooming by 1.25 with an unchanged offset keeps the image point at the view
                // centre in place, since that point is the image centre minus the offset at any
                // scale.
                case Tool.ZoomIn: UserSetView(imageOffset, zoom * 1.25f, rotation); break;
                case Tool.ZoomOut: UserSetView(imageOffset, zoom / 1.25f, rotation); break;
                case Tool.Zoom1: UserSetView(imageOffset, 1f, rotation); break;
                case Tool.ZoomFit: ZoomToFit(); break;
                // Adding 270 instead of subtracting 90 keeps the result non-negative for rotations
                // in 0..360, e.g. 0 becomes 270.
                case Tool.RotateLeft: UserSetView(imageOffset, zoom, (rotation + 270) % 360); break;
                case Tool.RotateRight: UserSetView(imageOffset, zoom, (rotation + 90) % 360); break;
                case Tool.Measure: measureOn = !measureOn; break;
                case Tool.SelectRect:
                // Clicking the active selection tool switches it off; clicking the other one
                // switches to it.
                case Tool.SelectLine: selectTool = selectTool == tool ? (Tool?)null : tool; break;
                case Tool.ClearSelection:
                    // Unlike SetSelection, clearing from the button raises SelectionChanged.
                    selectionState = SelectionStates.None;
                    if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
                    break;
                case Tool.Bind: IsBoundToMaster = !isBoundToMaster; break;
            }
            Invalidate();
        }

        #endregion

        #region Mouse

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Takes focus so that later wheel events reach this control.
            Focus();
            var tool = ToolAt(e.Location);
            if (tool != null)
            {
                if (e.Button == MouseButtons.Left && IsToolEnabled(tool.Value)) RunTool(tool.Value);
                // A press on any button ends here, even on a disabled button or with another mouse
                // button, so it never starts a pan or a selection.
                return;
            }
            if (image == null) return;
            lastMouse = e.Location;
            if (e.Button == MouseButtons.Left && selectTool != null)
            {
                selecting = true;
                // Both points start at the same corner, so a selection without movement has zero
                // size.
                selectionPoint1 = selectionPoint2 = ScreenToImageCorner(e.Location);
                // A right press reaches neither branch and does nothing.
                selectionState = selectTool == Tool.SelectLine ? SelectionStates.Line : SelectionStates.Rectangle;
                Invalidate();
            }
            else if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Middle) panning = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var tool = ToolAt(e.Location);
            if (tool != hoverTool) { hoverTool = tool; Invalidate(); }
            if (image == null) return;
            var q = ScreenToImage(e.Location);
            // Floor gives the pixel that contains the cursor, whereas selections snap to the
            // nearest corner.
            mouseImage = new Point((int)Math.Floor(q.X), (int)Math.Floor(q.Y));
            if (selecting)
            {
                selectionPoint2 = ScreenToImageCorner(e.Location);
            }
            else if (panning)
            {
                // Screen movement becomes image units through the inverse rotation and scale;
                // vectors ignore translation. For example, at zoom 2 and 0 degrees a 10 px drag
                // right adds 5 to the X offset.
                var d = new PointF[] { new PointF(e.X - lastMouse.X, e.Y - lastMouse.Y) };
                using (var m = new Matrix())
                {
                    m.Rotate(rotation);
                    m.Scale(zoom, zoom);
                    m.Invert();
                    m.TransformVectors(d);
                }
                // Updating lastMouse makes each event add only the movement since the previous
                // event.
                lastMouse = e.Location;
                // When bound, the offset goes to the master and imageOffset here updates through
                // the master's event, so the next delta builds on the shared view.
                UserSetView(new PointF(imageOffset.X + d[0].X, imageOffset.Y + d[0].Y), zoom, rotation);
            }
            Invalidate();
        }

        /// <summary>
        /// A click without dragging clears the selection.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Any button release ends panning.
            panning = false;
            if (!selecting) return;
            selecting = false;
            selectionPoint2 = ScreenToImageCorner(e.Location);
            // A release at the start corner removes the selection, and SelectionChanged still
            // fires.
            if (selectionPoint1 == selectionPoint2) selectionState = SelectionStates.None;
            Invalidate();
            if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // Only the sign of Delta counts: each wheel event is one 1.25 step around the cursor.
            if (image == null || e.Delta == 0) return;
            ZoomAt(e.Delta > 0 ? zoom * 1.25f : zoom / 1.25f, e.Location);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            hoverTool = null;
            Invalidate();
        }

        #endregion

        #region Painting

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            g.Clear(BackColor);
            if (image != null)
            {
                // Saves and restores the graphics state so the overlay, info box, waiting spinner
                // and buttons are drawn in plain screen coordinates.
                var saved = g.Save();
                using (var m = ImageToScreen(imageOffset, zoom, rotation))
                {
                    g.Transform = m;
                    g.InterpolationMode = SuppressInterpolation ? InterpolationMode.NearestNeighbor : InterpolationMode;
                    g.PixelOffsetMode = PixelOffsetMode.Half;
                    g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
                }
                g.Restore(saved);
                // Draw order puts the selection over the overlay, then the info and dial. The
                // spinner and buttons come last so the buttons stay on top.
                if (AllwaysShowOverlay || measureOn) PaintOverlay(g);
                PaintSelection(g);
                PaintInfo(g);
                if (ShowRotationTools) PaintOrientation(g);
            }
            if (waitingAnimation) PaintWaiting(g);
            foreach (var b in ToolButtons(g)) PaintButton(g, b.Key, b.Value);
            base.OnPaint(e);
        }

        private PointF[] ToScreen(params PointF[] pts)
        {
            // Transforms the given array in place and returns that same array.
            using (var m = ImageToScreen(imageOffset, zoom, rotation)) m.TransformPoints(pts);
            return pts;
        }

        private void PaintOverlay(Graphics g)
        {
            float w = image.Width, h = image.Height;
            using (var pen = new Pen(Color.FromArgb(160, InfoForegroundColor)))
            using (var brush = new SolidBrush(InfoForegroundColor))
            {
                if (Overlay == OverlayMode.THIRD)
                {
                    // Draws lines at one third and two thirds in each direction, then the image
                    // border.
                    for (int i = 1; i < 3; i++)
                    {
                        g.DrawLines(pen, ToScreen(new PointF(w * i / 3, 0), new PointF(w * i / 3, h)));
                        g.DrawLines(pen, ToScreen(new PointF(0, h * i / 3), new PointF(w, h * i / 3)));
                    }
                    g.DrawPolygon(pen, ToScreen(new PointF(0, 0), new PointF(w, 0), new PointF(w, h), new PointF(0, h)));
                    return;
                }
                // Pixel measures: a grid every 2^n image pixels, at least 40 screen pixels apart.
                int step = 1;
                while (step * zoom < 40) step *= 2;
                // Starts at 0 so the left edge is drawn. The horizontal loop starts at step, so
                // the origin gets only one label.
                for (int x = 0; x <= w; x += step)
                {
                    var p = ToScreen(new PointF(x, 0), new PointF(x, h));
                    g.DrawLines(pen, p);
                    g.DrawString(x.ToString(), Font, brush, p[0]);
                }
                // The step doubles until the grid lines are at least 40 screen pixels apart. At
                // zoom 3 it goes 1, 2, 4, 8, 16, since 16×3 = 48; at zoom 40 or more it stays 1.
                for (int y = step; y <= h; y += step)
                {
                    var p = ToScreen(new PointF(0, y), new PointF(w, y));
                    g.DrawLines(pen, p);
                    g.DrawString(y.ToString(), Font, brush, p[0]);
                }
            }
        }

        private void PaintSelection(Graphics g)
        {
            if (selectionState == SelectionStates.None) return;
            using (var pen = new Pen(Color.Yellow) { DashStyle = DashStyle.Dash })
            {
                if (selectionState == SelectionStates.Line)
                {
                    g.DrawLines(pen, ToScreen(selectionPoint1, selectionPoint2));
                    return;
                }
                var r = Selection;
                g.DrawPolygon(pen, ToScreen(new PointF(r.Left, r.Top), new PointF(r.Right, r.Top), new PointF(r.Right, r.Bottom), new PointF(r.Left, r.Bottom)));
            }
        }

        private void PaintInfo(Graphics g)
        {
            // Example: zoom 1.25 shows "125%" followed by the pixel under the cursor.
            var text = string.Format("{0:0.#}%  {1}, {2}", zoom * 100, mouseImage.X, mouseImage.Y);
            if (selectionState == SelectionStates.Rectangle)
                text += string.Format("  [{0}x{1}]", Selection.Width, Selection.Height);
            else if (selectionState == SelectionStates.Line)
                text += string.Format("  [{0:0.0}]", Math.Sqrt(Math.Pow(selectionPoint2.X - selectionPoint1.X, 2) + Math.Pow(selectionPoint2.Y - selectionPoint1.Y, 2)));
            var size = g.MeasureString(text, Font);
            // The box sits at the bottom left inside the padding, 4 px wider and 2 px taller than
            // the text.
            var r = new RectangleF(Padding.Left, ClientSize.Height - Padding.Bottom - size.Height - 2, size.Width + 4, size.Height + 2);
            using (var back = new SolidBrush(InfoBackgroundColor))
            using (var fore = new SolidBrush(InfoForegroundColor))
            {
                g.FillRectangle(back, r);
                g.DrawString(text, Font, fore, r.Left + 2, r.Top + 1);
            }
        }

        /// <summary>
        /// A small dial whose hand points to the image's top edge.
        /// </summary>
        private void PaintOrientation(Graphics g)
        {
            const int d = 28;
            var r = new Rectangle(ClientSize.Width - Padding.Right - d, ClientSize.Height - Padding.Bottom - d, d, d);
            // Subtracting 90 makes the hand point up at rotation 0 and right at 90. The hand is
            // d/2.5 = 11.2 px long.
            double a = (rotation - 90) * Math.PI / 180;
            var c = new PointF(r.Left + d / 2f, r.Top + d / 2f);
            using (var back = new SolidBrush(OrientationBackgroundColor))
            using (var fore = new Pen(OrientationForegroundColor, 2))
            {
                g.FillEllipse(back, r);
                g.DrawEllipse(fore, r);
                g.DrawLine(fore, c, new PointF(c.X + (float)Math.Cos(a) * d / 2.5f, c.Y + (float)Math.Sin(a) * d / 2.5f));
            }
        }

        private void PaintWaiting(Graphics g)
        {
            if (WaitingAnimationBlend)
                using (var blend = new SolidBrush(Color.FromArgb(128, BackColor))) g.FillRectangle(blend, ClientRectangle);
            var area = ViewArea;
            var c = new PointF(area.Left + area.Width / 2f, area.Top + area.Height / 2f);
            for (int i = 0; i < 12; i++)
            {
                // Twelve dots at 30 degree steps on a radius of 20 around the view centre, each 8
                // px wide.
                double a = i * Math.PI / 6;
                // Dot i gets alpha 255 - 20k, where k = (i - waitStep) mod 12, made non-negative
                // by the double modulo; this runs from 255 down to 35. The brightest dot is i =
                // waitStep mod 12, so it moves one place per tick.
                int alpha = 255 - ((i - waitStep) % 12 + 12) % 12 * 20;
                using (var b = new SolidBrush(Color.FromArgb(alpha, ForeColor)))
                    g.FillEllipse(b, c.X + (float)Math.Cos(a) * 20 - 4, c.Y + (float)Math.Sin(a) * 20 - 4, 8, 8);
            }
        }

        private void PaintButton(Graphics g, Tool tool, Rectangle r)
        {
            Color b1 = ButtonBack1, b2 = ButtonBack2, border = ButtonBorder;
            // Disabled wins over hover, and hover over switched, when choosing the colours.
            if (!IsToolEnabled(tool)) { b1 = ButtonBackDisabled1; b2 = ButtonBackDisabled2; border = ButtonBorderDisabled; }
            else if (hoverTool == tool) { b1 = ButtonBackHover1; b2 = ButtonBackHover2; border = ButtonBorderHover; }
            else if (IsToolSwitched(tool)) { b1 = ButtonBackSwitched1; b2 = ButtonBackSwitched2; border = ButtonBorderSwitched; }
            using (var back = new LinearGradientBrush(r, b1, b2, LinearGradientMode.Vertical))
            using (var pen = new Pen(border))
            using (var fore = new SolidBrush(IsToolEnabled(tool) ? ForeColor : SystemColors.GrayText))
            {
                g.FillRectangle(back, r);
                g.DrawRectangle(pen, r);
                g.DrawString(toolLabels[tool], Font, fore, r, new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center });
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes the timer and leaves the master's event, so the master no longer calls
                // into this disposed control.
                waitTimer.Dispose();
                if (master != null) master.ViewChanged -= MasterViewChanged;
            }
            base.Dispose(disposing);
        }
    }
}
