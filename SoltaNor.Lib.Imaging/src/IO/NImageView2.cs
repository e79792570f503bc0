/*
 * Shows two image inputs side by side in a docked viewport, where the user can zoom, rotate,
 * measure and select in each view, and publishes each view's selection as a rectangle and two
 * corner points. Work converts whichever of the nine accepted image types arrives on each input
 * into a Bitmap, refreshes the selection outputs and hands the bitmaps to the views. The viewport
 * is built lazily the first time it is used. View state (offset, zoom, rotation, selection,
 * binding) lives in fields that the views' events keep current, so it can be stored, restored and
 * reapplied whether or not the controls exist. Selection events only raise flags, and the next
 * Work run turns them into output tokens.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using de.torriren.controls;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Lib.Imaging.Properties;
using SoltaNor.Model;
using SoltaNor.Persistence;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.IO
{
    [ResourceNodeInfo("Imaging_IO")]
    public class NImageView2 : VisualNode
    {
        /// <summary>
        /// Built once per instance from a resource text plus a running number, and used whenever no
        /// caption is stored or the caption token carries no value.
        /// </summary>
        private readonly string defCaption;
        private readonly TriggerInPort triggerIP;
        private readonly TriggerOutPort triggerOP;
        private readonly InPort captionIP;
        /// <summary>
        /// Both image inputs accept the same nine types, and Work turns each into a Bitmap.
        /// </summary>
        private readonly InPort inP1;
        private readonly InPort inP2;
        /// <summary>
        /// Each of the two views owns three selection outputs: the rectangle spanned by the two
        /// selection points and the two points themselves.
        /// </summary>
        private readonly OutPort sel1RectOP;
        private readonly OutPort sel1P1OP;
        private readonly OutPort sel1P2OP;
        private readonly OutPort sel2RectOP;
        private readonly OutPort sel2P1OP;
        private readonly OutPort sel2P2OP;

        public NImageView2()
            : base(true, false)
        {
            // The number comes from a static counter shared by all instances, so the first node
            // created gets 1, the second 2, and so on, giving each default caption a distinct
            // suffix.
            defCaption = Resources.NImageView2_DefCaption + " " + GetNumber();
            // Zoom starts at 1 so that views built before any restore show the image unscaled,
            // while offset and rotation keep their zero defaults.
            imgZoom1 = imgZoom2 = 1f;
            triggerIP = new TriggerInPort(this);
            triggerOP = new TriggerOutPort(this);
            captionIP = new InPort(this, "caption", typeof(string));
            captionIP.IsMandatory = false;
            inP1 = new InPort(this, "image1", typeof(ARGBImage), typeof(RGBImage),
                              typeof(Matrix<byte>), typeof(RGBImage16), typeof(ARGBImage16), typeof(Matrix<ushort>),
                              typeof(RGBImage32), typeof(ARGBImage32), typeof(Matrix<float>));
            sel1RectOP = new OutPort(this, "selection1", typeof (Rectangle));
            sel1P1OP = new OutPort(this, "point11", typeof (Point));
            sel1P2OP = new OutPort(this, "point12", typeof (Point));
            inP2 = new InPort(this, "image2", typeof(ARGBImage), typeof(RGBImage),
                              typeof(Matrix<byte>), typeof(RGBImage16), typeof(ARGBImage16), typeof(Matrix<ushort>),
                              typeof(RGBImage32), typeof(ARGBImage32), typeof(Matrix<float>));
            sel2RectOP = new OutPort(this, "selection2", typeof(Rectangle));
            sel2P1OP = new OutPort(this, "point21", typeof(Point));
            sel2P2OP = new OutPort(this, "point22", typeof(Point));


            // Both image inputs are stream ports. No synchronization is only the initial mode,
            // because the user may change it.
            RegisterStreamInPorts(inP1, inP2);
            IsSynchronizationModeChangeable = true;
            SynchronizationMode = SynchronizationMode.No;
        }

        public override void OnInitPortDefaults()
        {
            // Resets the caption to the default and pushes it into the caption port, so the port
            // token and the painted caption agree.
            base.OnInitPortDefaults();
            caption = defCaption;
            captionIP.UpdateToken(new Token(caption));
        }

        #region Visualization and Extensions

        protected override void InitVisualization(NodeVisualization nVis)
        {
            // The node body only needs room for one line of caption text, and UseCaptionWidth lets
            // it grow to fit that caption.
            nVis.ClientHeight = 16;
            nVis.ClientWidth = 96;
            nVis.UseCaptionWidth = true;
            captionIP.AttachExtension(new PortVisualization(PortOrientation.TOP, 0));
            // The first view's outputs sit at bottom positions 1 to 3 and the second view's at 11
            // to 13, keeping the two groups apart on the node.
            sel1RectOP.AttachExtension(new PortVisualization(PortOrientation.BOTTOM, 1));
            sel1P1OP.AttachExtension(new PortVisualization(PortOrientation.BOTTOM, 2));
            sel1P2OP.AttachExtension(new PortVisualization(PortOrientation.BOTTOM, 3));
            sel2RectOP.AttachExtension(new PortVisualization(PortOrientation.BOTTOM, 11));
            sel2P1OP.AttachExtension(new PortVisualization(PortOrientation.BOTTOM, 12));
            sel2P2OP.AttachExtension(new PortVisualization(PortOrientation.BOTTOM, 13));
        }

        protected override void BeforeUseExtension(Type type)
        {
            base.BeforeUseExtension(type);
            // The viewport is built only once, on the first request for a ViewPortExtension, and
            // later requests reuse it.
            if (type == typeof (ViewPortExtension) && viewPort == null)
            {
                splitContainer = new TableLayoutPanel();
                splitContainer.Dock = DockStyle.Fill;
                // Three columns: two 50 percent halves for the views and a fixed 5 pixel gap
                // between them, which is filled by a disabled button acting as a visual divider.
                splitContainer.ColumnCount = 3;
                splitContainer.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
                splitContainer.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 5F));
                splitContainer.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
                splitContainer.RowCount = 1;
                splitContainer.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));

                view1 = new ZoomPictureBox();
                view1.BorderStyle = BorderStyle.None;
                view1.Dock = DockStyle.Fill;
                view1.ShowZoomLevelTools = true;
                view1.ShowMeasureTools = true;
                view1.ShowRotationTools = true;
                view1.ShowSelectionTools = true;
                view1.Overlay = ZoomPictureBox.OverlayMode.PixelMeasures2;
                view1.Padding = new Padding(6);
                view1.Margin = new Padding(0);
                view1.SelectionChanged += NotifySelectionChanged1;
                // set view state
                view1.ImageOffset = imgOffset1;
                view1.Zoom = imgZoom1;
                view1.Rotation = imgRotation1;
                view1.SetSelection(sel1P1, sel1P2, selState1);
                view1.ViewChanged += NotifyViewChanged1;
                splitContainer.Controls.Add(view1);

                var spacer = new Button();
                spacer.Enabled = false;
                spacer.Text = "";
                spacer.Padding = new Padding(0);
                spacer.Margin = new Padding(0);
                spacer.Dock = DockStyle.Fill;

                splitContainer.Controls.Add(spacer);

                view2 = new ZoomPictureBox();
                view2.BorderStyle = BorderStyle.None;
                view2.Dock = DockStyle.Fill;
                view2.ShowZoomLevelTools = true;
                view2.ShowMeasureTools = true;
                view2.ShowRotationTools = true;
                view2.ShowSelectionTools = true;
                view2.Overlay = ZoomPictureBox.OverlayMode.PixelMeasures2;
                view2.Padding = new Padding(6);
                view2.Margin = new Padding(0);
                view2.SelectionChanged += NotifySelectionChanged2;
                // set view state
                view2.ImageOffset = imgOffset2;
                view2.Zoom = imgZoom2;
                view2.Rotation = imgRotation2;
                view2.SetSelection(sel2P1, sel2P2, selState2);
                view2.ViewChanged += NotifyViewChanged2;
                // set binding
                view2.Master = view1;
                view2.IsBoundToMaster = view2IsBoundToMaster;
                view2.IsBoundToMasterChanged += view2_IsBoundToMasterChanged;
                splitContainer.Controls.Add(view2);

                viewPort = new ViewPortExtension("ViewPort", caption);
                viewPort.Icon = Resources.ImageViewPort;
                viewPort.ViewPortControl = splitContainer;
                // The controls exist from this point on, so Work starts updating caption and
                // images in the viewport and OnRestore starts reapplying state to the views.
                AttachExtension(viewPort);
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Raised by the selection handlers and by OnRestore, and cleared in
        /// UpdateSelectionOutPorts, so selection outputs are sent only after a change rather than
        /// on every run.
        /// </summary>
        private bool newSelection1, newSelection2;
        /// <summary>
        /// When a selection is cleared these points keep their last values, because the handlers
        /// copy points only for a selection state other than None.
        /// </summary>
        private Point sel1P1, sel1P2, sel2P1, sel2P2;
        private ZoomPictureBox.SelectionStates selState1, selState2;
        private TableLayoutPanel splitContainer;
        private string caption;
        /// <summary>
        /// These view-state fields mirror the controls through ViewChanged, so they stay valid for
        /// OnStore even when no viewport was ever built.
        /// </summary>
        private float imgZoom1, imgZoom2;
        private float imgRotation1, imgRotation2;
        private PointF imgOffset1, imgOffset2;
        private ZoomPictureBox view1, view2;
        /// <summary>
        /// The last converted image for each input. It is also the test in OnStore for whether that
        /// view's offset, zoom and rotation are written.
        /// </summary>
        private Bitmap bmp1, bmp2;
        private ViewPortExtension viewPort;
        private bool view2IsBoundToMaster;

        private void NotifyViewChanged1(ZoomPictureBox.ViewState state)
        {
            // Copies the whole view state at once, overwriting offset, zoom and rotation together.
            imgOffset1 = new PointF(state.ImageOffsetX, state.ImageOffsetY);
            imgZoom1 = state.ScaleFactor;
            imgRotation1 = state.Rotation;
        }

        private void NotifyViewChanged2(ZoomPictureBox.ViewState state)
        {
            imgOffset2 = new PointF(state.ImageOffsetX, state.ImageOffsetY);
            imgZoom2 = state.ScaleFactor;
            imgRotation2 = state.Rotation;
        }

        private void NotifySelectionChanged1(object sender, EventArgs e)
        {
            // The state is always taken, but the points only when a selection exists, so clearing
            // a selection keeps the old points and the outputs for them are set to NotSet.
            selState1 = view1.SelectionState;
            if (selState1 != ZoomPictureBox.SelectionStates.None)
            {
                sel1P1 = view1.SelectionPoint1;
                sel1P2 = view1.SelectionPoint2;
            }
            newSelection1 = true;
            // The flag set above is consumed during Work by UpdateSelectionOutPorts.
            Activate();
        }

        private void NotifySelectionChanged2(object sender, EventArgs e)
        {
            selState2 = view2.SelectionState;
            if (selState2 != ZoomPictureBox.SelectionStates.None)
            {
                sel2P1 = view2.SelectionPoint1;
                sel2P2 = view2.SelectionPoint2;
            }
            newSelection2 = true;
            Activate();
        }

        private void view2_IsBoundToMasterChanged(object sender, EventArgs e)
        {
            view2IsBoundToMaster = view2.IsBoundToMaster;
        }

        protected override void PaintCustomArea(Graphics g, RectangleF area, IPaintProperties pp)
        {
            // The caption is drawn on one centred line, and text too wide for the area is cut with
            // an ellipsis instead of wrapping.
            g.DrawString(caption, pp.GetFont(ThemeFont.CustomArea), pp.GetBrush(ThemeColor.CustomAreaForeground), area,
                         new StringFormat
                         {
                             FormatFlags = StringFormatFlags.NoWrap,
                             Alignment = StringAlignment.Center,
                             LineAlignment = StringAlignment.Center,
                             Trimming = StringTrimming.EllipsisCharacter
                         });
        }

        #endregion

        #region Execution

        public override void Work(TokenSet ts)
        {
            // When the trigger input does not allow working, the node does nothing, and the
            // trigger output is not fired either.
            if (!triggerIP.IsWorkingAllowed) return;

            var capToken = ts[captionIP];
            // Only a Valid caption token changes the caption, so any other state keeps the
            // previous one. The viewport title and the node's custom area are refreshed only when
            // the viewport exists.
            if (capToken.State == TokenState.Valid)
            {
                caption = capToken.GetValue(defCaption);
                if (viewPort != null)
                {
                    viewPort.Caption = caption;
                    SafeRepaintCustomArea();
                }
            }
            var t1 = ts[inP1];
            // NotSet clears the image. For any other state the value is matched against the
            // accepted types in order, and a value that matches none of them also leaves bmp1
            // null, so the view ends up empty.
            if (t1.State == TokenState.NotSet)
            {
                bmp1 = null;
            }
            else
            {
                bmp1 = null;
                if (t1.Value is ARGBImage)
                    bmp1 = ((ARGBImage) t1.Value).ToBitmap();
                else if (t1.Value is RGBImage)
                    bmp1 = ((RGBImage) t1.Value).ToBitmap();
                else if (t1.Value is Matrix<byte>)
                    bmp1 = ColorTools.BitmapFromMatrix((Matrix<byte>)t1.Value);
                else if (t1.Value is ARGBImage16)
                    bmp1 = ((ARGBImage16) t1.Value).ToBitmap();
                else if (t1.Value is RGBImage16)
                    bmp1 = ((RGBImage16) t1.Value).ToBitmap();
                else if (t1.Value is Matrix<ushort>)
                    bmp1 = ColorTools.BitmapFromMatrix((Matrix<ushort>)t1.Value);
                else if (t1.Value is ARGBImage32)
                    bmp1 = ((ARGBImage32) t1.Value).ToBitmap();
                else if (t1.Value is RGBImage32)
                    bmp1 = ((RGBImage32) t1.Value).ToBitmap();
                else if (t1.Value is Matrix<float>)
                    bmp1 = ColorTools.BitmapFromMatrix((Matrix<float>)t1.Value);
            }

            // Same conversion as for the first input, giving bmp2 for the second view.
            var t2 = ts[inP2];
            if (t2.State == TokenState.NotSet)
            {
                bmp2 = null;
            }
            else
            {
                bmp2 = null;
                if (t2.Value is ARGBImage)
                    bmp2 = ((ARGBImage)t2.Value).ToBitmap();
                else if (t2.Value is RGBImage)
                    bmp2 = ((RGBImage)t2.Value).ToBitmap();
                else if (t2.Value is Matrix<byte>)
                    bmp2 = ColorTools.BitmapFromMatrix((Matrix<byte>)t2.Value);
                else if (t2.Value is ARGBImage16)
                    bmp2 = ((ARGBImage16)t2.Value).ToBitmap();
                else if (t2.Value is RGBImage16)
                    bmp2 = ((RGBImage16)t2.Value).ToBitmap();
                else if (t2.Value is Matrix<ushort>)
                    bmp2 = ColorTools.BitmapFromMatrix((Matrix<ushort>)t2.Value);
                else if (t2.Value is ARGBImage32)
                    bmp2 = ((ARGBImage32)t2.Value).ToBitmap();
                else if (t2.Value is RGBImage32)
                    bmp2 = ((RGBImage32)t2.Value).ToBitmap();
                else if (t2.Value is Matrix<float>)
                    bmp2 = ColorTools.BitmapFromMatrix((Matrix<float>)t2.Value);
            }

            // Runs before the views are updated and the trigger fires, so the selection outputs
            // change within the same run.
            UpdateSelectionOutPorts();

            // splitContainer is null until the viewport has been built, and UpdateViews returns
            // early when either view is missing, so in that case only the bitmaps and outputs
            // change.
            ThreadHelper.SaveInvoke(splitContainer, UpdateViews);
            // The outgoing trigger carries the stream and index of the incoming token set.
            triggerOP.TriggerValid(ts.StreamOfSet, ts.IndexOfSet);
        }

        private void UpdateSelectionOutPorts()
        {
            if (newSelection1)
            {
                // A None selection sets all three outputs to NotSet. Otherwise the two points go
                // out as they are, and the rectangle is computed from them by
                // ControlTools.CalcRectangle.
                if (selState1 != ZoomPictureBox.SelectionStates.None)
                {
                    sel1P1OP.UpdateToken(new Token(sel1P1));
                    sel1P2OP.UpdateToken(new Token(sel1P2));
                    sel1RectOP.UpdateToken(new Token(ControlTools.CalcRectangle(sel1P1, sel1P2)));
                }
                else
                {
                    sel1RectOP.UpdateTokenNotSet();
                    sel1P1OP.UpdateTokenNotSet();
                    sel1P2OP.UpdateTokenNotSet();
                }
                newSelection1 = false;
            }
            if (newSelection2)
            {
                if (selState2 != ZoomPictureBox.SelectionStates.None)
                {
                    sel2P1OP.UpdateToken(new Token(sel2P1));
                    sel2P2OP.UpdateToken(new Token(sel2P2));
                    sel2RectOP.UpdateToken(new Token(ControlTools.CalcRectangle(sel2P1, sel2P2)));
                }
                else
                {
                    sel2RectOP.UpdateTokenNotSet();
                    sel2P1OP.UpdateTokenNotSet();
                    sel2P2OP.UpdateTokenNotSet();
                }
                newSelection2 = false;
            }
        }

        private void UpdateViews()
        {
            // Both views are created together in BeforeUseExtension, so checking both covers the
            // case where the viewport was never built.
            if (view1 == null || view2 == null) return;
            try
            {
                view1.Image = bmp1;
                view2.Image = bmp2;
            }
            catch (Exception e)
            {
                // An exception while setting an image is shown to the user in a message box
                // instead of escaping the UI call.
                MessageBox.Show(e.ToString());
            }
        }

        #endregion

        #region OnStore/OnRetore

        public override void OnStore(IPropertyWriter pw)
        {
            base.OnStore(pw);

            // Selection points are written only for a selection state other than None, matching
            // OnRestore, which reads them only in that case.
            pw.WriteProperty("caption", caption);

            pw.WritePropertyEnum("selectionState1", selState1);
            if (selState1 != ZoomPictureBox.SelectionStates.None)
            {
                pw.WriteProperty("selection1_p1_x", sel1P1.X);
                pw.WriteProperty("selection1_p1_y", sel1P1.Y);
                pw.WriteProperty("selection1_p2_x", sel1P2.X);
                pw.WriteProperty("selection1_p2_y", sel1P2.Y);
            }
            // Offset, zoom and rotation are stored only when an image is shown. Without them,
            // restore falls back to offset 0,0, zoom 1 and rotation 0.
            if (bmp1 != null)
            {
                pw.WriteProperty("view1_offset_x", imgOffset1.X);
                pw.WriteProperty("view1_offset_y", imgOffset1.Y);
                pw.WriteProperty("view1_zoom", imgZoom1);
                pw.WriteProperty("view1_rotation", imgRotation1);
            }

            pw.WritePropertyEnum("selectionState2", selState2);
            if (selState2 != ZoomPictureBox.SelectionStates.None)
            {
                pw.WriteProperty("selection2_p1_x", sel2P1.X);
                pw.WriteProperty("selection2_p1_y", sel2P1.Y);
                pw.WriteProperty("selection2_p2_x", sel2P2.X);
                pw.WriteProperty("selection2_p2_y", sel2P2.Y);
            }
            // The binding flag is always written, unlike the image-dependent view state that
            // follows.
            pw.WriteProperty("view2_bound", view2IsBoundToMaster);
            if (bmp2 != null)
            {
                pw.WriteProperty("view2_offset_x", imgOffset2.X);
                pw.WriteProperty("view2_offset_y", imgOffset2.Y);
                pw.WriteProperty("view2_zoom", imgZoom2);
                pw.WriteProperty("view2_rotation", imgRotation2);
            }
        }

        public override void OnRestore(IPropertyReader pr)
        {
            base.OnRestore(pr);

            // The caption is pushed into the caption port as well, so a later Work run with that
            // token keeps the restored caption.
            caption = pr.ReadPropertyAsString("caption", defCaption);
            captionIP.UpdateToken(new Token(caption));

            selState1 = pr.ReadPropertyAsEnum("selectionState1",ZoomPictureBox.SelectionStates.None);
            // With no stored selection the point fields keep whatever values they already had,
            // because these reads happen only when the state is not None.
            if (selState1 != ZoomPictureBox.SelectionStates.None)
            {
                sel1P1 = new Point(pr.ReadPropertyAsInt32("selection1_p1_x", 0),
                                  pr.ReadPropertyAsInt32("selection1_p1_y", 0));
                sel1P2 = new Point(pr.ReadPropertyAsInt32("selection1_p2_x", 0),
                                  pr.ReadPropertyAsInt32("selection1_p2_y", 0));
            }
            // Set regardless of the stored state, so the next Work run republishes the restored
            // selection, or NotSet for None, on the outputs.
            newSelection1 = true;
            imgOffset1 =
                new PointF(pr.ReadPropertyAsSingle("view1_offset_x", 0f),
                           pr.ReadPropertyAsSingle("view1_offset_y", 0f));
            // Missing keys give zoom 1 and zero offset and rotation, the same view the constructor
            // sets up.
            imgZoom1 = pr.ReadPropertyAsSingle("view1_zoom", 1f);
            imgRotation1 = pr.ReadPropertyAsSingle("view1_rotation", 0f);

            selState2 = pr.ReadPropertyAsEnum("selectionState2", ZoomPictureBox.SelectionStates.None);
            if (selState2 != ZoomPictureBox.SelectionStates.None)
            {
                sel2P1 = new Point(pr.ReadPropertyAsInt32("selection2_p1_x", 0),
                                  pr.ReadPropertyAsInt32("selection2_p1_y", 0));
                sel2P2 = new Point(pr.ReadPropertyAsInt32("selection2_p2_x", 0),
                                  pr.ReadPropertyAsInt32("selection2_p2_y", 0));
            }
            newSelection2 = true;
            view2IsBoundToMaster = pr.ReadPropertyAsBoolean("view2_bound", false);
            imgOffset2 =
                new PointF(pr.ReadPropertyAsSingle("view2_offset_x", 0f),
                           pr.ReadPropertyAsSingle("view2_offset_y", 0f));
            imgZoom2 = pr.ReadPropertyAsSingle("view2_zoom", 1f);
            imgRotation2 = pr.ReadPropertyAsSingle("view2_rotation", 0f);

            // The views exist only after the viewport was built. Until then the fields alone carry
            // the restored state, and BeforeUseExtension applies it later.
            if (viewPort != null)
            {
                // ViewChanged is detached while values are pushed in. NotifyViewChanged1 copies
                // offset, zoom and rotation together, so if setting ImageOffset raised it, the
                // view's old zoom would overwrite the freshly restored imgZoom1 before it is
                // applied on the next lines.
                view1.ViewChanged -= NotifyViewChanged1;
                view2.ViewChanged -= NotifyViewChanged2;
                view1.ImageOffset = imgOffset1;
                view1.Zoom = imgZoom1;
                view1.Rotation = imgRotation1;
                view1.SetSelection(sel1P1, sel1P2, selState1);
                view2.ImageOffset = imgOffset2;
                view2.Zoom = imgZoom2;
                view2.Rotation = imgRotation2;
                view2.SetSelection(sel2P1, sel2P2, selState2);
                view1.ViewChanged += NotifyViewChanged1;
                view2.ViewChanged += NotifyViewChanged2;
                // Binding is applied last, after both views hold their own restored state and
                // their handlers are attached again.
                view2.IsBoundToMaster = view2IsBoundToMaster; 
            }
        }

        #endregion

        /// <summary>
        /// Static, so all instances share one sequence, and it counts up for each constructed node.
        /// </summary>
        private static int counter = 1;

        private static int GetNumber()
        {
            return counter++;
        }
    }
}
