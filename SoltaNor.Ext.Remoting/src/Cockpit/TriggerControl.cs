/*
 * Renders a trigger cockpit extension as a button with no visible title, and fires the extension
 * when a "trigger" command arrives.
 */
namespace SoltaNor.Ext.Remoting.Cockpit
{
	using SoltaNor.Core;
	using SoltaNor.Ext.Cockpit.Model;
	using SoltaNor.Ext.Remoting.Model;
	using SoltaNor.Ext.Remoting.Modules;
	using System;

	internal class TriggerControl : CockpitControlBase
	{
		private TriggerCockpitExtension TriggerExt { get { return (TriggerCockpitExtension)this.Extension; } }

		public TriggerControl(string cockpitId, CockpitExtension ext)
			: base(cockpitId, ext)
		{
			base.IsTitleVisible = false;
		}

		public override void RenderContent(HtmlWriter w, CockpitViewModel cockpitView)
		{
			string onClick = JsFunc("triggerControlTrigger");
			w.WriteTag("input",
				new Attr("type", "button"),
				new Attr("class", "button"),
				new Attr("value", this.Name),
				new Attr("onclick", onClick)
			);
		}

		/// <summary>
		/// Returns OK_NO_DATA after a trigger succeeds, or INTERNAL_ERROR once the failure is
		/// logged if UpdateValue throws; any other command gets NOT_FOUND.
		/// </summary>
		public override object Process(ModuleBase module, dynamic parameters)
		{
			if (string.Equals(parameters.cmd, "trigger"))
			{
				try
				{
					TriggerExt.UpdateValue(ControlTrigger.Instance);
					return CockpitControlBase.OK_NO_DATA;
				}
				catch (Exception ex)
				{
					CoreTrace.Warning(0, "Error while sending trigger from web cockpit control.", ex);
					return CockpitControlBase.INTERNAL_ERROR;
				}
			}
			return CockpitControlBase.NOT_FOUND;
		}

	}
}
