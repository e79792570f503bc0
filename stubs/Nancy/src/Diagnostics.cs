// Stand-in for Nancy 1.x: Nancy.Diagnostics (DiagnosticsConfiguration, DiagnosticsHook.Disable):
// a password-protected page at the diagnostics path listing the routes and, with request tracing
// on, the last requests.
using System;
using System.Linq;
using System.Net;
using System.Text;
using Nancy.Bootstrapper;

namespace Nancy.Diagnostics
{
    public class DiagnosticsConfiguration
    {
        public DiagnosticsConfiguration()
        {
            Path = "/_Nancy";
        }

        public string Path { get; set; }

        public string Password { get; set; }
    }

    public class DiagnosticsHook
    {
        private readonly DiagnosticsConfiguration config;
        private readonly NancyEngine engine;

        internal DiagnosticsHook(DiagnosticsConfiguration config, NancyEngine engine)
        {
            this.config = config;
            this.engine = engine;
        }

        public static void Disable(IPipelines pipelines)
        {
            foreach (var hook in pipelines.BeforeRequest.Where(h => h.Target is DiagnosticsHook).ToList())
                pipelines.BeforeRequest.Remove(hook);
        }

        internal Response Handle(NancyContext ctx)
        {
            string path = "/" + config.Path.Trim('/');
            if (!ctx.Request.Path.Equals(path, StringComparison.OrdinalIgnoreCase)
                && !ctx.Request.Path.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase))
                return null;
            if (string.IsNullOrEmpty(config.Password))
                return "<html><body><p>Diagnostics are disabled: no diagnostics password is set.</p></body></html>";
            string given;
            // The password must be posted with every request here; Nancy signs the user in with a
            // diagnostics cookie instead.
            if (!ctx.Request.Form.TryGetValue("password", out given) || given != config.Password)
                return "<html><body><form method=\"post\"><label>Diagnostics password <input type=\"password\" name=\"password\"/></label>"
                    + "<input type=\"submit\" value=\"Show\"/></form></body></html>";
            var html = new StringBuilder("<html><body><h1>Routes</h1><ul>");
            foreach (var route in engine.Routes)
                html.Append("<li>").Append(route.Method).Append(' ').Append(WebUtility.HtmlEncode(route.Path)).Append("</li>");
            html.Append("</ul><h1>Requests</h1><ul>");
            foreach (string trace in engine.Traces.Reverse())
                html.Append("<li>").Append(WebUtility.HtmlEncode(trace)).Append("</li>");
            return html.Append("</ul></body></html>").ToString();
        }
    }
}
