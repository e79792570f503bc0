/*
 * Serves a graph's cockpit over HTTP under the "runtime" base path to authenticated users: the
 * cockpit page, a streamed root fragment and per-control commands. Every route resolves the graph
 * from the route parameters through GetGraphView, then its cockpit through GraphCockpit.GetCockpit
 * and, for commands, the control named by cID. When a lookup yields null, the root and command
 * routes answer 404.
 */
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using SoltaNor.Ext.Remoting.Model;
using SoltaNor.Ext.Remoting.Cockpit;

namespace SoltaNor.Ext.Remoting.Modules
{
   public class CockpitModule : ModuleBase
   {
      public CockpitModule()
         : base("runtime")
      {
         // Nancy applies this check to every route the module registers, including the ones below.
         this.RequiresAuthentication();
         Get["/{rID}/graph/{gID}/cockpit.html"] = p => SafeHtmlView(GetCockpitView(p));
         Get["/{rID}/graph/{gID}/cockpit/root.html"] = p => GetCockpitRoot(p);
         // Only the display commands that read a value answer GET; commands that change state
         // need POST.
         Get["/{rID}/graph/{gID}/cockpit/control/{cID}/{cmd}"] = p => (string)p.cmd == "text" || (string)p.cmd == "image"
            ? ProcessCockpitCommand(p) : new Response { StatusCode = HttpStatusCode.NotFound };
         Post["/{rID}/graph/{gID}/cockpit/control/{cID}/{cmd}"] = p => ProcessCockpitCommand(p);
      }

      private dynamic GetCockpitView(dynamic parameters)
      {
         GraphViewModel graphView = GetGraphView(parameters);
         if (graphView == null)
            return null;

         return new CockpitViewModel(this, graphView.InternalGraph);
      }

      private dynamic GetCockpitRoot(dynamic parameters)
      {
         CockpitViewModel cockpitView = GetCockpitView(parameters);
         if (cockpitView == null)
            return new Response { StatusCode = HttpStatusCode.NotFound };

         GraphCockpit cockpit = GraphCockpit.GetCockpit(cockpitView.InternalGraph);

         // Nancy calls the Contents delegate when it writes the response, so the cockpit renders
         // straight into the output stream after this handler has returned.
         return new Response
         {
            Contents = stream => cockpit.Render(cockpitView, stream),
         };
      }

      private GraphCockpit GetCockpit(dynamic parameters)
      {
         GraphViewModel graphView = GetGraphView(parameters);
         if (graphView == null)
            return null;

         return GraphCockpit.GetCockpit(graphView.InternalGraph);
      }

      private CockpitControlBase GetCockpitControl(dynamic parameters)
      {
         GraphCockpit cockpit = GetCockpit(parameters);
         if (cockpit == null)
            return null;

         // A cID that matches no control yields null, which ProcessCockpitCommand turns into 404.
         return cockpit.GetControlById((string)parameters["cID"]);
      }

      private dynamic ProcessCockpitCommand(dynamic parameters)
      {
         CockpitControlBase control = GetCockpitControl(parameters);
         if (control == null)
         {
            return new Response { StatusCode = HttpStatusCode.NotFound };
         }

         // The control decides the reply; whatever Process returns becomes the response.
         return control.Process(this, parameters);
      }
   }
}
