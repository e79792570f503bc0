/*
 * Base for cockpit control views: it registers each control with its extension, renders a wrapper
 * around the control's content and answers commands, with 404 by default. Rendering is split into
 * RenderHead, RenderContent and RenderFoot, which must run in that order because the head opens
 * two divs that the foot closes. Subclasses override the content and Process, and reply with the
 * shared status responses.
 */
using SoltaNor.Ext.Cockpit;
using SoltaNor.Ext.Cockpit.Model;
using SoltaNor.Ext.Remoting.Model;
using SoltaNor.Ext.Remoting.Modules;
using Nancy;
namespace SoltaNor.Ext.Remoting.Cockpit
{
    abstract class CockpitControlBase : ICockpitControlView
    {
        /// <summary>
        /// Body-less responses shared by all controls as Process results.
        /// </summary>
        protected static readonly Response OK = new Response
        {
            StatusCode = HttpStatusCode.OK
        };

        protected static readonly Response OK_NO_DATA = new Response
        {
            StatusCode = HttpStatusCode.NoContent
        };

        protected static readonly Response NOT_FOUND = new Response
        {
            StatusCode = HttpStatusCode.NotFound
        };


        protected static readonly Response UNPROCESSABLE = new Response
        {
            StatusCode = HttpStatusCode.UnprocessableEntity
        };

        protected static readonly Response BAD_REQUEST = new Response
        {
            StatusCode = HttpStatusCode.BadRequest
        };

        protected static readonly Response NOT_IMPLEMENTED = new Response
        {
            StatusCode = HttpStatusCode.NotImplemented
        };

        protected static readonly Response INTERNAL_ERROR = new Response
        {
            StatusCode = HttpStatusCode.InternalServerError
        };

        protected CockpitControlBase(string cockpitId, CockpitExtension ext)
        {
            CockpitId = cockpitId;
            Extension = ext;
            IsTitleVisible = true;
            // Registration runs in the base constructor, before any subclass constructor body, and
            // is keyed by cockpitId.
            Extension.Views.Add(cockpitId, this);
        }

        public bool IsTitleVisible
        {
            get;
            protected set;
        }

        public string CockpitId
        {
            get;
            private set;
        }

        /// <summary>
        /// With MyPath "/c/" and control id "c1" this gives "/c/control/c1/".
        /// </summary>
        protected string GetBasePath(CockpitViewModel cockpitView)
        {
            return cockpitView.MyPath + "control/" + Extension.CockpitControlId + "/";
        }
        public CockpitExtension Extension
        {
            get;
            private set;
        }

        protected string Id
        {
            get
            {
                return Extension.CockpitControlId;
            }
        }

        protected string Name
        {
            get
            {
                return Extension.Name.Value;
            }
        }

        public virtual void RenderHead(HtmlWriter w, CockpitViewModel cockpitView)
        {
            w.StartTag("div", new Attr("class", "cctrl"));
            if (IsTitleVisible)
            {
                w.WriteTag("h2", Extension.Name.Value, new Attr("class", "ctitle"));
            }
            // The inner div's id is the control id; content rendered next lands inside it.
            w.StartTag("div", new Attr("id", Extension.CockpitControlId),new Attr("class","cccontent"));
            return;
        }

        public virtual void RenderContent(HtmlWriter w, CockpitViewModel cockpitView)
        {
           w.WriteTag("div", "Content not implemented.",new Attr("class","cmsg")); 
        }

        public virtual void RenderFoot(HtmlWriter w, CockpitViewModel cockpitView)
        {
            // Closes the inner content div, then the outer cctrl div opened in RenderHead.
            w.EndTag();
            w.EndTag();
        }

        protected string JsFunc(string name)
        {
            // With name "f" and control id "c1" this gives "f('c1');", usable as an inline
            // handler.
            return string.Format("{0}('{1}');", name, Extension.CockpitControlId);
        }


        /// <summary>
        /// Controls that take no commands answer every request with 404.
        /// </summary>
        public virtual object Process(ModuleBase module, object parameters)
        {
            return NOT_FOUND;
        }
    }
}
