/*
 * Serves as the shared base for Nancy modules, giving subclasses fixed status-code responses, view
 * helpers that turn a null view model into a 404 before rendering HTML, XML or JSON, and lookups
 * that walk route parameters from runtime to graph to node. Each lookup calls the one above it, so
 * a null at any level flows down as null and ends as a 404 in the view helpers.
 */
using System;
using Nancy;
using Nancy.Security;
using SoltaNor.Ext.Remoting.Model;

namespace SoltaNor.Ext.Remoting.Modules
{
    public abstract class ModuleBase : NancyModule, ICurrentUser
    {
        /// <summary>
        /// Static, so one instance of each response is shared by every module and request.
        /// </summary>
        protected static readonly Response OK = new Response { StatusCode = HttpStatusCode.OK };
        protected static readonly Response OK_NO_DATA = new Response { StatusCode = HttpStatusCode.NoContent };
        protected static readonly Response NOT_FOUND = new Response { StatusCode = HttpStatusCode.NotFound };
        protected static readonly Response UNPROCESSABLE = new Response { StatusCode = HttpStatusCode.UnprocessableEntity };
        protected static readonly Response BAD_REQUEST = new Response { StatusCode = HttpStatusCode.BadRequest };
        protected static readonly Response NOT_IMPLEMENTED = new Response { StatusCode = HttpStatusCode.NotImplemented };
        protected static readonly Response INTERNAL_ERROR = new Response { StatusCode = HttpStatusCode.InternalServerError };
        
        protected ModuleBase(string modulePath) : base(modulePath) 
        {
        }
        
        protected ModuleBase() : this(null) 
        {
        }
        
        protected object SafeHtmlView(ViewModelBase view, string template = null) 
        {
            // A null view means a lookup failed, and each Safe helper answers it with a new 404
            // response.
            if (view == null)
                return new Response { StatusCode = HttpStatusCode.NotFound };
            
            if (template == null)
                return View[view];
            
            return View[template, view];
        }
        
        protected object SafeXmlView(ViewModelBase view) 
        {
            if (view == null)
                return new Response { StatusCode = HttpStatusCode.NotFound };
            
            return Response.AsXml(view);
        }

        protected object SafeJsonView(ViewModelBase view) 
        {
            if (view == null)
                return new Response { StatusCode = HttpStatusCode.NotFound };
            
            return Response.AsJson(view);
        }
        
        protected ApplicationContextViewModel GetAppContextView(dynamic parameters) 
        {
            // The route parameters are not read; the view is built from this module alone.
            return NancyServerContext.Instance.CreateAppContextView(this);
        }
        
        protected RuntimeViewModel GetRuntimeView(dynamic parameters) 
        {
            // Only an rID of 0 yields a runtime: "0" passes, while "3" gives 3 and a missing or
            // non-numeric rID gives -1, and both of those return null.
            var id = ParseId("rID", parameters);
            
            if (id != 0)
                return null;
            
            return NancyServerContext.Instance.CreateRuntimeView(this);
        }

        protected GraphViewModel GetGraphView(dynamic parameters) 
        {
            RuntimeViewModel runtime = GetRuntimeView(parameters);
            
            // A null runtime short-circuits to null; otherwise gID, or -1 if it cannot be parsed,
            // is passed to GetGraph.
            return runtime?.GetGraph(ParseId("gID", parameters));
        }
        
        protected NodeViewModel GetNodeView(dynamic parameters) 
        {
            GraphViewModel graph = GetGraphView(parameters);
            
            return graph?.GetNode(ParseId("nID", parameters));
        }

        protected static int ParseId(string name, dynamic parameters) 
        {
            try 
            {
                // Any failure, from a missing key to non-numeric text or overflow, is caught and
                // reported as -1.
                return int.Parse(parameters[name]);
            }
            catch (Exception) 
            {
                return -1;
            }
        }
        
        /// <summary>
        /// Logged on means Nancy's context carries a user; UserName is null otherwise.
        /// </summary>
        public bool IsLoggedOn { get { return Context.CurrentUser != null; } }
        public string UserName { get { return IsLoggedOn ? Context.CurrentUser.UserName : null; } }
    }
}
