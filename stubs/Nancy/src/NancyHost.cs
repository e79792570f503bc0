// Stand-in for Nancy 1.x: Nancy.Hosting.Self.NancyHost, serving the engine on System.Net.HttpListener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Nancy.Bootstrapper;

namespace Nancy.Hosting.Self
{
    /// <summary>
    /// Serves the engine over an HttpListener: a background thread takes each request and hands it
    /// to the thread pool, which builds a context, runs the engine and writes the answer. Unlike
    /// Nancy's self host, it gives the engine only the method, path, query, url-encoded form and
    /// cookies, with no request headers or other bodies.
    /// </summary>
    public class NancyHost : IDisposable
    {
        private readonly INancyBootstrapper bootstrapper;
        private readonly Uri[] baseUris;
        private HttpListener listener;
        private NancyEngine engine;

        public NancyHost(INancyBootstrapper bootstrapper, params Uri[] baseUris)
        {
            this.bootstrapper = bootstrapper;
            this.baseUris = baseUris;
        }

        public void Start()
        {
            bootstrapper.Initialise();
            engine = bootstrapper.GetEngine();
            var l = new HttpListener();
            // Prefixes are added as given, with only a trailing slash ensured; Nancy's host by
            // default rewrites localhost to a wildcard prefix.
            foreach (Uri uri in baseUris)
                l.Prefixes.Add(uri.ToString().EndsWith("/") ? uri.ToString() : uri + "/");
            l.Start();
            listener = l;
            new Thread(() => Listen(l)) { IsBackground = true, Name = "NancyHost" }.Start();
        }

        public void Stop()
        {
            if (listener != null)
                listener.Close();
            listener = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private void Listen(HttpListener l)
        {
            while (l.IsListening)
            {
                HttpListenerContext c;
                try
                {
                    c = l.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                ThreadPool.QueueUserWorkItem(_ => Process(c));
            }
        }

        private void Process(HttpListenerContext c)
        {
            try
            {
                HttpListenerRequest req = c.Request;
                string absPath = req.Url.AbsolutePath;
                string basePath = baseUris.Select(u => u.AbsolutePath.TrimEnd('/'))
                    .FirstOrDefault(b => absPath.StartsWith(b + "/", StringComparison.OrdinalIgnoreCase) || absPath == b) ?? "";
                string form = "";
                if (req.HasEntityBody && (req.ContentType ?? "").StartsWith("application/x-www-form-urlencoded"))
                    using (var reader = new StreamReader(req.InputStream, req.ContentEncoding))
                        form = reader.ReadToEnd();
                var cookies = new Dictionary<string, string>();
                foreach (string part in (req.Headers["Cookie"] ?? "").Split(';'))
                {
                    int eq = part.IndexOf('=');
                    if (eq > 0)
                        cookies[part.Substring(0, eq).Trim()] = part.Substring(eq + 1).Trim();
                }
                var ctx = new NancyContext
                {
                    Request = new Request
                    {
                        Method = req.HttpMethod.ToUpperInvariant(),
                        BasePath = basePath,
                        Path = absPath.Length > basePath.Length ? absPath.Substring(basePath.Length) : "/",
                        QueryString = req.Url.Query,
                        Query = Request.ParseUrlEncoded(req.Url.Query),
                        Form = Request.ParseUrlEncoded(form),
                        Cookies = cookies,
                    },
                };
                Response r = engine.HandleRequest(ctx);
                var body = new MemoryStream();
                r.Contents(body);
                byte[] data = body.ToArray();
                c.Response.StatusCode = (int)r.StatusCode;
                c.Response.ContentType = r.ContentType;
                foreach (var h in r.Headers)
                    c.Response.AddHeader(h.Key, h.Value);
                foreach (string cookie in r.Cookies)
                    c.Response.AppendHeader("Set-Cookie", cookie);
                c.Response.ContentLength64 = data.Length;
                c.Response.OutputStream.Write(data, 0, data.Length);
            }
            catch (Exception)
            {
                // the client went away, or the answer could not be written; the answer is closed below
            }
            try
            {
                c.Response.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
