using System;
using System.Drawing;
using System.Windows.Forms;
using SoltaNor.Ext.Visual.Properties;

namespace SoltaNor.Ext.Visual
{
    /// <summary>
    /// The editor's window: a tool bar with the registered tools and the zoom steps, the view
    /// surface the graph is painted on, and scroll bars for the view offset. Mouse, paint and drag
    /// events of the view surface are passed on as View* events, which the Editor handles.
    /// </summary>
    public class EditorControl : ExtendedUserControl
    {
        /// <summary>
        /// Drawing surface of the editor. It takes the focus on a mouse press, so wheel and key
        /// messages reach it, and it wants every key, arrows included.
        /// </summary>
        private class ViewSurface : Control
        {
            public ViewSurface()
            {
                SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                         ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            }

            protected override bool IsInputKey(Keys keyData)
            {
                return true;
            }

            protected override void OnMouseDown(MouseEventArgs e)
            {
                Focus();
                base.OnMouseDown(e);
            }
        }

        private static readonly float[] zoomSteps = { 0.5F, 0.75F, 1F, 1.5F, 2F };

        private readonly ToolStrip toolStrip;
        private readonly ViewSurface view;
        private readonly HScrollBar hScroll;
        private readonly VScrollBar vScroll;
        private readonly ToolStripItem[] zoomButtons;
        private ToolStripItem[] toolButtons = new ToolStripItem[0];

        private float zoom = 1F;
        private int offsetX, offsetY;
        private int maxOffsetX, maxOffsetY;

        public event EventHandler<ToolButtonEventArgs> ToolButtonClick;
        public event EventHandler ViewZoomChanged;
        public event EventHandler ViewSizeChanged;
        public event PaintEventHandler ViewPaint;
        public event DragEventHandler ViewDragEnter;
        public event DragEventHandler ViewDragDrop;
        public event EventHandler ViewMouseEnter;
        public event EventHandler ViewMouseLeave;
        public event EventHandler ViewMouseHover;
        public event MouseEventHandler ViewMouseClick;
        public event MouseEventHandler ViewMouseDoubleClick;
        public event MouseEventHandler ViewMouseDown;
        public event MouseEventHandler ViewMouseMove;
        public event MouseEventHandler ViewMouseUp;
        public event MouseEventHandler ViewMouseWheel;

        public EditorControl()
        {
            view = new ViewSurface { Dock = DockStyle.Fill, AllowDrop = true };
            hScroll = new HScrollBar { Dock = DockStyle.Bottom, Enabled = false };
            vScroll = new VScrollBar { Dock = DockStyle.Right, Enabled = false };
            toolStrip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };

            Bitmap[] zoomImages = { Resources.Zoom_50, Resources.Zoom_75, Resources.Zoom_100, Resources.Zoom_150, Resources.Zoom_200 };
            zoomButtons = new ToolStripItem[zoomSteps.Length];
            toolStrip.Items.Add(new ToolStripSeparator());
            for (int i = 0; i < zoomSteps.Length; i++)
            {
                float step = zoomSteps[i];
                zoomButtons[i] = new ToolStripButton(string.Format("{0}%", step * 100), zoomImages[i], delegate { Zoom = step; })
                {
                    DisplayStyle = ToolStripItemDisplayStyle.ImageAndText,
                    Checked = step == zoom
                };
                toolStrip.Items.Add(zoomButtons[i]);
            }

            // Fill must come first in the Controls collection so the docked bars take their space
            // before the view gets the rest.
            Controls.Add(view);
            Controls.Add(hScroll);
            Controls.Add(vScroll);
            Controls.Add(toolStrip);

            hScroll.ValueChanged += delegate { OffsetX = hScroll.Value; };
            vScroll.ValueChanged += delegate { OffsetY = vScroll.Value; };

            view.Paint += (s, e) => { if (ViewPaint != null) ViewPaint(s, e); };
            view.DragEnter += (s, e) => { if (ViewDragEnter != null) ViewDragEnter(s, e); };
            view.DragDrop += (s, e) => { if (ViewDragDrop != null) ViewDragDrop(s, e); };
            view.MouseEnter += (s, e) => { if (ViewMouseEnter != null) ViewMouseEnter(s, e); };
            view.MouseLeave += (s, e) => { if (ViewMouseLeave != null) ViewMouseLeave(s, e); };
            view.MouseHover += (s, e) => { if (ViewMouseHover != null) ViewMouseHover(s, e); };
            view.MouseClick += (s, e) => { if (ViewMouseClick != null) ViewMouseClick(s, e); };
            view.MouseDoubleClick += (s, e) => { if (ViewMouseDoubleClick != null) ViewMouseDoubleClick(s, e); };
            view.MouseDown += (s, e) => { if (ViewMouseDown != null) ViewMouseDown(s, e); };
            view.MouseMove += (s, e) => { if (ViewMouseMove != null) ViewMouseMove(s, e); };
            view.MouseUp += (s, e) => { if (ViewMouseUp != null) ViewMouseUp(s, e); };
            view.MouseWheel += (s, e) => { if (ViewMouseWheel != null) ViewMouseWheel(s, e); };
            view.SizeChanged += (s, e) =>
            {
                UpdateScrollBars();
                if (ViewSizeChanged != null) ViewSizeChanged(s, e);
            };
        }

        /// <summary>
        /// Gets the surface the graph is painted on, without tool bar and scroll bars.
        /// </summary>
        public Control ViewControl
        {
            get { return view; }
        }

        /// <summary>
        /// Gets or sets the zoom factor; 1 shows the workspace in pixels.
        /// </summary>
        public float Zoom
        {
            get { return zoom; }
            set
            {
                if (zoom == value) return;
                zoom = value;
                for (int i = 0; i < zoomSteps.Length; i++)
                    ((ToolStripButton)zoomButtons[i]).Checked = zoomSteps[i] == zoom;
                if (ViewZoomChanged != null) ViewZoomChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the horizontal scroll position in pixels, kept between 0 and MaxOffsetX.
        /// </summary>
        public int OffsetX
        {
            get { return offsetX; }
            set
            {
                value = Math.Max(0, Math.Min(maxOffsetX, value));
                if (offsetX == value) return;
                offsetX = value;
                hScroll.Value = value;
                view.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the vertical scroll position in pixels, kept between 0 and MaxOffsetY.
        /// </summary>
        public int OffsetY
        {
            get { return offsetY; }
            set
            {
                value = Math.Max(0, Math.Min(maxOffsetY, value));
                if (offsetY == value) return;
                offsetY = value;
                vScroll.Value = value;
                view.Invalidate();
            }
        }

        public int MaxOffsetX
        {
            get { return maxOffsetX; }
            set
            {
                maxOffsetX = Math.Max(0, value);
                UpdateScrollBars();
                OffsetX = offsetX;
            }
        }

        public int MaxOffsetY
        {
            get { return maxOffsetY; }
            set
            {
                maxOffsetY = Math.Max(0, value);
                UpdateScrollBars();
                OffsetY = offsetY;
            }
        }

        /// <summary>
        /// A scroll bar reaches Maximum - LargeChange + 1, so Maximum is set to let its value go
        /// exactly to the offset limit, with the thumb as large as the visible part.
        /// </summary>
        private void UpdateScrollBars()
        {
            SetScrollRange(hScroll, maxOffsetX, view.Width);
            SetScrollRange(vScroll, maxOffsetY, view.Height);
        }

        private static void SetScrollRange(ScrollBar bar, int max, int page)
        {
            page = Math.Max(1, page);
            bar.Value = Math.Min(bar.Value, max);
            bar.LargeChange = page;
            bar.SmallChange = Math.Max(1, page / 10);
            bar.Maximum = max + page - 1;
            bar.Enabled = max > 0;
        }

        /// <summary>
        /// Puts one tool bar button per tool in front of the zoom buttons, replacing the buttons of
        /// an earlier call.
        /// </summary>
        public void RegisterUserToolButtons(IEditorTool[] tools)
        {
            foreach (ToolStripItem item in toolButtons)
            {
                toolStrip.Items.Remove(item);
                item.Dispose();
            }

            toolButtons = new ToolStripItem[tools.Length];
            for (int i = 0; i < tools.Length; i++)
            {
                IEditorTool tool = tools[i];
                toolButtons[i] = new ToolStripButton(tool.Caption, tool.Icon, delegate
                {
                    if (ToolButtonClick != null) ToolButtonClick(this, new ToolButtonEventArgs(tool));
                })
                {
                    DisplayStyle = ToolStripItemDisplayStyle.ImageAndText,
                    ToolTipText = tool.Description,
                    Tag = tool
                };
                toolStrip.Items.Insert(i, toolButtons[i]);
            }
        }

        /// <summary>
        /// Checks the button of the given tool. Tools are handed out as new instances, so the
        /// button is found by the tool's type; null unchecks all.
        /// </summary>
        public void SelectUserToolButton(IEditorTool tool)
        {
            foreach (ToolStripButton button in toolButtons)
                button.Checked = tool != null && button.Tag.GetType() == tool.GetType();
        }
    }
}
