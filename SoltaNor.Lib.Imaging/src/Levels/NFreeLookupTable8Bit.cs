/*
 * Holds a user-editable lookup table of 256 bytes and publishes it as a Vector<byte> on its only
 * port. The table starts as the identity mapping and is edited in a control-panel editor whose
 * change event reactivates the node. Each Work call republishes the table and repaints a small
 * curve preview. OnStore and OnRestore persist the table as a semicolon-separated list of numbers,
 * and a restore also pushes the loaded table to the output port.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Types.Base;
using SoltaNor.Persistence;
using System.Globalization;

namespace SoltaNor.Lib.Imaging.Levels
{
    [ResourceNodeInfo("Imaging_Levels")]
    public class NFreeLookupTable8Bit : VisualNode
    {        
        /// <summary>
        /// OP_LookupTable setter port.
        /// </summary>
        private readonly OutPort transOP;

        #region Property fields

        /// <summary>
        /// Entry i holds the output value for input value i. The constructor fills the table with
        /// the identity mapping, so trans[37] is 37 until it is edited.
        /// </summary>
        private readonly Vector<byte> trans;

        #endregion

        /// <summary>
        /// The editor is created only in InitControlPanel and is null until the control panel is
        /// built.
        /// </summary>
        private FreeLookupTable8BitControl editor;

        /// <summary>
        /// Node constructor.
        /// </summary>
        public NFreeLookupTable8Bit()
            : base(true, true)
        {
            // Create Ports                        
            transOP = new OutPort(this, "table", typeof(Vector<byte>));
            AttachExtension(new InPortPersistenceExt());

            trans = new Vector<byte>(256);
            for (var i = 0; i < 256; i++)
            {
                trans[i] = (byte)i;
            }
        }

        /// <summary>
        /// init port defaults
        /// </summary>
        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();

            // The table is placed on the output port from the start, before any Work call.
            transOP.UpdateToken(trans);
        }

        /// <summary>
        /// Init the Node Visualization
        /// </summary>
        /// <param name="nVis">Visualization context to be initializd.</param>
        protected override void InitVisualization(NodeVisualization nVis)
        {
            // The 64-by-64 client area fits PaintCustomArea, which draws one sample per pixel
            // column and scales values 0..255 down to 0..63.75 pixels.
            nVis.ClientWidth = 64;
            nVis.ClientHeight = 64;

            nVis.ShowName = false;
            // The table port sits on the top edge, and the node's name is hidden.
            transOP.AttachExtension(new PortVisualization(PortOrientation.TOP, 0));
        }

        /// <summary>
        /// Init controlpanel
        /// </summary>
        /// <param name="ctrlPanelExt">Controlpanel Extension.</param>
        protected override void InitControlPanel(NodeControlPanelExtension ctrlPanelExt)
        {
            // The editor receives the trans vector as its values. The change handler below only
            // reactivates the node; it copies nothing itself.
            editor = new FreeLookupTable8BitControl { Values = trans };
            editor.ValuesChanged += EditorValuesChangedHandler;
            editor.Dock = DockStyle.Fill;
            ctrlPanelExt.Control = editor;
        }

        void EditorValuesChangedHandler(object sender, EventArgs e)
        {
            Activate();
        }

        /// <summary>
        /// Critical Core Function.
        /// </summary>
        /// <param name="ts">TokenSet to process.</param>
        public override void Work(TokenSet ts)
        {
            // Work republishes the current table and requests a repaint, so the preview follows
            // edits.
            transOP.UpdateToken(trans);            
            SafeRepaintCustomArea();
        }

        protected override void PaintCustomArea(Graphics g, RectangleF area, IPaintProperties pp)
        {
            var sm = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // The polygon has 68 points: 64 curve samples, a right-edge point for entry 255, the
            // two bottom corners, and a left-edge point for entry 0. Together they close a filled
            // shape under the curve.
            var p = new PointF[68];
            for (var i = 0; i < 64; i++)
            {
                // Every fourth entry (0, 4, ..., 252) is sampled and divided by 4. For example, a
                // value of 128 at i = 32 is drawn 32 pixels above the bottom.
                var v = trans.GetValue(i*4)/4f;
                p[i] = new PointF(area.Left + i, area.Bottom - v);
            }
            p[64] = new PointF(area.Right, area.Bottom - trans.GetValue(255) / 4f);
            p[65] = new PointF(area.Right, area.Bottom);
            p[66] = new PointF(area.Left, area.Bottom);
            p[67] = new PointF(area.Left, area.Bottom - trans.GetValue(0)/4f);
            g.FillPolygon(pp.GetBrush(ThemeColor.CustomAreaForeground), p);

            // The saved smoothing mode is restored so that later drawing on the same Graphics is
            // unaffected.
            g.SmoothingMode = sm;
        }

        /// <summary>
        /// Puts the lookup table in writer.
        /// </summary>
        /// <param name="pw">Proeprty Writer.</param>
        public override void OnStore(IPropertyWriter pw)
        {
            base.OnStore(pw);

            // The identity table is stored as "0;1;2;...;255", with each value formatted using the
            // current UI culture.
            pw.WriteProperty("transfer", String.Join(";", Array.ConvertAll((byte[])trans, v => v.ToString(CultureInfo.CurrentUICulture))));
        }

        /// <summary>
        /// Reads the lookup table from reader.
        /// </summary>
        /// <param name="pr">Proeprty Reader.</param>
        public override void OnRestore(IPropertyReader pr)
        {
            base.OnRestore(pr);

            // This local trans shadows the field, which is why this.trans is used below. When the
            // property is missing, the table is left as it is.
            string trans = pr.ReadPropertyAsString("transfer", null);
            if (trans != null)
            {
                // byte.Parse throws on any item that is not a number from 0 to 255. Only the first
                // min(count, 256) entries are overwritten, so a shorter list keeps the remaining
                // entries and extra items are ignored.
                var transValues = Array.ConvertAll(trans.Split(';'), byte.Parse);
                int length = Math.Min(transValues.Length, this.trans.Length);
                for (int i = 0; i < length; ++i)
                {
                    this.trans[i] = transValues[i];
                }
                // The restored table goes to the output port at once, without waiting for Work.
                transOP.UpdateToken(this.trans);
            }
        }
    }
}
