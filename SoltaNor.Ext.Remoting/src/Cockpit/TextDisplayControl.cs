/*
 * Puts the extension's StringValue into a div when the cockpit renders, and returns the same value
 * for a "text" command. The client uses that command to refresh the div through the refresh
 * controls.
 */
using System;
using SoltaNor.Ext.Cockpit.Model;
using SoltaNor.Ext.Remoting.Model;
using SoltaNor.Ext.Remoting.Modules;

namespace SoltaNor.Ext.Remoting.Cockpit
{
    internal class TextDisplayControl: DisplayCockpitControlBase
    {
        public TextDisplayControl(string cockpitId, CockpitExtension ext) : base(cockpitId, ext) { }

        TextDisplayCockpitExtension TextDisplayExt => (TextDisplayCockpitExtension)Extension;

        public override void RenderContent(HtmlWriter w, CockpitViewModel cockpitView)
        {
            // The element id is the control Id plus "_display", so it is distinct for each
            // control.
            w.WriteTag("div", TextDisplayExt.StringValue, new[] { new Attr("id", Id +  "_display"), new Attr("class", "ctext") });
            RenderRefreshControls(w, "textDisplayControlRefresh");
        }

        public override dynamic Process(ModuleBase module, dynamic parameters)
        {
            // Any other cmd value gets NOT_FOUND instead of text.
            if (string.Equals("text", parameters.cmd))
                return TextDisplayExt.StringValue;
            return NOT_FOUND;
        }
    }
}
