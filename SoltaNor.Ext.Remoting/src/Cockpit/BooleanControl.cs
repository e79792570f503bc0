/*
 * Renders a cockpit extension as a labelled checkbox and handles the "update" command, which
 * writes the new checked state back to the extension.
 */
using Nancy.ModelBinding;
using SoltaNor.Ext.Cockpit.Model;
using SoltaNor.Ext.Remoting.Model;
using SoltaNor.Ext.Remoting.Modules;

namespace SoltaNor.Ext.Remoting.Cockpit
{
    class BooleanControl : CockpitControlBase
    {
        public BooleanControl(string cockpitId, CockpitExtension ext): base(cockpitId, ext) 
        {
            // The label already shows the name, so the heading from RenderHead is suppressed.
            IsTitleVisible = false;
        }

        BooleanCockpitExtension BoolExt
        {
            get
            {
                return (BooleanCockpitExtension)Extension;
            }
        }

        public override void RenderContent(HtmlWriter w, CockpitViewModel cockpitView)
        {
            // Changing the box calls booleanControlUpdate with this control's id, e.g.
            // "booleanControlUpdate('c1');".
            string onClick = JsFunc("booleanControlUpdate");
            var attrs = new System.Collections.Generic.List<Attr>();
            attrs.AddRange(new[]{
                new Attr("id", this.Id + "_input"),
                new Attr("type", "checkbox"),
                new Attr("name", "checkbox"),
                new Attr("value", "true"),
                new Attr("onchange",onClick)
            });
            // The checked attribute is written only when the value is true; without it the box
            // renders unchecked.
            if (BoolExt.Value)
            {
                attrs.Add(new Attr("checked", "checked"));
            }
            w.WriteTag("input",attrs.ToArray());
            w.WriteTag("label", Name,
                new Attr("for", Id + "_input"));
           
        }


        public override object Process(ModuleBase module , object parameters)
        {
            // Only cmd "update" is handled, answered with 204 No Content; any other command gets
            // 404.
            if( string.Equals(((dynamic)parameters).cmd, "update") )
            {
                // Checked is bound from the request data; a missing field leaves it false.
                var arg = module.Bind<UpdateArguments>();
                BoolExt.UpdateValue(arg.Checked);
                return OK_NO_DATA;
            }
            return NOT_FOUND;
        }

        private class UpdateArguments
        {
            public bool Checked { get; set; }
        }
    }
}
