/*
 * Edits a numeric extension value from the cockpit. RenderContent writes an HTML number input
 * whose min, max, step and value come from the extension. Process takes the "update" command,
 * parses NewValue and stores it clamped and rounded. Numbers are formatted and parsed with the
 * invariant culture, so the decimal point is always '.'.
 */
using System;
using System.Globalization;
using Nancy.ModelBinding;
using SoltaNor.Ext.Cockpit.Model;
using SoltaNor.Ext.Remoting.Model;
using SoltaNor.Ext.Remoting.Modules;

namespace SoltaNor.Ext.Remoting.Cockpit {

  internal class NumericControl : CockpitControlBase
  {
    public NumericControl(string cockpitId, CockpitExtension ext) : base(cockpitId, ext) { }

    private NumericCockpitExtension NumericExt
    {
      get { return (NumericCockpitExtension) Extension; }
    }

    private static string Format(double value)
    {
      // The round-trip format "R" writes enough digits to parse back to the same double, so min,
      // max and value are not shifted by formatting.
      return value.ToString("R", CultureInfo.InvariantCulture);
    }

    public override void RenderContent(HtmlWriter w, CockpitViewModel cockpitView)
    {
      // One step is one unit of the last decimal place, e.g. 0.01 with two places.
      w.WriteTag("input", new Attr("id", Id + "_input"), new Attr("type", "number"), new Attr("name", "number"),
        new Attr("min", Format(NumericExt.Min.Value)), new Attr("max", Format(NumericExt.Max.Value)),
        new Attr("step", Format(Math.Pow(10.0, -NumericExt.DecimalPlaces.Value))),
        new Attr("value", Format(NumericExt.Value)), new Attr("onchange", JsFunc("stringControlUpdate")));
    }

    public override Object Process(ModuleBase module, Object parameters)
    {
      if (("update").Equals((string) ((dynamic) parameters).cmd)) {
        var input = module.Bind<UpdateArguments>();
        double value;
        if (input.NewValue == null || !double.TryParse(input.NewValue, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
          return BAD_REQUEST;
        // Clamped to the range and rounded to the decimal places, as the editor's numeric control does.
        var fac = Math.Pow(10.0, NumericExt.DecimalPlaces.Value);
        // For example, with Min 0, Max 10 and two places, 12.345 is clamped to 10, and 3.14159
        // becomes 314.159, rounds to 314, then gives 3.14.
        NumericExt.UpdateValue(Math.Round(Math.Max(NumericExt.Min.Value, Math.Min(NumericExt.Max.Value, value)) * fac) / fac);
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
