// Stand-in for Nancy 1.x: Nancy.NancyModule (routes Get/Post/Delete, Context, View, Response)
// and Nancy.FormatterExtensions (Response.AsXml / AsJson).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml.Serialization;

namespace Nancy
{
    /// <summary>
    /// Collects a module's routes as literal method and path pairs plus before-hooks, and renders
    /// views through the context's engine; unlike Nancy's module it offers only Get, Post and
    /// Delete, with no Put, Patch, Head or Options.
    /// </summary>
    public abstract class NancyModule
    {
        internal class Route
        {
            public string Method;
            public string Path;
            public Func<dynamic, dynamic> Action;
        }

        internal readonly List<Route> Routes = new List<Route>();

        /// <summary>Hooks run before the route; one that returns a response ends the request.</summary>
        internal readonly List<Func<NancyContext, Response>> Before = new List<Func<NancyContext, Response>>();

        protected NancyModule() : this(null)
        {
        }

        protected NancyModule(string modulePath)
        {
            ModulePath = modulePath ?? "";
            Get = new RouteBuilder("GET", this);
            Post = new RouteBuilder("POST", this);
            Delete = new RouteBuilder("DELETE", this);
            View = new ViewRenderer(this);
            Response = new DefaultResponseFormatter(this);
        }

        public string ModulePath { get; private set; }

        public NancyContext Context { get; set; }

        public Request Request { get { return Context == null ? null : Context.Request; } }

        public RouteBuilder Get { get; private set; }

        public RouteBuilder Post { get; private set; }

        public RouteBuilder Delete { get; private set; }

        public ViewRenderer View { get; private set; }

        public IResponseFormatter Response { get; private set; }

        public class RouteBuilder
        {
            private readonly string method;
            private readonly NancyModule module;

            internal RouteBuilder(string method, NancyModule module)
            {
                this.method = method;
                this.module = module;
            }

            public Func<dynamic, dynamic> this[string path]
            {
                set
                {
                    string prefix = module.ModulePath.Length == 0 || module.ModulePath.StartsWith("/") ? module.ModulePath : "/" + module.ModulePath;
                    module.Routes.Add(new Route { Method = method, Path = prefix.TrimEnd('/') + "/" + path.TrimStart('/'), Action = value });
                }
            }
        }

        public class ViewRenderer
        {
            private readonly NancyModule module;

            internal ViewRenderer(NancyModule module)
            {
                this.module = module;
            }

            /// <summary>Renders the view named after the model's type, less a trailing "Model".</summary>
            public Response this[dynamic model]
            {
                get
                {
                    string name = ((object)model).GetType().Name;
                    if (name.EndsWith("Model")) name = name.Substring(0, name.Length - 5);
                    return this[name, (object)model];
                }
            }

            public Response this[string viewName, dynamic model]
            {
                get { return module.Context.Engine.Views.Render(viewName, (object)model); }
            }
        }
    }

    public interface IResponseFormatter
    {
        NancyContext Context { get; }
    }

    internal class DefaultResponseFormatter : IResponseFormatter
    {
        private readonly NancyModule module;

        public DefaultResponseFormatter(NancyModule module)
        {
            this.module = module;
        }

        public NancyContext Context { get { return module.Context; } }
    }

    public static class FormatterExtensions
    {
        public static Response AsXml<TModel>(this IResponseFormatter formatter, TModel model)
        {
            return new Response
            {
                ContentType = "application/xml",
                Contents = s => new XmlSerializer(model.GetType()).Serialize(s, model),
            };
        }

        public static Response AsJson<TModel>(this IResponseFormatter formatter, TModel model)
        {
            byte[] data = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(model));
            return new Response
            {
                ContentType = "application/json; charset=utf-8",
                Contents = s => s.Write(data, 0, data.Length),
            };
        }
    }
}
