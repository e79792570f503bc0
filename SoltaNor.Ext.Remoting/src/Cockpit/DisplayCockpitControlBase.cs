/*
 * Renders the shared refresh toolbar for display cockpit controls: a manual refresh button, an
 * auto-refresh checkbox and a refresh-interval input, followed by an inline script that turns the
 * input into a spinner and registers the control on the page. RenderRefreshControls is protected,
 * so derived controls supply the name of their own client-side refresh function.
 */
using Nancy;
using SoltaNor.Ext.Cockpit.Model;
using SoltaNor.Ext.Remoting.Model;
using SoltaNor.Ext.Remoting.Modules;

namespace SoltaNor.Ext.Remoting.Cockpit {
  /// <summary>
  /// A cockpit control that has remote display capabilities.
  /// </summary>
  internal class DisplayCockpitControlBase : CockpitControlBase
  {
    protected DisplayCockpitControlBase(string cockpitId, CockpitExtension ext) : base(cockpitId, ext) { }

    /// <summary>
    /// Creates HTML for typical information display controls.
    /// Initializes them and registers them with their JS module.
    /// </summary>
    protected void RenderRefreshControls(HtmlWriter w, string refreshFuncName)
    {
      // Element ids are this id plus a suffix, and the inline script finds the spinner by the same
      // prefix, so the two must stay in step.
      string ctrlId = Extension.CockpitControlId;
      string jsFuncRefresh = JsFunc("displayControlRefresh");
      string jsFuncToggleAutoRefresh = JsFunc("displayControlToggleAutoRefresh");
      string jsFuncChangeRefreshTime = JsFunc("displayControlChangeRefreshTime");
      w.StartTag("div", new Attr("class", "crefreshcontrols"));
        w.WriteTag("input", new Attr("type", "button"), new Attr("class", "button"), new Attr("value", "Refresh"),
          new Attr("onclick", jsFuncRefresh));
        w.WriteTag("input", new Attr("id", ctrlId + "_autorefresh"), new Attr("type", "checkbox"),
          new Attr("onchange", jsFuncToggleAutoRefresh));
        w.WriteTag("label", "Auto Refresh", new Attr("for", ctrlId + "_autorefresh"));
        w.WriteTag("input", new Attr("id", ctrlId + "_refreshtime"), new Attr("name", "refreshtime"),
          new Attr("style", "width: 2em;"));
        // Braces are doubled because the script passes through string.Format. The spinner allows
        // 0.1 to 3600 in 0.1 steps and starts at 5.0. Typed changes and spin clicks both call the
        // same handler. refreshFuncName goes in without quotes, so it must be a valid script
        // expression.
        w.WriteTag("script", string.Format(
          "$(function() {{ " +
          "$('#{0}_refreshtime').spinner({{ min: 0.1, max: 3600.0, step: 0.1, page: 1, numberFormat: 'n', " +
          "change: function() {{ {1} }}, " +
          "spin: function() {{ {1} }} }}); " +
          "$('#{0}_refreshtime').spinner('value', 5.0); " +
          "registerDisplayControl({2}, '{0}'); " +
          "}});",
          ctrlId, jsFuncChangeRefreshTime, refreshFuncName), new Attr("type", "text/javascript"));
      w.EndTag();
    }
  }

}
