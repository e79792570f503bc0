/*
 * Shows an incoming image in a zoomable, rotatable viewport and publishes the rectangle and two
 * points the user selects in it. Work converts any of nine image or matrix token types to a
 * Bitmap, hands it to the view through UpdateView and fires the trigger output. The ZoomPictureBox
 * and its viewport are created only when the viewport extension is first used. Zoom, offset,
 * rotation and selection are therefore kept in fields that the view's events update and that
 * persistence stores and restores. A new selection sets newSelection and activates the node, so
 * Work can push it to the output ports.
 */
using System.Drawing;
using System.Windows.Forms;

using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Model;
using SoltaNor.Persistence;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;

using de.torriren.controls;

namespace SoltaNor.Lib.Imaging.IO
{
    [ResourceNodeInfo("Imaging_IO")]
    public class NImageView : VisualNode
    {
        /// <summary>
        /// Shared by all instances; each new view takes the next number for its default caption.
        /// </summary>
        private static int counter = 1;

        /// <summary>
        /// Returns the current value and then increments it, so the first view gets 1 and the
        /// second gets 2.
        /// </summary>
        private static int GetNumber()
        {
            counter += 1;
            return counter - 1;
        }

        /// <summary>
        /// Resource text, a space and the number from GetNumber; used whenever no caption is given
        /// or stored.
        /// </summary>
        private readonly string defCaption;

        private readonly TriggerInPort triggerIP;
        private readonly TriggerOutPort triggerOP;
        private readonly InPort inP;

        private readonly InPort captionIP;

        private readonly OutPort selRectOP;
        private readonly OutPort selP1OP;
        private readonly OutPort selP2OP;

        private string caption;

        private ViewPortExtension viewPort;
        private ZoomPictureBox view;

        private Bitmap bmp;

        private PointF imgOffset;
        private float imgZoom;
        private float imgRotation;

        /// <summary>
        /// Set when the selection changes or is restored; UpdateSelectionOutPorts sends the
        /// selection once and then clears the flag.
        /// </summary>
        private bool newSelection;
        /// <summary>
        /// When the selection is cleared, these keep their old values, but they are emitted and
        /// stored only while selState is not None.
        /// </summary>
        private Point selP1, selP2;
        private ZoomPictureBox.SelectionStates selState;

        public NImageView()
            : base(true, false)
        {
            defCaption = Properties.Resources.NImageView_DefCaption + " " + GetNumber();

            imgZoom = 1f;

            triggerIP = new TriggerInPort(this);
            triggerOP = new TriggerOutPort(this);
            inP = new InPort(this, "image"
                , typeof(ARGBImage), typeof(RGBImage), typeof(Matrix<byte>)
                , typeof(RGBImage16), typeof(ARGBImage16), typeof(Matrix<ushort>)
                , typeof(RGBImage32), typeof(ARGBImage32), typeof(Matrix<float>));

            captionIP = new InPort(this, "caption", typeof(string));
            captionIP.IsMandatory = false;

            selRectOP = new OutPort(this, "selection", typeof(Rectangle));
            selP1OP = new OutPort(this, "point1", typeof(Point));
            selP2OP = new OutPort(this, "point2", typeof(Point));

            RegisterStreamInPorts(inP);

            IsSynchronizationModeChangeable = true;
            SynchronizationMode = SynchronizationMode.IndexGroup;
        }

        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();

            // The caption port is optional, so it is seeded with the default caption and the
            // caption starts out as defCaption even when nothing is connected.
            caption = defCaption;
            captionIP.UpdateToken(new Token(defCaption));
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            nVis.ClientHeight = 16;
            nVis.ClientWidth = 64;
            nVis.UseCaptionWidth = true;

            captionIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));

            selRectOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 0));
            selP1OP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 1));
            selP2OP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 2));
        }

        protected override void BeforeUseExtension(System.Type type)
        {
            base.BeforeUseExtension(type);

            // The view is built lazily, once, on first use of the viewport extension; until then
            // view and viewPort stay null.
            if (type == typeof(ViewPortExtension) && viewPort == null)
            {
                view = new ZoomPictureBox();
                view.Dock = DockStyle.Fill;
                view.ShowZoomLevelTools = true;
                view.ShowMeasureTools = true;
                view.ShowRotationTools = true;
                view.ShowSelectionTools = true;
                view.Overlay = ZoomPictureBox.OverlayMode.THIRD;
                view.Padding = new Padding(6);
                view.SelectionChanged += new System.EventHandler(NotifySelectionChanged);
                // The view starts from the stored zoom, offset, rotation and selection, so a
                // restored layout appears as soon as the viewport is opened.
                view.Zoom = imgZoom;
                view.ImageOffset = imgOffset;
                view.Rotation = imgRotation;
                view.SetSelection(selP1, selP2, selState);
                // ViewChanged is hooked only after the initial values are set, so any ViewChanged
                // raised by those setters does not reach NotifyViewChanged.
                view.ViewChanged += new ViewStateChangeHandler(NotifyViewChanged);

                viewPort = new ViewPortExtension("ViewPort", caption);
                viewPort.Icon = Properties.Resources.ImageViewPort;
                viewPort.ViewPortControl = view;

                AttachExtension(viewPort);
            }
        }

        /// <summary>
        /// Copies every view change the user makes into the fields that OnStore writes and
        /// BeforeUseExtension reapplies.
        /// </summary>
        private void NotifyViewChanged(ZoomPictureBox.ViewState state)
        {
            imgOffset = new PointF(state.ImageOffsetX, state.ImageOffsetY);
            imgZoom = state.ScaleFactor;
            imgRotation = state.Rotation;
        }

        private void NotifySelectionChanged(object sender, System.EventArgs e)
        {
            selState = view.SelectionState;
            // A cleared selection keeps the old points; only the state is recorded.
            if (selState != ZoomPictureBox.SelectionStates.None)
            {
                selP1 = view.SelectionPoint1;
                selP2 = view.SelectionPoint2;
            }
            newSelection = true;

            // The node is activated so that it works again and UpdateSelectionOutPorts can publish
            // the new selection.
            Activate();
        }

        protected override void PaintCustomArea(Graphics g, RectangleF area, IPaintProperties pp)
        {
            g.DrawString(caption, pp.GetFont(ThemeFont.CustomArea), pp.GetBrush(ThemeColor.CustomAreaForeground), area, new StringFormat()
            {
                FormatFlags = StringFormatFlags.NoWrap,
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center,
                Trimming = StringTrimming.EllipsisCharacter
            });
        }

        public override void Work(TokenSet ts)
        {
            // Nothing happens while the trigger input does not allow working, not even the trigger
            // output.
            if (!triggerIP.IsWorkingAllowed)
                return;

            Token captionToken = ts[captionIP];
            // Only a Valid caption token changes the caption; tokens in other states keep the
            // previous caption.
            if (captionToken.State == TokenState.Valid)
            {
                caption = captionToken.GetValue(defCaption);

                if (viewPort != null)
                {
                    viewPort.Caption = caption;
                    SafeRepaintCustomArea();
                }
            }

            Token inToken = ts[inP];
            // bmp is reset in both branches, so a NotSet input, or a value of none of the listed
            // types, shows no image.
            if (inToken.State == TokenState.NotSet)
            {
                bmp = null;
            }
            else 
            {
                bmp = null;
                if (inToken.Value is ARGBImage)
                    bmp = ((ARGBImage)inToken.Value).ToBitmap();
                else if (inToken.Value is RGBImage)
                    bmp = ((RGBImage)inToken.Value).ToBitmap();
                else if (inToken.Value is Matrix<byte>)
                    bmp = ColorTools.BitmapFromMatrix((Matrix<byte>)inToken.Value);
                else if (inToken.Value is ARGBImage16)
                    bmp = ((ARGBImage16)inToken.Value).ToBitmap();
                else if (inToken.Value is RGBImage16)
                    bmp = ((RGBImage16)inToken.Value).ToBitmap();
                else if (inToken.Value is Matrix<ushort>)
                    bmp = ColorTools.BitmapFromMatrix((Matrix<ushort>)inToken.Value);
                else if (inToken.Value is ARGBImage32)
                    bmp = ((ARGBImage32)inToken.Value).ToBitmap();
                else if (inToken.Value is RGBImage32)
                    bmp = ((RGBImage32)inToken.Value).ToBitmap();
                else if (inToken.Value is Matrix<float>)
                    bmp = ColorTools.BitmapFromMatrix((Matrix<float>)inToken.Value);
            }
            // The selection outputs are updated only here, during Work, and only while
            // newSelection is set.
            UpdateSelectionOutPorts();

            // view is still null before the viewport exists; UpdateView returns at once in that
            // case.
            ThreadHelper.SaveInvoke(view, new SimpleMethod(UpdateView));

            // Fires with the stream and index of the processed set, also when no image could be
            // shown.
            triggerOP.TriggerValid(ts.StreamOfSet, ts.IndexOfSet);
        }

        private void UpdateSelectionOutPorts()
        {
            // Without the flag the ports keep their tokens, so repeated Work runs do not resend an
            // unchanged selection.
            if (newSelection)
            {
                if (selState != ZoomPictureBox.SelectionStates.None)
                {
                    selP1OP.UpdateToken(new Token(selP1));
                    selP2OP.UpdateToken(new Token(selP2));
                    selRectOP.UpdateToken(new Token(ControlTools.CalcRectangle(selP1, selP2)));
                }
                else
                {
                    // A cleared selection turns all three outputs NotSet rather than sending the
                    // stale points.
                    selRectOP.UpdateTokenNotSet();
                    selP1OP.UpdateTokenNotSet();
                    selP2OP.UpdateTokenNotSet();
                }
                newSelection = false;
            }
        }

        private void UpdateView()
        {
            // view is created together with viewPort, so this check also covers a null view.
            if (viewPort == null) return;

            view.Image = bmp;
        }

        #region IPersistable Member

        public override void OnStore(IPropertyWriter pw)
        {
            base.OnStore(pw);

            pw.WriteProperty("caption", caption);

            pw.WritePropertyEnum("selectionState", selState);
            // Points are written only for an active selection; when none is stored, OnRestore
            // reads None and skips them.
            if (selState != ZoomPictureBox.SelectionStates.None)
            {
                pw.WriteProperty("selection_p1_x", selP1.X);
                pw.WriteProperty("selection_p1_y", selP1.Y);
                pw.WriteProperty("selection_p2_x", selP2.X);
                pw.WriteProperty("selection_p2_y", selP2.Y);
            }

            // View settings are stored only while an image is shown; otherwise OnRestore falls
            // back to zoom 1, offset 0,0 and rotation 0.
            if (bmp != null)
            {
                pw.WriteProperty("view_offset_x", imgOffset.X);
                pw.WriteProperty("view_offset_y", imgOffset.Y);
                pw.WriteProperty("view_zoom", imgZoom);
                pw.WriteProperty("view_rotation", imgRotation);
            }
        }

        public override void OnRestore(IPropertyReader pr)
        {
            base.OnRestore(pr);

            caption = pr.ReadPropertyAsString("caption", defCaption);
            // The restored caption goes into the caption port as well as the field.
            captionIP.UpdateToken(new Token(caption));

            selState = pr.ReadPropertyAsEnum("selectionState", ZoomPictureBox.SelectionStates.None);
            if (selState != ZoomPictureBox.SelectionStates.None)
            {
                selP1 = new Point(pr.ReadPropertyAsInt32("selection_p1_x", 0), pr.ReadPropertyAsInt32("selection_p1_y", 0));
                selP2 = new Point(pr.ReadPropertyAsInt32("selection_p2_x", 0), pr.ReadPropertyAsInt32("selection_p2_y", 0));
            }
            // The next Work then publishes the restored selection, or NotSet if none was stored.
            newSelection = true;

            imgOffset = new PointF(pr.ReadPropertyAsSingle("view_offset_x", 0), pr.ReadPropertyAsSingle("view_offset_y", 0));
            imgZoom = pr.ReadPropertyAsSingle("view_zoom", 1f);
            imgRotation = pr.ReadPropertyAsSingle("view_rotation", 0f);
            if (viewPort != null)
            {
                // The handler is unhooked while the restored values are applied, so a ViewChanged
                // raised by one setter cannot copy a partly restored state back into the fields;
                // SetSelection runs after rehooking.
                view.ViewChanged -= NotifyViewChanged;
                view.Zoom = imgZoom;
                view.ImageOffset = imgOffset;
                view.Rotation = imgRotation;
                view.ViewChanged += NotifyViewChanged;
                view.SetSelection(selP1, selP2, selState);
            }
        }

        #endregion
    }
}
