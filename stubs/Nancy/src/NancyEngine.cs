// Stand-in for Nancy 1.x: the request engine (Nancy.NancyEngine with its route resolver, static
// content convention for /Content and the favicon): finds the route for a request, runs the
// pipeline and module hooks and turns the route's result into a response.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Nancy.Bootstrapper;

namespace Nancy
{
    public class NancyEngine
    {
        internal class RouteEntry
        {
            public Type ModuleType;
            public int Index;
            public string Method;
            public string Path;
            public Regex Pattern;
            public int Score;
        }

        internal readonly List<RouteEntry> Routes = new List<RouteEntry>();
        internal readonly ConcurrentQueue<string> Traces = new ConcurrentQueue<string>();
        internal readonly ViewEngine Views;
        private readonly IRootPathProvider rootPathProvider;
        private readonly byte[] favIcon;
        private readonly IPipelines pipelines;

        internal NancyEngine(IRootPathProvider rootPathProvider, byte[] favIcon, IEnumerable<Type> moduleTypes, IPipelines pipelines)
        {
            this.rootPathProvider = rootPathProvider;
            this.favIcon = favIcon;
            this.pipelines = pipelines;
            Views = new ViewEngine(rootPathProvider);
            // Modules are built once here to learn their routes, and anew for each request.
            foreach (Type t in moduleTypes)
            {
                var module = (NancyModule)Activator.CreateInstance(t);
                for (int i = 0; i < module.Routes.Count; i++)
                {
                    string path = TrimPath(module.Routes[i].Path);
                    string[] parts = Regex.Split(path, @"(\{\w+\})");
                    Routes.Add(new RouteEntry
                    {
                        ModuleType = t,
                        Index = i,
                        Method = module.Routes[i].Method,
                        Path = path,
                        Pattern = new Regex("^" + string.Concat(parts.Select(p => p.StartsWith("{") ? "(?<" + p.Trim('{', '}') + ">[^/]+)" : Regex.Escape(p))) + "$", RegexOptions.IgnoreCase),
                        // A literal segment outranks one mixing text and a capture, which outranks a bare capture.
                        Score = path.Split('/').Sum(s => !s.Contains("{") ? 3 : Regex.IsMatch(s, @"^\{\w+\}$") ? 1 : 2),
                    });
                }
            }
        }

        private static string TrimPath(string path)
        {
            return path.Length > 1 ? path.TrimEnd('/') : path;
        }

        internal Response HandleRequest(NancyContext ctx)
        {
            ctx.Engine = this;
            Response response = StaticContent(ctx.Request);
            if (response != null)
                return response;
            try
            {
                foreach (var hook in pipelines.BeforeRequest.ToList())
                    if ((response = hook(ctx)) != null)
                        break;
                ctx.Response = response ?? Invoke(ctx);
                foreach (var hook in pipelines.AfterRequest)
                    hook(ctx);
                response = ctx.Response;
            }
            catch (Exception e)
            {
                // There is no OnError pipeline here, and the exception's message always goes back
                // as plain text; Nancy runs the OnError hooks first.
                response = new Response { StatusCode = HttpStatusCode.InternalServerError, ContentType = "text/plain; charset=utf-8" };
                string text = (e.InnerException ?? e).Message;
                response.Contents = s => { var w = new StreamWriter(s); w.Write(text); w.Flush(); };
            }
            if (StaticConfiguration.EnableRequestTracing)
            {
                Traces.Enqueue(string.Format("{0:s} {1} {2}{3} -> {4}", DateTime.Now, ctx.Request.Method, ctx.Request.Path, ctx.Request.QueryString, (int)response.StatusCode));
                string dropped;
                while (Traces.Count > 50) Traces.TryDequeue(out dropped);
            }
            return response;
        }

        private Response Invoke(NancyContext ctx)
        {
            string path = TrimPath(ctx.Request.Path);
            RouteEntry best = null;
            Match match = null;
            // Methods must match exactly, so a HEAD request finds no route here; Nancy answers
            // HEAD from the GET route without a body.
            foreach (RouteEntry route in Routes.Where(r => r.Method == ctx.Request.Method))
            {
                Match m = route.Pattern.Match(path);
                if (m.Success && (best == null || route.Score > best.Score))
                {
                    best = route;
                    match = m;
                }
            }
            if (best == null)
                return new Response { StatusCode = HttpStatusCode.NotFound };

            var captures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in best.Pattern.GetGroupNames().Where(n => !char.IsDigit(n[0])))
                captures[name] = Uri.UnescapeDataString(match.Groups[name].Value);
            ctx.Parameters = new DynamicDictionary(captures);

            var module = (NancyModule)Activator.CreateInstance(best.ModuleType);
            module.Context = ctx;
            foreach (var hook in module.Before)
            {
                Response early = hook(ctx);
                if (early != null)
                    return early;
            }
            object result = module.Routes[best.Index].Action(ctx.Parameters);
            if (result == null)
                return new Response { StatusCode = HttpStatusCode.NotFound };
            if (result is string)
                return (string)result;
            // Only strings and Response objects work here; any other result, even an
            // HttpStatusCode, fails the cast and becomes a 500, where Nancy converts status codes
            // and negotiates models.
            return (Response)result;
        }

        private static readonly Dictionary<string, string> MimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".js", "application/javascript" }, { ".css", "text/css" }, { ".html", "text/html" },
            { ".png", "image/png" }, { ".gif", "image/gif" }, { ".jpg", "image/jpeg" }, { ".ico", "image/x-icon" },
        };

        /// <summary>Files under &lt;root&gt;/Content and the favicon, served without hooks.</summary>
        private Response StaticContent(Request request)
        {
            if (request.Method != "GET")
                return null;
            if (favIcon != null && request.Path.Equals("/favicon.ico", StringComparison.OrdinalIgnoreCase))
                return new Response { ContentType = "image/x-icon", Contents = s => s.Write(favIcon, 0, favIcon.Length) };
            if (!request.Path.StartsWith("/Content/", StringComparison.OrdinalIgnoreCase))
                return null;
            string dir = Path.GetFullPath(Path.Combine(rootPathProvider.GetRootPath(), "Content"));
            string file = Path.GetFullPath(Path.Combine(dir, Uri.UnescapeDataString(request.Path.Substring(9))));
            if (!file.StartsWith(dir + Path.DirectorySeparatorChar) || !File.Exists(file))
                return null;
            string mime;
            return new Response
            {
                ContentType = MimeTypes.TryGetValue(Path.GetExtension(file), out mime) ? mime : "application/octet-stream",
                Contents = s => { using (var f = File.OpenRead(file)) f.CopyTo(s); },
            };
        }
    }
}
