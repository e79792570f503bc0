/*
 * Base for function nodes drawn as a compact box: a small first text line, then up to two symbols
 * followed by a second text line. Trigger ports sit on top and the other ports on the sides.
 * Derived classes supply the texts, symbols and ports, and the width is recomputed from them
 * whenever UpdateVisualization runs. The "work" command and the default command both activate the
 * node.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Persistence;

namespace SoltaNor.Ext.Objects
{   
    /// <summary>
    /// Basisklasse für Funktionsknoten.
    /// </summary>
    public abstract class AbstractWrapper : VisualNode
    {
        #region Felder
        protected static readonly ImageList InteractionSymbols = ClrTools.CreateInteractionSymbolList();

        /// <summary>
        /// Static and shared by all nodes, hence the lock in GetSymbol.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, Image> symbolCache = new System.Collections.Generic.Dictionary<string, Image>();
    
        protected static readonly Font FontLine1 = new Font("Tahoma", 7f);
        
        protected static readonly Font FontLine2 = new Font("Tahoma", 8f);

        /// <summary>
        /// Vertical space of each text line; InitVisualization sizes the client area as 13 + 15 + 4
        /// = 32.
        /// </summary>
        protected static readonly float LineHeight1 = 13f;

        protected static readonly float LineHeight2 = 15f;

        /// <summary>
        /// Used only to obtain a Graphics for measuring text in GetMaxClientWidth.
        /// </summary>
        protected static readonly Bitmap FontMeasureBmp = new Bitmap(16, 16, PixelFormat.Format24bppRgb);
        #endregion
        
        protected AbstractWrapper()
            : base(true, true)
        {
            // Called from the constructor, so overrides of Init run before the derived class's
            // constructor body.
            Init();
        }

        protected abstract void InitPorts();

        protected abstract string GetTextLine1();

        protected abstract string GetTextLine2();

        protected virtual void Init()
        {
            AttachExtension(new InPortPersistenceExt());
            AddCommand (Properties.Resources.AbstractWrapper_CMD_Execute, "work");
        }

        public override void OnDefaultCommand()
        {
            OnCommand("work");
        }

        public override void OnCommand(string command)
        {
            if (command == "work")
                Activate();
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            base.InitVisualization(nVis);
            // The name is hidden because the custom area draws its own two text lines.
            nVis.ShowName = false;
            
            ConfigPortVisualizations();
            
            nVis.ClientHeight = LineHeight1 + LineHeight2 + 4;
            nVis.ClientWidth = GetMaxClientWidth();
        }
        
        protected void UpdateVisualization()
        {
            var nVis = NodeVisualization;
            // Returns quietly before a visualization exists; InitVisualization applies the same
            // settings once it is created.
            if (nVis == null)
                return;

            nVis.ClientWidth = GetMaxClientWidth();
            ConfigPortVisualizations();
            // Ports are reconfigured before ArrangePorts so that the layout uses the new
            // orientations.
            nVis.ArrangePorts();
            nVis.RepaintNode();
        }

        private void ConfigPortVisualizations()
        {
            foreach (InPort iP in InPorts)
                ConfigPortVisualization(iP);

            foreach (OutPort oP in OutPorts)
                ConfigPortVisualization(oP);
        }

        private static void ConfigPortVisualization(InPort iP)
        {
            PortVisualization pVis;
            // An existing port visualization is reused, so a new one is attached at most once per
            // port.
            if (iP.IsExtensionSupported("DNVisual:VisualPort"))
                pVis = (PortVisualization)iP.GetExtension("DNVisual:VisualPort");
            else
            {
                pVis = new PortVisualization();
                iP.AttachExtension(pVis);
            }

            // Ports named "trigger" or "triggerIn" go on top, and all other in ports on the left.
            pVis.Orientation = iP.Name.Equals("trigger") || iP.Name.Equals("triggerIn")
                                   ? PortOrientation.TOP
                                   : PortOrientation.LEFT;
        }

        private static void ConfigPortVisualization(OutPort oP)
        {
            PortVisualization pVis;
            if (oP.IsExtensionSupported("DNVisual:VisualPort"))
                pVis = (PortVisualization)oP.GetExtension("DNVisual:VisualPort");
            else
            {
                pVis = new PortVisualization();
                oP.AttachExtension(pVis);
            }

            // Out ports named "trigger" or "triggerOut" go on top, and the rest on the right.
            pVis.Orientation = oP.Name.Equals("trigger") || oP.Name.Equals("triggerOut")
                                   ? PortOrientation.TOP
                                   : PortOrientation.RIGHT;
        }

        protected virtual Image GetInteractionSymbol1()
        {
            return GetSymbol("Class");
        }
        
        protected virtual Image GetInteractionSymbol2()
        {
            return null;
        }

        /// <summary>
        /// The symbol for the key, taken from the list once: each read of the list makes a new bitmap.
        /// </summary>
        protected static Image GetSymbol(string key)
        {
            lock (symbolCache)
            {
                Image image;
                if (!symbolCache.TryGetValue(key, out image))
                    symbolCache[key] = image = InteractionSymbols.Images[key];
                return image;
            }
        }
        
        protected override void PaintCustomArea(Graphics g, RectangleF area, IPaintProperties pp)
        {
            var image1 = GetInteractionSymbol1();
            var image2 = GetInteractionSymbol2();
            
            float x = area.Left + 2;
            float y = area.Top + 2;
            
            // An alpha of 160 out of 255 draws the first line dimmer than the second.
            using (SolidBrush brush1 = new SolidBrush(Color.FromArgb(160, pp.GetColor(ThemeColor.CustomAreaForeground))))
                g.DrawString(GetTextLine1(), FontLine1, brush1, x, y);
            y += LineHeight1;

            if (image1 != null)
            {
                g.DrawImage(image1, x, y);
                x += image1.Width + 1;
            }
            
            if (image2 != null)
            {
                g.DrawImage(image2, x, y);
                x += image2.Width;
            }

            // The second line starts to the right of the symbols, one pixel lower.
            y += 1;
            g.DrawString(GetTextLine2(), FontLine2, pp.GetBrush(ThemeColor.CustomAreaForeground), x, y);
        }

        protected float GetMaxClientWidth()
        {
            var image1 = GetInteractionSymbol1();
            var image2 = GetInteractionSymbol2();
            
            // a is the width of line one and b the width of the symbol-and-text line, each
            // starting with a 6 px margin; each symbol adds its width plus 1.
            float a = 6;
            float b = 6;
            if (image1 != null)
                b += image1.Width + 1;
            
            if (image2 != null)
                b += image2.Width + 1;
                       
            using (Graphics g = Graphics.FromImage(FontMeasureBmp))
            {
                string text1 = GetTextLine1();
                string text2 = GetTextLine2();
                
                if (!String.IsNullOrEmpty(text1))
                    a += g.MeasureString(text1, FontLine1).Width;

                if (!String.IsNullOrEmpty(text2))
                    b += g.MeasureString(text2, FontLine2).Width;
            }

            // Example: one 16 px symbol and a second line measuring 40 give b = 6 + 17 + 40 = 63;
            // with a shorter first line the result is the 64 px minimum.
            return Math.Max(Math.Max(a, b), 64);
        }
    }
}
