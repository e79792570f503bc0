/*
 * Shows an enum-typed extension value as a drop-down and takes updates to it from the page.
 * RenderContent writes one option per enum name and marks the current value. Process handles the
 * "update" command by checking the posted name before passing the parsed value to the extension.
 */
using System;
using System.Collections.Generic;
using Nancy;
using Nancy.ModelBinding;
using SoltaNor.Ext.Cockpit.Model;
using SoltaNor.Ext.Remoting.Model;
using SoltaNor.Ext.Remoting.Modules;

namespace SoltaNor.Ext.Remoting.Cockpit {

  internal class EnumControl : CockpitControlBase
  {
    public EnumControl(string cockpitId, CockpitExtension ext) : base(cockpitId, ext) { }

    private EnumCockpitExtension EnumExt
    {
      get { return (EnumCockpitExtension) Extension; }
    }

    public override void RenderContent(HtmlWriter w, CockpitViewModel cockpitView)
    {
      string jsFuncUpdate = JsFunc("stringControlUpdate");
      w.StartTag("select", new Attr("id", Id + "_input"), new Attr("size", "1"),
        new Attr("name", "enum"), new Attr("onchange", jsFuncUpdate));
        if (EnumExt.EnumType != null) {
          var attrs = new List<Attr>();
          foreach (string entry in Enum.GetNames(EnumExt.EnumType)) {
            // The list is reused for each option, so it is cleared to stop a selected attribute
            // carrying over to later options.
            attrs.Clear();
            attrs.Add(new Attr("value", entry));
            if (EnumExt.Value != null && Enum.GetName(EnumExt.EnumType, EnumExt.Value) == entry)
              attrs.Add(new Attr("selected", "selected"));
            w.WriteTag("option", entry, attrs.ToArray());
          }
        }
      w.EndTag();
    }

    public override Object Process(ModuleBase module, Object parameters)
    {
      // With no enum type there are no options to pick from, so every command is refused.
      if (EnumExt.EnumType == null)
        return UNPROCESSABLE;
      if (("update").Equals((string) ((dynamic) parameters).cmd)) {
        var input = module.Bind<UpdateArguments>();
        // Enum.IsDefined with a string matches member names exactly, so "b" for a member named B,
        // or a numeric string such as "1", returns BAD_REQUEST.
        if (input.NewValue != null && Enum.IsDefined(EnumExt.EnumType, input.NewValue)) {
          EnumExt.UpdateValue((Enum) Enum.Parse(EnumExt.EnumType, input.NewValue));
          return OK_NO_DATA;
        } else
          return BAD_REQUEST;
      } else {
        return NOT_FOUND;
      }
    }

    private class UpdateArguments
    {
      public String NewValue { get; set; }
    }
  }

}
