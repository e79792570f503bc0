/*
 * Serves authenticated HTTP routes under "runtime" for runtimes, graphs and their nodes: HTML
 * views, graph images as PNG or JPEG, graph deletion and node activation. Each handler resolves
 * route values (rID, gID, nID) through the base view lookups and returns NOT_FOUND when the lookup
 * yields null. Image bodies are produced by a Contents delegate, so the graph is rendered only
 * when Nancy writes the response, and rendering errors are logged there instead of reaching the
 * handler.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using SoltaNor.Ext.Remoting.Model;
using Nancy;
using Nancy.Security;
using Nancy.Authentication.Forms;
using Nancy.ModelBinding;
using SoltaNor.Core;
using Stream = System.IO.Stream;

namespace SoltaNor.Ext.Remoting.Modules
{
    public class RuntimeModule : ModuleBase
    {
        public RuntimeModule()
            : base("runtime")
        {
            // Registers a module-level before-request check, so it guards every route below.
            this.RequiresAuthentication();

            Get["/{rID}/index.html"] = p => SafeHtmlView(GetRuntimeView(p));

            Get["/{rID}/nodelibs.html"] = p
                => SafeHtmlView(GetRuntimeView(p), "NodeLibraries");

            Get["/{rID}/graph/list.html"] = p
                => SafeHtmlView(GetRuntimeView(p), "GraphList");

            Get["/{rID}/graph/{gID}/index.html"] = p
                => SafeHtmlView(GetGraphView(p));

            Get["/{rID}/graph/{gID}/image.html"] = p
                => SafeHtmlView(GetGraphView(p), "GraphImage");

            // The typ segment is the file extension and selects the encoder in GetGraphImageFile.
            Get["/{rID}/graph/{gID}/image.{typ}"] = GetGraphImageFile;

            // Deletion is reachable both by the DELETE verb and by a plain GET on ".../delete",
            // sharing one handler.
            Delete["/{rID}/graph/{gID}/"] = DeleteGraph;

            Get["/{rID}/graph/{gID}/delete"] = DeleteGraph;

            Get["/{rID}/graph/{gID}/node/{nID}/index.html"] = p
                => SafeHtmlView(GetNodeView(p));

            Get["/{rID}/graph/{gID}/node/{nID}/activate"] = ActivateNode;
        }

        /// <summary>
        /// Removes the resolved graph and answers with no body, or NOT_FOUND when it cannot be
        /// resolved.
        /// </summary>
        private object DeleteGraph(dynamic parameters)
        {
            GraphViewModel graph = GetGraphView(parameters);

            if (graph == null)
            {
                return NOT_FOUND;
            }

            graph.Remove();

            return OK_NO_DATA;
        }

        private object GetGraphImageFile(dynamic parameters)
        {
            GraphViewModel graph = GetGraphView(parameters);

            if (graph == null)
            {
                return NOT_FOUND;
            }

            string type = parameters.typ;

            // Image options come from the request values, then ApplyDefaults runs on the bound
            // object.
            var imgParams = this.Bind<ImageParameter>();
            imgParams.ApplyDefaults();

            CoreTrace.Verbose(
                string.Format("Get Graph Image {0} ({1}) as '{2}'", graph.Name, graph.Id, type), imgParams);

            switch (type)
            {
                case "png":
                    // Contents runs after this handler returns, so graph and imgParams are
                    // captured for later use.
                    return new Response
                    {
                        Contents = s => WriteGraphViewAsPng(s, graph, imgParams),
                        ContentType = "image/png",
                    };

                case "jpg":
                    // Bg is set after binding and defaults, so a JPEG request always renders with
                    // Bg true whatever the client sent.
                    imgParams.Bg = true;
                    return new Response
                    {
                        Contents = s => WriteGraphViewAsJpeg(s, graph, imgParams),
                        ContentType = "image/jpeg",
                    };
            }

            // The switch is case-sensitive, so "PNG" or "gif" both end here.
            return NOT_IMPLEMENTED;
        }

        private static void WriteGraphViewAsPng(
             Stream target, GraphViewModel graph, ImageParameter parameter)
        {
            try
            {
                // A failure in GetImage or Save is only logged, so the client may receive a
                // partial or empty body.
                graph.GetImage(parameter).Save(target, ImageFormat.Png);
            }
            catch(Exception exc)
            {
                CoreTrace.Warning(0, "Error occurred.", exc);
            }
        }

        private static void WriteGraphViewAsJpeg(
             Stream target, GraphViewModel graph, ImageParameter parameter)
        {
            // Takes the first installed encoder whose description is exactly "JPEG".
            var jpgEncoder = ImageCodecInfo
                .GetImageEncoders()
                .FirstOrDefault(ci => ci.FormatDescription == "JPEG");

            if (jpgEncoder == null)
            {
                CoreTrace.Error(0, "No JPEG encoder found.");
                // Nothing is written, leaving the response body empty.
                return;
            }

            // The long cast selects the EncoderParameter overload that Encoder.Quality expects.
            EncoderParameters encParams = new EncoderParameters
            {
                Param = new[]
                {
                    new EncoderParameter(
                        Encoder.Quality, (long)parameter.GetQuality()),
                },
            };
            try
            {
                graph.GetImage(parameter).Save(target, jpgEncoder, encParams);
            }
            catch(Exception exc)
            {
                CoreTrace.Warning(0, "Error occurred.", exc);
            }
        }

        /// <summary>
        /// Activates the resolved node and answers with no body, or NOT_FOUND when it cannot be
        /// resolved.
        /// </summary>
        private object ActivateNode(dynamic parameters)
        {
            NodeViewModel node = GetNodeView(parameters);

            if (node == null)
            {
                return NOT_FOUND;
            }

            node.Activate();

            return OK_NO_DATA;
        }
    }
}
