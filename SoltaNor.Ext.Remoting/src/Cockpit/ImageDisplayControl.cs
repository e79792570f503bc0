/*
 * Shows an extension's picture in a cockpit. The rendered img tag points its src at this control's
 * base path plus "image", and a request to that path reaches Process, which answers with the
 * current picture encoded as PNG. The extension's Size caps both width and height, and refresh
 * controls are written after the image.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Nancy;
using SoltaNor.Ext.Cockpit.Model;
using SoltaNor.Ext.Remoting.Model;
using SoltaNor.Ext.Remoting.Modules;

namespace SoltaNor.Ext.Remoting.Cockpit
{
    internal class ImageDisplayControl : DisplayCockpitControlBase
    {
        public ImageDisplayControl(string cockpitId, CockpitExtension ext) : base(cockpitId, ext) { }

        ImageDisplayCockpitExtension ImageDisplayExt => (ImageDisplayCockpitExtension)Extension;

        public override void RenderContent(HtmlWriter w, CockpitViewModel cockpitView)
        {
            // The picture is shown within a square of the element's size.
            w.WriteTag("img", new Attr("id", Id + "_display"), new Attr("class", "cimage"), new Attr("alt", ""),
                new Attr("src", GetBasePath(cockpitView) + "image"),
                new Attr("style", string.Format("max-width: {0}px; max-height: {0}px;", ImageDisplayExt.Size.Value)));
            RenderRefreshControls(w, "imageDisplayControlRefresh");
        }

        public override dynamic Process(ModuleBase module, dynamic parameters)
        {
            // The "image" command returns the last picture as PNG; without one there is no content.
            if (!string.Equals("image", parameters.cmd))
                return NOT_FOUND;
            Image image = ImageDisplayExt.Value;
            if (image == null)
                return OK_NO_DATA;
            // The picture is encoded in memory and copied out with ToArray, so the response writes
            // a fixed byte array of known length.
            var png = new MemoryStream();
            image.Save(png, ImageFormat.Png);
            byte[] data = png.ToArray();
            return new Response { ContentType = "image/png", Contents = s => s.Write(data, 0, data.Length) };
        }
    }
}
