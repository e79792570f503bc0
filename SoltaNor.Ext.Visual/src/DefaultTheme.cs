/*
 * Paints a node graph's workspace with GDI+: the background, nodes with bitmap shadows and 3D
 * borders, ports, pins, connections and the selection rectangle. Every colour, font, dimension and
 * style is read from PaintSettings, which must be assigned before any Draw method runs. Node
 * shadows are assembled from resource bitmaps, stretched into pieces around the node and held in a
 * static cache shared by all instances; disposing any instance frees that cache. Each connection
 * starts with a short straight stub leaving each port in its orientation. It then follows a chain
 * of points through the pins of the first port (iPVis), built by the matching Build method as
 * straight, stepped or Bezier segments.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Windows.Forms;

using SoltaNor.Core;
using SoltaNor.Ext.Visual.Properties;

#endregion

namespace SoltaNor.Ext.Visual
{
    /// <summary>Default look for graphs.</summary>
    public class DefaultTheme : ITheme, IDisposable
    {
        #region Private class (struct) ShaddowPart

        /// <summary>Describes a part of the shaddow (image) to paint relative to a node.</summary>
        private struct ShaddowPart
        {
            readonly RectangleF srcRect;
            readonly RectangleF destRect;
            readonly Bitmap bitmap;
            /// <summary>
            /// Palette-blended copy of bitmap, null until SetColorPalette runs; Draw prefers it
            /// over the plain bitmap when it is set.
            /// </summary>
            Bitmap palBitmap;

            /// <summary>
            /// Destination is in graph coordinates, so an edge strip can be stretched to the node's
            /// full width or height while corner pieces stay rS square.
            /// </summary>
            public ShaddowPart(Bitmap bmp, float dstX, float dstY, float dstW, float dstH)
            {
                // Spans the first to the last pixel centre, e.g. an 8x8 bitmap gives
                // (0.5,0.5,7,7); combined with half-pixel offset and bilinear filtering in Draw,
                // this keeps stretched strips from sampling outside the bitmap.
                srcRect = new RectangleF(0.5F, 0.5F, bmp.Width - 1, bmp.Height - 1);
                destRect = new RectangleF(dstX, dstY, dstW, dstH);
                bitmap = bmp;
                palBitmap = null;
            }

            /// <summary>
            /// Stores the blended bitmap the graph visualization returns for this piece's resource
            /// bitmap and the given palette.
            /// </summary>
            public void SetColorPalette(GraphVisualization gVis, ColorPalette pal)
            {
                palBitmap = gVis.GetBlendetPaletteBitmap(bitmap, pal);
            }

            public void Draw(Graphics g)
            {
                // Offset and interpolation modes are saved and put back after the draw, so the
                // caller's Graphics settings are left as they were.
                PixelOffsetMode pom = g.PixelOffsetMode;
                InterpolationMode im = g.InterpolationMode;

                g.PixelOffsetMode = PixelOffsetMode.Half;
                g.InterpolationMode = InterpolationMode.Bilinear;
                g.DrawImage(palBitmap ?? bitmap, destRect, srcRect, GraphicsUnit.Pixel);

                g.PixelOffsetMode = pom;
                g.InterpolationMode = im;
            }
        }

        #endregion

        #region Static Fields & Methods

        /// <summary>
        /// Resource bitmaps keyed by resource name and shared by every DefaultTheme instance;
        /// entries stay until ClearCache disposes them.
        /// </summary>
        static readonly Dictionary<string, Bitmap> bmpCache = new Dictionary<string, Bitmap>();

        #endregion

        #region Fields & Properties

        /// <summary>
        /// Corner pieces are rS by rS squares and edge strips are rS thick, so a shadow reaches 8
        /// units beyond each side of the node that it covers.
        /// </summary>
        readonly float rS = 8.0F;   // Radius of shaddow

        #endregion

        #region Constructors

        public DefaultTheme()
        {
        }

        #endregion

        #region Public Members
        /// <summary>
        /// Source of every colour, font, dimension and style used below; no method here checks it
        /// for null.
        /// </summary>
        public PaintSettings PaintSettings { get; set; }

        /// <summary>Draw the background of the graph.</summary>
        /// <param name="g">Graphics context on which to draw.</param>
        public virtual void DrawBackground(Graphics g)
        {
            // Only the Dots style uses the clip bounds; Plain clears the whole surface and any
            // other style draws nothing.
            RectangleF clip = g.ClipBounds;

            switch (PaintSettings.WorkspaceBackgroundStyle)
            {
                case WorkspaceBackgroundStyle.Plain:
                    g.Clear(PaintSettings.GetColor(ThemeColor.WorkspaceBackground1));
                    break;

                case WorkspaceBackgroundStyle.Dots:
                    using (HatchBrush hb = new HatchBrush(
                        HatchStyle.Percent75,
                        PaintSettings.GetColor(ThemeColor.WorkspaceBackground1),
                        PaintSettings.GetColor(ThemeColor.WorkspaceBackground2)))
                    {
                        g.FillRectangle(hb, clip);
                    }
                    break;
            }
        }

        /// <summary>
        /// Yields the shadow pieces around node rectangle r. Full-frame styles surround r with four
        /// corners and four strips; cast styles place five pieces only below and to the right,
        /// starting 4 units in. Example, r = (100,100,60,40) with CastLinear: bottom-left corner at
        /// (104,140), bottom strip from x 112 with width 48 ending at r.Right 160, right strip from
        /// y 112 with height 28 ending at r.Bottom 140, corners at (160,140) and (160,104). Being
        /// an iterator, an unknown style throws only when enumeration begins.
        /// </summary>
        IEnumerable<ShaddowPart> GetShaddow(NodeShaddowStyle style, RectangleF r)
        {
            switch (style)
            {
                case NodeShaddowStyle.LinearGradient:
                    // Pieces go down the left side, along the bottom, up the right and back across
                    // the top; the angular and round variants differ only in their corner bitmaps.
                    yield return new ShaddowPart(GetBitmap("shaddow_linear_angular_TL"), r.Left - rS, r.Top - rS, rS, rS);
                    yield return new ShaddowPart(GetBitmap("shaddow_linear_L"), r.Left - rS, r.Top, rS, r.Height);
                    yield return new ShaddowPart(GetBitmap("shaddow_linear_angular_BL"), r.Left - rS, r.Bottom, rS, rS);
                    yield return new ShaddowPart(GetBitmap("shaddow_linear_B"), r.Left, r.Bottom, r.Width, rS);
                    yield return new ShaddowPart(GetBitmap("shaddow_linear_angular_BR"), r.Right, r.Bottom, rS, rS);
                    yield return new ShaddowPart(GetBitmap("shaddow_linear_R"), r.Right, r.Top, rS, r.Height);
                    yield return new ShaddowPart(GetBitmap("shaddow_linear_angular_TR"), r.Right, r.Top - rS, rS, rS);
                    yield return new ShaddowPart(GetBitmap("shaddow_linear_T"), r.Left, r.Top - rS, r.Width, rS);
                    break;

                case NodeShaddowStyle.LinearRounded:
                    yield return new ShaddowPart(GetBitmap("shaddow_linear_round_TL"), r.Left - rS, r.Top - rS, rS, rS);
                    yield return new ShaddowPart(GetBitmap("shaddow_linear_L"), r.Left - rS, r.Top, rS, r.Height);
                    yield return new ShaddowPart(GetBitmap("shaddow_linear_round_BL"), r.Left - rS, r.Bottom, rS, rS);
                    yield return new ShaddowPart(GetBitmap("shaddow_linear_B"), r.Left, r.Bottom, r.Width, rS);
                    yield return new ShaddowPart(GetBitmap("shaddow_linear_round_BR"), r.Right, r.Bottom, rS, rS);
                    yield return new ShaddowPart(GetBitmap("shaddow_linear_R"), r.Right, r.Top, rS, r.Height);
                    yield return new ShaddowPart(GetBitmap("shaddow_linear_round_TR"), r.Right, r.Top - rS, rS, rS);
                    yield return new ShaddowPart(GetBitmap("shaddow_linear_T"), r.Left, r.Top - rS, r.Width, rS);
                    break;

                case NodeShaddowStyle.CastLinear:
                    yield return new ShaddowPart(GetBitmap("shaddow_linear_angular_BL"), r.Left + 4, r.Bottom, rS, rS);
                    yield return new ShaddowPart(GetBitmap("shaddow_linear_B"), r.Left + 4 + rS, r.Bottom, r.Width - 4 - rS, rS);
                    yield return new ShaddowPart(GetBitmap("shaddow_linear_angular_BR"), r.Right, r.Bottom, rS, rS);
                    yield return new ShaddowPart(GetBitmap("shaddow_linear_R"), r.Right, r.Top + 4 + rS, rS, r.Height - 4 - rS);
                    yield return new ShaddowPart(GetBitmap("shaddow_linear_angular_TR"), r.Right, r.Top + 4, rS, rS);
                    break;

                case NodeShaddowStyle.CastLinearRounded:
                    yield return new ShaddowPart(GetBitmap("shaddow_linear_round_BL"), r.Left + 4, r.Bottom, rS, rS);
                    yield return new ShaddowPart(GetBitmap("shaddow_linear_B"), r.Left + 4 + rS, r.Bottom, r.Width - 4 - rS, rS);
                    yield return new ShaddowPart(GetBitmap("shaddow_linear_round_BR"), r.Right, r.Bottom, rS, rS);
                    yield return new ShaddowPart(GetBitmap("shaddow_linear_R"), r.Right, r.Top + 4 + rS, rS, r.Height - 4 - rS);
                    yield return new ShaddowPart(GetBitmap("shaddow_linear_round_TR"), r.Right, r.Top + 4, rS, rS);
                    break;

                // None yields no pieces; any value not listed throws.
                default:
                    throw new ArgumentOutOfRangeException("style");
                case NodeShaddowStyle.None:
                    break;
            }
        }

        /// <summary>
        /// Loads each named bitmap from the resources once and returns the cached object
        /// afterwards; ResourceManager.GetObject returns null for an unknown name, and that null is
        /// cached as well.
        /// </summary>
        static Bitmap GetBitmap(string resName)
        {
            Bitmap bmp;
            if (!bmpCache.TryGetValue(resName, out bmp))
            {
                bmp = (Bitmap)Resources.ResourceManager.GetObject(resName);
                bmpCache.Add(resName, bmp);
            }
            return bmp;
        }

        /// <summary>
        /// Values are copied before clearing, so the dictionary is emptied first and each bitmap is
        /// disposed afterwards; later GetBitmap calls reload from the resources.
        /// </summary>
        static void ClearCache()
        {
            List<Bitmap> l = new List<Bitmap>(bmpCache.Values);
            bmpCache.Clear();
            foreach (Bitmap bmp in l)
                bmp.Dispose();
        }

        /// <summary>Draw a node.</summary>
        /// <param name="g">Graphics context on which to draw.</param>
        /// <param name="nodeVis">Node to paint.</param>
        public virtual void DrawNode(Graphics g, NodeVisualization nodeVis, bool selected, bool secondarySelected)
        {
            // r is a copy of the node rectangle, so inflating it below does not move the node.
            RectangleF r = nodeVis.Rectangle;

            GraphVisualization gVis = nodeVis.GraphVisualization;
            ColorPalette sPal = gVis.PaintProperties.GetPalette(ThemePalette.Shaddow);

            // Shadow pieces are drawn without antialiasing, and this mode stays set for the border
            // and outlines that follow.
            g.SmoothingMode = SmoothingMode.None;
            // Each piece is handed the graph's shadow palette and then drawn; Draw uses the plain
            // resource bitmap whenever it holds no blended copy.
            foreach (ShaddowPart part in GetShaddow(PaintSettings.NodeShaddowStyle, r))
            {
                part.SetColorPalette(gVis, sPal);
                part.Draw(g);
            }

            // The body and border come after the shadow, so they cover its inner edge.
            Draw3DBorder(g, r,
                PaintSettings.GetColor(ThemeColor.NodeBackground),
                PaintSettings.GetColor(ThemeColor.NodeBorder1),
                PaintSettings.GetColor(ThemeColor.NodeBorder2),
                PaintSettings.GetDimension(ThemeDimension.NodeBorderWidth)
            );

            // Locked and selection outlines share this pen width and are drawn inside the node, 4
            // and 3 units in from each edge, so both can show at once.
            float borderSelWidth = PaintSettings.GetDimension(ThemeDimension.NodeSelectionWidth);
            if (!nodeVis.IsMovable)
            {
                // Shrink, draw, then grow back by the same amount, so r is again the node
                // rectangle for the next step.
                r.Inflate(-4, -4);
                using (Pen p = new Pen(PaintSettings.GetColor(ThemeColor.NodeLocked), borderSelWidth))
                    g.DrawRectangle(p, r.X, r.Y, r.Width, r.Height);
                r.Inflate(4, 4);
            }

            if (selected || secondarySelected)
            {
                r.Inflate(-3, -3);
                // A primary selection takes precedence over a secondary one when both flags are
                // set.
                using (Pen p = new Pen(PaintSettings.GetColor(selected ? ThemeColor.NodeSelection : ThemeColor.NodeSelection2), borderSelWidth))
                    g.DrawRectangle(p, r.X, r.Y, r.Width, r.Height);
                r.Inflate(3, 3);
            }

            // The caption is drawn in the node title font, 6 units right of and 5 units below the
            // node's top-left corner.
            if (nodeVis.ShowName)
            {
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                using (SolidBrush sb = new SolidBrush(PaintSettings.GetColor(ThemeColor.NodeForeground)))
                    g.DrawString(nodeVis.OwnerNode.TypeCaption, PaintSettings.GetFont(ThemeFont.NodeTitle), sb,
                        r.X + 6, r.Y + 5);
            }

            r.Y += 16;
            r.Height -= 16;
        }

        /// <summary>Paint a standard 3D border around a given rectangle.</summary>
        /// <param name="g">Graphics context on which to draw.</param>
        /// <param name="r">Rectangle on which the border is build (outside).</param>
        /// <param name="back">Color of the background.</param>
        /// <param name="c1">Color of the top and left border.</param>
        /// <param name="c2">Color of the right and bottom border.</param>
        protected virtual void Draw3DBorder(Graphics g, RectangleF r, Color back, Color c1, Color c2, float bw)
        {
            // The caller's smoothing mode is saved here and restored at the end.
            SmoothingMode sm = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.None;

            // Grows r by half the border width on every side, so each bw-wide line, centred on the
            // grown edge, lies just outside the original rectangle. Example: r = (10,10,100,50)
            // with bw = 2 gives (9,9,102,52); the right line sits at x 111 and covers 110 to 112,
            // starting at the original right edge.
            float half = -bw / 2;
            r.Offset(half, half);
            r.Width += bw;
            r.Height += bw;

            Pen p1 = new Pen(c1, bw);
            Pen p2 = new Pen(c2, bw);
            // Square caps extend each line by half its width, so adjacent lines meet and fill the
            // corners.
            p1.StartCap = p1.EndCap = LineCap.Square;
            p2.StartCap = p2.EndCap = LineCap.Square;

            // The fill covers the grown rectangle up to the line centres before the lines are
            // drawn on top.
            using (SolidBrush b = new SolidBrush(back))
                g.FillRectangle(b, r);

            // Right and bottom are drawn first, so the top and left lines, drawn last, win at the
            // bottom-left and top-right corners where the two colours overlap.
            g.DrawLine(p2, r.Right, r.Top, r.Right, r.Bottom);
            g.DrawLine(p2, r.Left, r.Bottom, r.Right, r.Bottom);
            g.DrawLine(p1, r.Left, r.Top, r.Left, r.Bottom);
            g.DrawLine(p1, r.Left, r.Top, r.Right, r.Top);

            p1.Dispose();
            p2.Dispose();

            g.SmoothingMode = sm;
        }

        /// <summary>
        /// Draws the default framed box only when no paint handler is set, then lets the node paint
        /// its custom area with drawing clipped to its client rectangle.
        /// </summary>
        public virtual void DrawNodeCustomArea(Graphics g, NodeVisualization nodeVis)
        {
            RectangleF r = nodeVis.ClientRectangle;

            if (nodeVis.PaintHandler == null)
            {
                float bw = PaintSettings.GetDimension(ThemeDimension.CustomAreaBorderWidth);
                Draw3DBorder(g,
                    new RectangleF(r.X, r.Y, r.Width, r.Height),
                    PaintSettings.GetColor(ThemeColor.CustomAreaBackground),
                    PaintSettings.GetColor(ThemeColor.CustomAreaBorder1),
                    PaintSettings.GetColor(ThemeColor.CustomAreaBorder2),
                    bw
                );
            }

            // g.Clip returns a copy of the current region; it is put back afterwards so later
            // drawing is not confined to this node.
            Region clip = g.Clip;
            g.SetClip(r);
            // Flushing before and after the callback completes pending drawing around each clip
            // change.
            g.Flush(FlushIntention.Sync);

            // These quality settings apply to the custom painting and remain set on g after this
            // method returns.
            g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;

            nodeVis.OnCustomAreaPaint(g, r);

            g.SetClip(clip, CombineMode.Replace);
            g.Flush(FlushIntention.Sync);
        }

        public virtual void DrawPort(Graphics g, PortVisualization portVis, bool disabled)
        {
            // Builds one fill brush from the port's kind and state, draws it in the configured
            // port style, then disposes it.
            RectangleF r = portVis.Rectangle;
            PortOrientation po = portVis.Orientation;

            // Colour of the super-port adornment, a shape drawn 2 units inside the port shape.
            Color pcolor = portVis.OwnerPort is InPort ?
                PaintSettings.GetColor(ThemeColor.SuperInPortAdornment) :
                PaintSettings.GetColor(ThemeColor.SuperOutPortAdornment);

            // Disabled wins over kind; mandatory and optional in-ports get different colours. A
            // port that is neither InPort nor OutPort gets no brush, and nothing is drawn.
            Brush portBrush = null;
            if (disabled)
                portBrush = new SolidBrush(PaintSettings.GetColor(ThemeColor.DisabledPort));
            else if (portVis.OwnerPort is InPort)
            {
                InPort p = (InPort)portVis.OwnerPort;
                portBrush = new SolidBrush(p.IsMandatory ? 
                    PaintSettings.GetColor(ThemeColor.InPort) :
                    PaintSettings.GetColor(ThemeColor.OptionalInPort));
            }
            else if (portVis.OwnerPort is OutPort)
                portBrush = new SolidBrush(PaintSettings.GetColor(ThemeColor.OutPort));

            if (portBrush == null)
                return;

            // For an unknown port style nothing is drawn, but the brush is still disposed.
            switch (PaintSettings.PortStyle)
            {
                case PortStyle.Square:
                    g.SmoothingMode = SmoothingMode.None;
                    g.FillRectangle(portBrush, r.X, r.Y, r.Width, r.Height);

                    if (portVis.OwnerPort.IsSuperPort)
                    {
                        RectangleF r1 = r;
                        r1.Inflate(-2, -2);
                        using (SolidBrush b1 = new SolidBrush(pcolor))
                            g.FillRectangle(b1, r1);
                    }
                    break;

                case PortStyle.Disk:
                    {
                        g.SmoothingMode = SmoothingMode.AntiAlias;

                        // The disk is shifted 2 units in the port's orientation and grown by half
                        // a unit per side; the adornment is inset from this shifted disk.
                        RectangleF r1 = r;
                        switch (po)
                        {
                            case PortOrientation.TOP: r1.Offset(0, -2); break;
                            case PortOrientation.BOTTOM: r1.Offset(0, 2); break;
                            case PortOrientation.LEFT: r1.Offset(-2, 0); break;
                            case PortOrientation.RIGHT: r1.Offset(2, 0); break;
                        }
                        r1.Inflate(0.5F, 0.5F);

                        g.FillEllipse(portBrush, r1);

                        if (portVis.OwnerPort.IsSuperPort)
                        {
                            RectangleF r2 = r1;
                            r2.Inflate(-2, -2);
                            using (SolidBrush b1 = new SolidBrush(pcolor))
                                g.FillEllipse(b1, r2);
                        }
                    }
                    break;

                case PortStyle.Rounded:
                    {
                        g.SmoothingMode = SmoothingMode.AntiAlias;

                        // Draws a shape that is round on the side connections leave from and flat
                        // on the opposite side: an ellipse nudged 1 unit outward plus a rectangle
                        // over the inner half. Example, TOP with r = (0,0,8,8): r1 covers y 3 to
                        // 7.5 while the ellipse spans y -1 to 7; the other orientations mirror
                        // this.
                        RectangleF r1 = r;
                        switch (po)
                        {
                            case PortOrientation.TOP:
                                r1.Height = r1.Height / 2;
                                r1.Y += r1.Height - 1;
                                r1.Height += 0.5F;
                                r.Y -= 1;
                                break;
                            case PortOrientation.BOTTOM:
                                r1.Height = r1.Height / 2;
                                r1.Y += 0.5F;
                                r1.Height += 0.5F;
                                r.Y += 1;
                                break;
                            case PortOrientation.LEFT:
                                r1.Width = r1.Width / 2;
                                r1.X += r1.Width - 1;
                                r1.Width += 0.5F;
                                r.X -= 1;
                                break;
                            case PortOrientation.RIGHT:
                                r1.Width = r1.Width / 2;
                                r1.X += 0.5F;
                                r1.Width += 0.5F;
                                r.X += 1;
                                break;
                        }

                        g.FillEllipse(portBrush, r);
                        g.FillRectangle(portBrush, r1);

                        if (portVis.OwnerPort.IsSuperPort)
                        {
                            // Here the adornment follows the shifted ellipse r, not the half
                            // rectangle.
                            RectangleF r2 = r;
                            r2.Inflate(-2, -2);
                            using (SolidBrush b1 = new SolidBrush(pcolor))
                                g.FillEllipse(b1, r2);
                        }
                    }
                    break;
            }
            portBrush.Dispose();
        }

        public virtual void DrawPin(Graphics g, Pin pin, bool selected)
        {
            // Selection overrides the position-based colour; pins in in-port or out-port mode
            // reuse the port colours.
            Color c;
            if (selected)
                c = PaintSettings.GetColor(ThemeColor.SelectedPin);
            else
                switch (pin.PositionMode)
                {
                    case PinPositionMode.INPORT: c = PaintSettings.GetColor(ThemeColor.InPort); break;
                    case PinPositionMode.OUTPORT: c = PaintSettings.GetColor(ThemeColor.OutPort); break;
                    default: c = PaintSettings.GetColor(ThemeColor.Pin); break;
                }

            float rad = pin.Radius;
            // The pin is a circle of radius rad centred on its position; e.g. position (20,30)
            // with radius 3 gives the square (17,27,6,6).
            RectangleF r = new RectangleF(pin.PosX - rad, pin.PosY - rad, rad * 2, rad * 2);

            using (SolidBrush b = new SolidBrush(c))
                g.FillEllipse(b, r);
        }

        /// <summary>Draw a connection between two ports.</summary>
        /// <param name="g">Graphics context on which to draw.</param>
        /// <param name="iPVis">Source port.</param>
        /// <param name="oPVis">Destination port.</param>
        public virtual void DrawConnection(Graphics g, PortVisualization iPVis, PortVisualization oPVis, bool selected)
        {
            // The smoothing mode is restored after drawing; round caps let consecutive segments
            // join without gaps.
            SmoothingMode sm = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            Pen p = new Pen(selected ? PaintSettings.GetColor(ThemeColor.SelectedConnection) : PaintSettings.GetColor(ThemeColor.Connection), PaintSettings.GetDimension(ThemeDimension.ConnectionWidth));
            p.StartCap = p.EndCap = LineCap.Round;
            float d = PaintSettings.GetDimension(ThemeDimension.PortDistance);
            // Each style first draws the stubs at both ports and then the chain; Linear and
            // Rectangular start their chain at the end of a full-length stub, while Bezier starts
            // its curves at half-length stubs.
            switch (PaintSettings.ConnectionStyle)
            {
                case ConnectionStyle.Linear:
                    DrawPortDistLine(iPVis, d, g, p);
                    DrawPortDistLine(oPVis, d, g, p);
                    PointF[] pts = BuildLinearPointChain(iPVis, oPVis);
                    for (int i = 0; i < pts.Length - 1; i++)
                        g.DrawLine(p, pts[i], pts[i + 1]);
                    break;

                case ConnectionStyle.Rectangular:
                    {
                        DrawPortDistLine(iPVis, d, g, p);
                        DrawPortDistLine(oPVis, d, g, p);
                        pts = BuildRectangularPointChain(iPVis, oPVis);
                        for (int i = 0; i < pts.Length - 1; i++)
                            g.DrawLine(p, pts[i], pts[i + 1]);
                    }
                    break;

                case ConnectionStyle.BezierCurve:
                    {
                        DrawPortDistLine(iPVis, d / 2, g, p);
                        DrawPortDistLine(oPVis, d / 2, g, p);
                        pts = BuildBezierPointChain(iPVis, oPVis);
                        // The Bezier chain holds four points per curve, one curve per pin plus one
                        // more, so it is walked in steps of four.
                        for (int i = 0; i < pts.Length; i += 4)
                            g.DrawBezier(p, pts[i], pts[i + 1], pts[i + 2], pts[i + 3]);
                    }
                    break;
            }

            p.Dispose();
            g.SmoothingMode = sm;
        }

        /// <summary>
        /// Draws a connection being dragged from port pVis to the pointer at (x,y), always in the
        /// selected-connection colour.
        /// </summary>
        public virtual void DrawConnection(Graphics g, PortVisualization pVis, float x, float y)
        {
            SmoothingMode sm = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            Pen p = new Pen(PaintSettings.GetColor(ThemeColor.SelectedConnection), PaintSettings.GetDimension(ThemeDimension.ConnectionWidth));
            p.StartCap = p.EndCap = LineCap.Round;
            switch (PaintSettings.ConnectionStyle)
            {
                case ConnectionStyle.Linear:
                    DrawPortDistLine(pVis, PaintSettings.GetDimension(ThemeDimension.PortDistance), g, p);
                    PointF bP = GetDistPortPoint(pVis, new PointF(pVis.PosX, pVis.PosY), PaintSettings.GetDimension(ThemeDimension.PortDistance));
                    g.DrawLine(p, bP, new PointF(x, y));
                    break;

                case ConnectionStyle.Rectangular:
                    DrawPortDistLine(pVis, PaintSettings.GetDimension(ThemeDimension.PortDistance), g, p);
                    bP = GetDistPortPoint(pVis, new PointF(pVis.PosX, pVis.PosY), PaintSettings.GetDimension(ThemeDimension.PortDistance));
                    // The stepped path runs from the stub end to the pointer, turning at the
                    // height halfway between them.
                    BuildRectangularSegment(bP, new PointF(x, y), out PointF s1, out PointF s2, out PointF s3);
                    g.DrawLines(p, new[] { bP, s1, s2, s3 });
                    break;

                case ConnectionStyle.BezierCurve:
                    DrawPortDistLine(pVis, PaintSettings.GetDimension(ThemeDimension.PortDistance) / 2, g, p);
                    PointF[] pts = BuildBezierPointChain(pVis, x, y);
                    // The curve leaves the half-length stub end, bends toward a control point one
                    // PortDistance further out and ends at the pointer, which serves as both the
                    // last control point and the end point.
                    g.DrawBezier(p, pts[0], pts[1], pts[2], pts[2]);
                    break;
            }

            p.Dispose();
            g.SmoothingMode = sm;
        }

        /// <summary>
        /// Draws the straight stub from the port position d units out in the port's orientation.
        /// </summary>
        static void DrawPortDistLine(PortVisualization pVis, float d, Graphics g, Pen pen)
        {
            PointF bP = GetPortPoint(pVis);
            PointF dP = GetDistPortPoint(pVis, bP, d);
            g.DrawLine(pen, bP, dP);
        }

        static PointF GetPortPoint(PortVisualization portVis)
        {
            return new PointF(portVis.PosX, portVis.PosY);
        }

        /// <summary>
        /// Moves bP dist units in the port's orientation, in screen coordinates where TOP is
        /// negative y; an orientation other than the four listed gives the point (0,0).
        /// </summary>
        static PointF GetDistPortPoint(PortVisualization portVis, PointF bP, float dist)
        {
            switch (portVis.Orientation)
            {
                case PortOrientation.LEFT: return new PointF(bP.X - dist, bP.Y);
                case PortOrientation.TOP: return new PointF(bP.X, bP.Y - dist);
                case PortOrientation.RIGHT: return new PointF(bP.X + dist, bP.Y);
                case PortOrientation.BOTTOM: return new PointF(bP.X, bP.Y + dist);
            }
            return default(PointF);
        }

        /// <summary>
        /// Points are the first port's stub end, each of its pins in order, then the second port's
        /// stub end, giving 2 + PinCount points that DrawConnection joins with straight lines. The
        /// array is sized from PinCount and filled from Pins, so the two counts must agree.
        /// </summary>
        PointF[] BuildLinearPointChain(PortVisualization iPVis, PortVisualization oPVis)
        {
            PointF[] points = new PointF[2 + iPVis.PinCount];

            float d = PaintSettings.GetDimension(ThemeDimension.PortDistance);
            points[0] = GetDistPortPoint(iPVis, new PointF(iPVis.PosX, iPVis.PosY), d);
            IList<Pin> pins = iPVis.Pins;
            for (int i = 0; i < pins.Count; i++)
            {
                Pin p = pins[i];
                points[i + 1] = new PointF(p.PosX, p.PosY);
            }
            points[points.Length - 1] = GetDistPortPoint(oPVis, new PointF(oPVis.PosX, oPVis.PosY), d);

            return points;
        }

        /// <summary>
        /// Holds the start point plus three points per pin and three for the final leg, 4 + 3 ×
        /// PinCount in all. Each leg comes from BuildRectangularSegment, and the end point it
        /// returns starts the next leg. The final leg ends at the second port's own position, not
        /// at its stub end.
        /// </summary>
        PointF[] BuildRectangularPointChain(PortVisualization iPVis, PortVisualization oPVis)
        {
            PointF[] points = new PointF[4 + iPVis.PinCount * 3];

            float d = PaintSettings.GetDimension(ThemeDimension.PortDistance);
            PointF lastP = points[0] = GetDistPortPoint(iPVis, GetPortPoint(iPVis), d);
            IList<Pin> pins = iPVis.Pins;
            for (int i = 0; i < pins.Count; i++)
            {
                Pin p = pins[i];
                lastP = BuildRectangularSegment(lastP, new PointF(p.PosX, p.PosY), out points[i * 3 + 1],
                    out points[i * 3 + 2], out points[i * 3 + 3]);
            }
            BuildRectangularSegment(lastP, new PointF(oPVis.PosX, oPVis.PosY), out points[points.Length - 3],
                    out points[points.Length - 2], out points[points.Length - 1]);

            return points;
        }

        /// <summary>
        /// Makes a vertical, horizontal, vertical step at the average height of the two ends.
        /// Example: p1 = (10,0) and p2 = (50,40) give my = 20, s1 = (10,20), s2 = (50,20), s3 =
        /// (50,40); s3 is also returned as the next start point.
        /// </summary>
        PointF BuildRectangularSegment(PointF p1, PointF p2, out PointF s1, out PointF s2, out PointF s3)
        {
            float my = (p1.Y + p2.Y) / 2;

            s1 = new PointF(p1.X, my);
            s2 = new PointF(p2.X, my);
            s3 = p2;

            return s3;
        }

        PointF[] BuildBezierPointChain(PortVisualization pVis, float x, float y)
        {
            PointF[] points = new PointF[4];

            points[0] = GetPortPoint(pVis);
            points[0] = GetDistPortPoint(pVis, points[0], PaintSettings.GetDimension(ThemeDimension.PortDistance) / 2);
            points[1] = GetDistPortPoint(pVis, points[0], PaintSettings.GetDimension(ThemeDimension.PortDistance));
            points[2] = new PointF(x, y);
            points[3] = new PointF(x, y);

            return points;
        }

        /// <summary>
        /// Returns four points per cubic Bezier: start, two controls, end. Each port gets a start
        /// point half a PortDistance out and a control point a full PortDistance beyond that. With
        /// no pins, one curve joins the ports; with pins, curve i runs from the previous pin (or
        /// the first start point) to pin i, and a final curve runs from the last pin to the second
        /// port. Example: d = 20 with the first port at (100,50) facing RIGHT gives iP1 = (110,50)
        /// and iP2 = (130,50).
        /// </summary>
        PointF[] BuildBezierPointChain(PortVisualization iPVis, PortVisualization oPVis)
        {
            float d = PaintSettings.GetDimension(ThemeDimension.PortDistance);

            PointF iP1 = GetPortPoint(iPVis);
            iP1 = GetDistPortPoint(iPVis, iP1, d / 2);
            PointF iP2 = GetDistPortPoint(iPVis, iP1, d);
            PointF oP1 = GetPortPoint(oPVis);
            oP1 = GetDistPortPoint(oPVis, oP1, d / 2);
            PointF oP2 = GetDistPortPoint(oPVis, oP1, d);

            List<PointF> l = new List<PointF>();

            int pc = iPVis.Pins.Count;
            if (pc == 0)
            {
                l.Add(iP1);
                l.Add(iP2);
                l.Add(oP2);
                l.Add(oP1);
            }
            else
            {
                // oCP1 and oCP2 are the controls leaving the previous point and entering pin i;
                // iCP2 is pin i's outgoing control, carried into the next curve as its first
                // control.
                PointF iCP1, iCP2, oCP1, oCP2;
                iCP1 = iCP2 = oCP1 = oCP2 = default(PointF);

                for (int i = 0; i < pc; i++)
                {
                    PointF lastP, nextP;
                    if (i == 0)
                    {
                        lastP = iP1;
                        oCP1 = iP2;
                    }
                    else
                    {
                        lastP = iPVis.Pins[i - 1].GetPos();
                        oCP1 = iCP2;
                    }
                    iCP1 = iPVis.Pins[i].GetPos();
                    if (i < pc - 1)
                        nextP = iPVis.Pins[i + 1].GetPos();
                    else
                        nextP = oP1;
                    // nextP is the following pin, or the second port's start point after the last
                    // pin, so the tangent at pin i also faces where the path goes next; both
                    // controls lie on one line through the pin, so adjacent curves meet without a
                    // kink.
                    BuildBezierPoints(lastP, iCP1, nextP, out oCP2, out iCP2, d / 2);

                    l.Add(lastP);
                    l.Add(oCP1);
                    l.Add(oCP2);
                    l.Add(iCP1);
                }

                // After the loop, iCP1 is the last pin and iCP2 its outgoing control.
                l.Add(iCP1);
                l.Add(iCP2);
                l.Add(oP2);
                l.Add(oP1);
            }

            return l.ToArray();
        }

        /// <summary>
        /// Places two control points on a line through pm that is perpendicular to the average of
        /// the angles seen from p1 and from p2, each at a third of the distance to that neighbour
        /// but no less than minDist. Example: p1 = (0,0), pm = (30,0), p2 = (60,0), minDist 10:
        /// angles 0 and π average to π/2 and are turned to π; d = 10, so pmbz1 = (20,0) toward p1
        /// and pmbz2 = (40,0) toward p2.
        /// </summary>
        void BuildBezierPoints(PointF p1, PointF pm, PointF p2, out PointF pmbz1, out PointF pmbz2, float minDist)
        {
            double lastAng = Math.Atan2(pm.Y - p1.Y, pm.X - p1.X);
            double nextAng = Math.Atan2(pm.Y - p2.Y, pm.X - p2.X);
            double ang = (lastAng + nextAng) / 2;
            ang = (lastAng < nextAng) ? ang + (Math.PI / 2) : ang - (Math.PI / 2);

            float d = Distance(p1, pm);
            // A zero distance stays zero and is then raised to minDist, so coincident points still
            // get controls minDist away.
            d = d > 0 ? d / 3 : 0;
            if (d < minDist) d = minDist;
            float d2 = Distance(p2, pm);
            d2 = d2 > 0 ? d2 / 3 : 0;
            if (d2 < minDist) d2 = minDist;

            pmbz1 = new PointF(
                (float)(pm.X + (Math.Cos(ang) * d)),
                (float)(pm.Y + (Math.Sin(ang) * d))
            );
            ang += Math.PI;
            pmbz2 = new PointF(
                (float)(pm.X + (Math.Cos(ang) * d2)),
                (float)(pm.Y + (Math.Sin(ang) * d2))
            );
        }

        /// <summary>
        /// Euclidean distance between the two points, returned as a float.
        /// </summary>
        float Distance(PointF p1, PointF p2)
        {
            return Convert.ToSingle(Math.Sqrt(
                Math.Pow(p2.X - p1.X, 2) +
                Math.Pow(p2.Y - p1.Y, 2)
            ));
        }

        /// <summary>Paint the selection rectangle.</summary>
        /// <param name="g">Graphics context on which to draw.</param>
        /// <param name="rect">Rectangle to paint as selection rectangle.</param>
        public void DrawSelectionRectangle(Graphics g, RectangleF rect)
        {
            // The fill uses the same colour at alpha 96 of 255, so items behind it stay visible;
            // the outline uses the full colour at the default pen width of 1.
            Color c = PaintSettings.GetColor(ThemeColor.SelectionRectangle);
            using (Pen p = new Pen(c))
            using (SolidBrush b = new SolidBrush(Color.FromArgb(96, c)))
            {
                g.FillRectangle(b, rect);
                g.DrawRectangle(p, rect.X, rect.Y, rect.Width, rect.Height);
            }
        }

        #endregion

        #region Destructors

        /// <summary>
        /// Makes a second Dispose call return at once.
        /// </summary>
        bool isDisposed = false;

        public void Dispose()
        {
            if (isDisposed)
                return;
            isDisposed = true;

            // The cache is static, so this disposes the shadow bitmaps for every instance; the
            // next GetBitmap call loads them again.
            ClearCache();
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
