/*
 * Shows the images a cockpit image element publishes in a zooming picture box and sizes the
 * control from the element's Size setting. Attaching sets the height, shows the element's current
 * value and subscribes to NewValue and to the Size setting's ValueChanged. Each new value goes
 * through ShowValue, which puts in a private copy and disposes the copy shown before.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.Ext.Cockpit;
using SoltaNor.Ext.Cockpit.Model;
using SoltaNor.WinApp.Properties;

namespace SoltaNor.WinApp.Cockpit
{
    /// <summary>
    /// Shows each image the element receives, scaled into a square of the element's size. The
    /// image is copied, because the graph may reuse or dispose its bitmap after publishing it.
    /// </summary>
    public class ImageDisplayControl : BaseCockpitOutputControl
    {
        private readonly PictureBox picture;
        private readonly ToolTip toolTip = new ToolTip();

        public ImageDisplayControl()
        {
            picture = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle };
            toolTip.SetToolTip(picture, Resources.ImageDisplayControl_ImageOutput);
            panelContent.Controls.Add(picture);
        }

        private ImageDisplayCockpitExtension ImageExt { get { return Extension as ImageDisplayCockpitExtension; } }

        protected override void OnCockpitExtensionAttaching()
        {
            base.OnCockpitExtensionAttaching();
            if (ImageExt == null) return;
            // Sizing runs before the first image is shown and before subscribing, so the control
            // has its height from the start.
            SizeChangedHandler(ImageExt, EventArgs.Empty);
            ShowValue(ImageExt.Value);
            BeginSyncedListeningToEvent<ValuePublishingEventArgs>(ImageExt, "NewValue", NewValueHandler);
            BeginSyncedListeningToEvent(ImageExt.Size, "ValueChanged", SizeChangedHandler);
        }

        protected override void OnCockpitExtensionRemoving()
        {
            if (ImageExt != null)
            {
                EndSyncedListeningToEvent<ValuePublishingEventArgs>(ImageExt, "NewValue", NewValueHandler);
                EndSyncedListeningToEvent(ImageExt.Size, "ValueChanged", SizeChangedHandler);
            }
            base.OnCockpitExtensionRemoving();
        }

        public override void ShowValue(object value)
        {
            // The old image is disposed only after the new one is in place, so the box never holds
            // a disposed image.
            var old = picture.Image;
            Image copy = null;
            var img = value as Image;
            if (img != null)
            {
                try
                {
                    // The copy is made while holding a lock on the source image. A failed copy is
                    // logged, and an empty picture is shown instead.
                    lock (img)
                        copy = new Bitmap(img);
                }
                catch (Exception e)
                {
                    CoreTrace.Warning(0, "The image could not be shown.", e);
                }
            }
            // A null value, or one that is not an Image, clears the picture.
            picture.Image = copy;
            if (old != null)
                old.Dispose();
        }

        private void NewValueHandler(object sender, ValuePublishingEventArgs e)
        {
            ShowValue(e.NewValue);
        }

        private void SizeChangedHandler(object sender, EventArgs e)
        {
            // The square side is clamped to at least 16 pixels; for example, a Size of 0 gives a
            // height of TitleRegionHeight + 16.
            Height = TitleRegionHeight + Math.Max(16, ImageExt.Size.Value);
        }
    }
}
