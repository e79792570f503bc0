/*
 * Keeps a check box and a boolean cockpit element in step both ways. Attaching copies the
 * element's value into the box and then subscribes to its ValueChanged, and removing unsubscribes.
 * A click by the user goes back to the element through UpdateValue.
 */
using System;
using System.Windows.Forms;
using SoltaNor.Ext.Cockpit.Model;

namespace SoltaNor.WinApp.Cockpit
{
    /// <summary>
    /// A check box bound to the element's value in both directions.
    /// </summary>
    public class BooleanControl : BaseCockpitInputControl
    {
        private readonly CheckBox chkValue;
        /// <summary>
        /// True only while ExtValueChangedHandler writes the box, so the CheckedChanged raised by
        /// that write is ignored.
        /// </summary>
        private bool updatingMyState;

        public BooleanControl()
        {
            chkValue = new CheckBox { Dock = DockStyle.Fill };
            chkValue.CheckedChanged += MyValueChangedHandler;
            panelContent.Controls.Add(chkValue);
        }

        private BooleanCockpitExtension BooleanExt { get { return Extension as BooleanCockpitExtension; } }

        protected override void OnCockpitExtensionAttaching()
        {
            base.OnCockpitExtensionAttaching();
            if (BooleanExt == null) return;
            // The first sync runs before subscribing, so the box shows the current value even if
            // the element never changes.
            ExtValueChangedHandler(BooleanExt, EventArgs.Empty);
            BeginSyncedListeningToEvent(BooleanExt, "ValueChanged", ExtValueChangedHandler);
        }

        protected override void OnCockpitExtensionRemoving()
        {
            if (BooleanExt != null)
                EndSyncedListeningToEvent(BooleanExt, "ValueChanged", ExtValueChangedHandler);
            base.OnCockpitExtensionRemoving();
        }

        private void MyValueChangedHandler(object sender, EventArgs e)
        {
            // A value copied in from the element is not sent back to it.
            if (updatingMyState || BooleanExt == null) return;
            BooleanExt.UpdateValue(chkValue.Checked);
        }

        private void ExtValueChangedHandler(object sender, EventArgs e)
        {
            // The flag is cleared right after the write because CheckedChanged fires synchronously
            // inside the Checked setter.
            updatingMyState = true;
            chkValue.Checked = BooleanExt.Value;
            updatingMyState = false;
        }
    }
}
