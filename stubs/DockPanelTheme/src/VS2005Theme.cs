// Stand-in for the DockPanelSuite theme package DockPanelSuite.ThemeVS2005 (class VS2005Theme),
// which is not served. DockPanel refuses to show content while its Theme is the library's internal
// DefaultTheme, whose caption and tab strips have no height and draw nothing and whose auto-hide
// window does not lay out its pane. This theme keeps that theme's windows, splitters and indicators
// and adds a plain caption, a tab strip, an auto-hide strip and an auto-hide window.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WeifenLuo.WinFormsUI.Docking
{
    public class VS2005Theme : ThemeBase
    {
        public VS2005Theme()
        {
            using (var panel = new DockPanel())
            {
                var source = panel.Theme.Extender;
                Extender.WindowSplitterControlFactory = source.WindowSplitterControlFactory;
                Extender.DockWindowFactory = source.DockWindowFactory;
                Extender.DockPaneSplitterControlFactory = source.DockPaneSplitterControlFactory;
                Extender.DockIndicatorFactory = source.DockIndicatorFactory;
                Extender.DockOutlineFactory = source.DockOutlineFactory;
                Extender.PaneIndicatorFactory = source.PaneIndicatorFactory;
                Extender.PanelIndicatorFactory = source.PanelIndicatorFactory;
            }
            Extender.DockPaneCaptionFactory = new Factory();
            Extender.DockPaneStripFactory = new Factory();
            Extender.AutoHideStripFactory = new Factory();
            Extender.AutoHideWindowFactory = new Factory();
        }

        private class Factory : DockPanelExtender.IDockPaneCaptionFactory, DockPanelExtender.IDockPaneStripFactory,
            DockPanelExtender.IAutoHideStripFactory, DockPanelExtender.IAutoHideWindowFactory
        {
            public DockPaneCaptionBase CreateDockPaneCaption(DockPane pane) { return new Caption(pane); }
            public DockPaneStripBase CreateDockPaneStrip(DockPane pane) { return new Strip(pane); }
            public AutoHideStripBase CreateAutoHideStrip(DockPanel panel) { return new AutoHideStrip(panel); }
            public DockPanel.AutoHideWindowControl CreateAutoHideWindow(DockPanel panel) { return new AutoHideWindow(panel); }
        }

        private static int TextHeight { get { return SystemFonts.MenuFont.Height + 6; } }

        /// <summary>
        /// The pane's caption text with two buttons on the right: the pin switches between docked and
        /// auto-hidden, the cross closes the active view.
        /// </summary>
        private class Caption : DockPaneCaptionBase
        {
            public Caption(DockPane pane) : base(pane) { }

            protected override int MeasureHeight() { return TextHeight; }

            protected override void OnRefreshChanges() { Invalidate(); }

            /// <summary>
            /// DockPanelSuite's VS2005 caption has an options button in addition to the close and
            /// auto-hide buttons; this stub has only the close and pin areas, each a square as tall
            /// as the caption at its right edge, painted as plain lines on a flat system-colour
            /// caption.
            /// </summary>
            private Rectangle CloseButton { get { return new Rectangle(Width - Height, 0, Height, Height); } }

            private Rectangle PinButton { get { return new Rectangle(Width - 2 * Height, 0, Height, Height); } }

            protected override void OnMouseDown(MouseEventArgs e)
            {
                if (!CloseButton.Contains(e.Location) && !PinButton.Contains(e.Location))
                    base.OnMouseDown(e);
            }

            protected override void OnMouseUp(MouseEventArgs e)
            {
                if (e.Button == MouseButtons.Left && CloseButton.Contains(e.Location))
                    DockPane.CloseActiveContent();
                else if (e.Button == MouseButtons.Left && PinButton.Contains(e.Location))
                    DockPane.SetDockState(Toggled(DockPane.DockState));
                else
                    base.OnMouseUp(e);
            }

            private static DockState Toggled(DockState state)
            {
                switch (state)
                {
                    case DockState.DockLeft: return DockState.DockLeftAutoHide;
                    case DockState.DockRight: return DockState.DockRightAutoHide;
                    case DockState.DockTop: return DockState.DockTopAutoHide;
                    case DockState.DockBottom: return DockState.DockBottomAutoHide;
                    case DockState.DockLeftAutoHide: return DockState.DockLeft;
                    case DockState.DockRightAutoHide: return DockState.DockRight;
                    case DockState.DockTopAutoHide: return DockState.DockTop;
                    case DockState.DockBottomAutoHide: return DockState.DockBottom;
                    default: return state;
                }
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                bool active = DockPane.IsActivated;
                var color = active ? SystemColors.ActiveCaptionText : SystemColors.InactiveCaptionText;
                e.Graphics.FillRectangle(active ? SystemBrushes.ActiveCaption : SystemBrushes.InactiveCaption, ClientRectangle);
                var text = new Rectangle(0, 0, Math.Max(0, Width - 2 * Height), Height);
                TextRenderer.DrawText(e.Graphics, DockPane.CaptionText, SystemFonts.MenuFont, text, color,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                using (var pen = new Pen(color, 2))
                {
                    var c = CloseButton;
                    c.Inflate(-Height / 3, -Height / 3);
                    e.Graphics.DrawLine(pen, c.Left, c.Top, c.Right, c.Bottom);
                    e.Graphics.DrawLine(pen, c.Left, c.Bottom, c.Right, c.Top);
                    // The pin stands upright while docked and lies down while auto-hidden.
                    var p = PinButton;
                    p.Inflate(-Height / 3, -Height / 3);
                    int mx = p.Left + p.Width / 2, my = p.Top + p.Height / 2;
                    if (DockPane.IsAutoHide)
                    {
                        e.Graphics.DrawRectangle(pen, mx, p.Top + 2, p.Right - mx, p.Height - 4);
                        e.Graphics.DrawLine(pen, p.Left, my, mx, my);
                    }
                    else
                    {
                        e.Graphics.DrawRectangle(pen, p.Left + 2, p.Top, p.Width - 4, my - p.Top);
                        e.Graphics.DrawLine(pen, mx, my, mx, p.Bottom);
                    }
                }
            }
        }

        /// <summary>Tabs side by side, sized to their text; a tool window pane with one content shows none.</summary>
        private class Strip : DockPaneStripBase
        {
            public Strip(DockPane pane) : base(pane) { }

            protected override int MeasureHeight()
            {
                return Appearance == DockPane.AppearanceStyle.ToolWindow && Tabs.Count <= 1 ? 0 : TextHeight;
            }

            protected override void OnRefreshChanges() { Invalidate(); }

            /// <summary>
            /// DockPanelSuite's VS2005 strip scrolls document tabs here to bring the given
            /// content's tab into view, and it offers a window-list button for tabs that do not
            /// fit; this empty body leaves tabs beyond the strip's width cut off and out of reach.
            /// </summary>
            protected override void EnsureTabVisible(IDockContent content) { }

            private Rectangle TabRectangle(int index)
            {
                int x = 0;
                for (int i = 0; i < Tabs.Count; i++)
                {
                    int w = TextRenderer.MeasureText(Tabs[i].Content.DockHandler.TabText ?? "", SystemFonts.MenuFont).Width + 16;
                    if (i == index) return new Rectangle(x, 0, w, Height);
                    x += w;
                }
                return Rectangle.Empty;
            }

            protected override Rectangle GetTabBounds(Tab tab) { return TabRectangle(Tabs.IndexOf(tab)); }

            protected override int HitTest(Point point)
            {
                for (int i = 0; i < Tabs.Count; i++)
                    if (TabRectangle(i).Contains(point)) return i;
                return -1;
            }

            public override GraphicsPath GetOutline(int index)
            {
                var path = new GraphicsPath();
                path.AddRectangle(RectangleToScreen(TabRectangle(index)));
                path.AddRectangle(DockPane.RectangleToScreen(DockPane.ClientRectangle));
                return path;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                e.Graphics.FillRectangle(SystemBrushes.ControlDark, ClientRectangle);
                for (int i = 0; i < Tabs.Count; i++)
                {
                    var r = TabRectangle(i);
                    bool active = Tabs[i].Content == DockPane.ActiveContent;
                    e.Graphics.FillRectangle(active ? SystemBrushes.Window : SystemBrushes.Control, r);
                    e.Graphics.DrawRectangle(SystemPens.ControlDarkDark, r.X, r.Y, r.Width - 1, r.Height - 1);
                    TextRenderer.DrawText(e.Graphics, Tabs[i].Content.DockHandler.TabText, SystemFonts.MenuFont, r,
                        SystemColors.ControlText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                }
            }
        }

        /// <summary>
        /// DockPanel gives this strip its whole area and cuts it down with a Region, which Mono
        /// ignores; the strip therefore keeps itself behind the docked windows, so only its tabs in
        /// the panel's padding show.
        /// </summary>
        private class AutoHideStrip : AutoHideStripBase
        {
            public AutoHideStrip(DockPanel panel) : base(panel) { }

            protected override int MeasureHeight() { return TextHeight; }

            protected override void OnLayout(LayoutEventArgs levent)
            {
                base.OnLayout(levent);
                if (Parent != null && Parent.Controls.GetChildIndex(this) != Parent.Controls.Count - 1)
                    SendToBack();
            }

            protected override Rectangle GetTabBounds(Tab tab)
            {
                foreach (DockState state in new[] { DockState.DockTopAutoHide, DockState.DockBottomAutoHide, DockState.DockLeftAutoHide, DockState.DockRightAutoHide })
                {
                    var strip = GetTabStripRectangle(state);
                    bool vertical = state == DockState.DockLeftAutoHide || state == DockState.DockRightAutoHide;
                    int pos = 0;
                    foreach (var pane in GetPanes(state))
                        foreach (var t in pane.AutoHideTabs)
                        {
                            int len = TextRenderer.MeasureText(t.Content.DockHandler.TabText ?? "", SystemFonts.MenuFont).Width + 16;
                            if (t == tab)
                                return vertical ? new Rectangle(strip.X, strip.Y + pos, strip.Width, len)
                                                : new Rectangle(strip.X + pos, strip.Y, len, strip.Height);
                            pos += len;
                        }
                }
                return Rectangle.Empty;
            }

            protected override IDockContent HitTest(Point point)
            {
                foreach (DockState state in new[] { DockState.DockTopAutoHide, DockState.DockBottomAutoHide, DockState.DockLeftAutoHide, DockState.DockRightAutoHide })
                    foreach (var pane in GetPanes(state))
                        foreach (var t in pane.AutoHideTabs)
                            if (GetTabBounds(t).Contains(point)) return t.Content;
                return null;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                e.Graphics.FillRectangle(SystemBrushes.Control, ClientRectangle);
                foreach (DockState state in new[] { DockState.DockTopAutoHide, DockState.DockBottomAutoHide, DockState.DockLeftAutoHide, DockState.DockRightAutoHide })
                    foreach (var pane in GetPanes(state))
                        foreach (var t in pane.AutoHideTabs)
                        {
                            var r = GetTabBounds(t);
                            e.Graphics.DrawRectangle(SystemPens.ControlDarkDark, r.X, r.Y, r.Width - 1, r.Height - 1);
                            var saved = e.Graphics.Save();
                            if (r.Height > r.Width)
                            {
                                // Side strips: the text runs downwards.
                                e.Graphics.TranslateTransform(r.Right, r.Y);
                                e.Graphics.RotateTransform(90);
                                r = new Rectangle(0, 0, r.Height, r.Width);
                            }
                            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                                e.Graphics.DrawString(t.Content.DockHandler.TabText, SystemFonts.MenuFont, SystemBrushes.ControlText, r, format);
                            e.Graphics.Restore(saved);
                        }
            }
        }

        /// <summary>The window an auto-hidden view slides out in: its splitter on the inner side, its pane filling the rest.</summary>
        private class AutoHideWindow : DockPanel.AutoHideWindowControl
        {
            public AutoHideWindow(DockPanel panel) : base(panel) { }

            protected override void OnLayout(LayoutEventArgs levent)
            {
                DockPadding.All = 0;
                switch (DockState)
                {
                    case DockState.DockLeftAutoHide: DockPadding.Right = 2; m_splitter.Dock = DockStyle.Right; break;
                    case DockState.DockRightAutoHide: DockPadding.Left = 2; m_splitter.Dock = DockStyle.Left; break;
                    case DockState.DockTopAutoHide: DockPadding.Bottom = 2; m_splitter.Dock = DockStyle.Bottom; break;
                    case DockState.DockBottomAutoHide: DockPadding.Top = 2; m_splitter.Dock = DockStyle.Top; break;
                }
                var shown = DisplayingRectangle;
                foreach (Control c in Controls)
                {
                    var pane = c as DockPane;
                    if (pane != null)
                        pane.Bounds = pane == ActivePane ? shown : new Rectangle(-shown.Width, shown.Y, shown.Width, shown.Height);
                }
                base.OnLayout(levent);
            }
        }
    }
}
