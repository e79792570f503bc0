/*
 * Renders a placeholder cockpit control whose only output is a fixed "not supported" message,
 * inside one div with class "cmsg".
 */
using SoltaNor.Ext.Cockpit.Model;
using SoltaNor.Ext.Remoting.Model;

namespace SoltaNor.Ext.Remoting.Cockpit
{
    class NotSupportedControl : CockpitControlBase
    {
        public NotSupportedControl(string cockpitId, CockpitExtension ext)
            : base(cockpitId, ext)
        {
        }

        public override void RenderContent(HtmlWriter writer, CockpitViewModel cockpitView)
        {
            // The div id appends "_notsupported" to the control's Id, so Id "c1" yields
            // "c1_notsupported"; the view model is not read.
            writer.WriteTag("div", "The control is not supported.", new Attr("class", "cmsg"), new Attr("id", Id + "_notsupported"));
        }
    }
}
