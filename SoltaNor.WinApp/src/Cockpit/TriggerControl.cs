/*
 * Lets the user fire a trigger cockpit element with a button. The control subscribes to no element
 * events, so it adds no attach or remove handling.
 */
using System;
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.Ext.Cockpit.Model;

namespace SoltaNor.WinApp.Cockpit
{
    /// <summary>
    /// A button; each click sets the trigger value, which the element publishes.
    /// </summary>
    public class TriggerControl : BaseCockpitInputControl
    {
        private readonly Button btnTrigger;

        public TriggerControl()
        {
            btnTrigger = new Button { Dock = DockStyle.Fill, Text = "Trigger" };
            btnTrigger.Click += BtnTriggerClickHandler;
            panelContent.Controls.Add(btnTrigger);
        }

        private TriggerCockpitExtension TriggerExt { get { return Extension as TriggerCockpitExtension; } }

        private void BtnTriggerClickHandler(object sender, EventArgs e)
        {
            // Each click sends ControlTrigger.Instance as the value; nothing happens while no
            // trigger element is attached.
            if (TriggerExt != null)
                TriggerExt.UpdateValue(ControlTrigger.Instance);
        }
    }
}
