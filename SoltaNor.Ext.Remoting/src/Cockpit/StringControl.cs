/*
 * Edits a text extension value from the cockpit. RenderContent writes a textarea when the
 * extension is multiline and a single-line text input otherwise. Both call the same update
 * function on change. Process stores the bound NewValue on the "update" command.
 */
using System;
using System.Collections.Generic;
using Nancy.ModelBinding;
using SoltaNor.Ext.Cockpit.Model;
using SoltaNor.Ext.Remoting.Model;
using SoltaNor.Ext.Remoting.Modules;

namespace SoltaNor.Ext.Remoting.Cockpit {

  internal class StringControl : CockpitControlBase
  {
    public StringControl(string cockpitId, CockpitExtension ext) : base(cockpitId, ext) { }

    private StringCockpitExtension StringExt
    {
      get { return (StringCockpitExtension) Extension; }
    }

    public override void RenderContent(HtmlWriter w, CockpitViewModel cockpitView)
    {
      var attrs = new List<Attr> { new Attr("id", Id + "_input"), new Attr("name", "text"),
        new Attr("onchange", JsFunc("stringControlUpdate")) };
      // A MaxLength of 0 or less adds no maxlength attribute, so the browser does not limit the
      // length.
      if (StringExt.MaxLength.Value > 0)
        attrs.Add(new Attr("maxlength", StringExt.MaxLength.Value.ToString()));
      if (StringExt.Multiline.Value) {
        w.WriteTag("textarea", StringExt.Value ?? "", attrs.ToArray());
      } else {
        attrs.Add(new Attr("type", "text"));
        // The text goes into an attribute here, so it is escaped first, and a null value is shown
        // as empty.
        attrs.Add(new Attr("value", HtmlWriter.Escape(StringExt.Value ?? "")));
        w.WriteTag("input", attrs.ToArray());
      }
    }

    public override Object Process(ModuleBase module, Object parameters)
    {
      // Only "update" with a NewValue (which may be empty) sets the text.
      if (("update").Equals((string) ((dynamic) parameters).cmd)) {
        var input = module.Bind<UpdateArguments>();
        if (input.NewValue == null)
          return BAD_REQUEST;
        StringExt.UpdateValue(input.NewValue);
        return OK_NO_DATA;
      }
      return NOT_FOUND;
    }

    private class UpdateArguments
    {
      public String NewValue { get; set; }
    }
  }

}
