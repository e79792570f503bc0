/*
 * Offers the names of an enum cockpit element's type in a drop-down and keeps the selection and
 * the element's value in step both ways. TypeChangedHandler rebuilds the list and then reselects
 * the current value. A name picked by the user is parsed back into the enum and sent with
 * UpdateValue. Writes that come from the element run with updatingMyState set, so they are not
 * sent back.
 */
using System;
using System.Windows.Forms;
using SoltaNor.Ext.Cockpit.Model;

namespace SoltaNor.WinApp.Cockpit
{
    /// <summary>
    /// A drop-down list of the names of the element's enum type. The element learns its type only
    /// when its out-port is connected, so the list is filled again whenever the type changes.
    /// </summary>
    public class EnumControl : BaseCockpitInputControl
    {
        private readonly ComboBox cmbValue;
        private bool updatingMyState;

        public EnumControl()
        {
            cmbValue = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
            cmbValue.SelectedIndexChanged += MyValueChangedHandler;
            panelContent.Controls.Add(cmbValue);
        }

        private EnumCockpitExtension EnumExt { get { return Extension as EnumCockpitExtension; } }

        protected override void OnCockpitExtensionAttaching()
        {
            base.OnCockpitExtensionAttaching();
            if (EnumExt == null) return;
            // TypeChangedHandler ends by calling ExtValueChangedHandler, so this one call both
            // fills the list and selects the current value.
            TypeChangedHandler(EnumExt, EventArgs.Empty);
            BeginSyncedListeningToEvent(EnumExt, "ValueChanged", ExtValueChangedHandler);
            BeginSyncedListeningToEvent(EnumExt, "SupportedDataTypeChanged", TypeChangedHandler);
        }

        protected override void OnCockpitExtensionRemoving()
        {
            if (EnumExt != null)
            {
                EndSyncedListeningToEvent(EnumExt, "ValueChanged", ExtValueChangedHandler);
                EndSyncedListeningToEvent(EnumExt, "SupportedDataTypeChanged", TypeChangedHandler);
            }
            base.OnCockpitExtensionRemoving();
        }

        private void TypeChangedHandler(object sender, EventArgs e)
        {
            updatingMyState = true;
            // Clearing the items can raise SelectedIndexChanged; the flag keeps that event from
            // reaching the element.
            cmbValue.Items.Clear();
            if (EnumExt.EnumType != null)
                cmbValue.Items.AddRange(Enum.GetNames(EnumExt.EnumType));
            updatingMyState = false;
            ExtValueChangedHandler(sender, e);
        }

        private void MyValueChangedHandler(object sender, EventArgs e)
        {
            // SelectedItem is null when the list is empty or no name matched the value, and
            // nothing is sent then.
            if (updatingMyState || EnumExt == null || EnumExt.EnumType == null || cmbValue.SelectedItem == null) return;
            EnumExt.UpdateValue((Enum)Enum.Parse(EnumExt.EnumType, (string)cmbValue.SelectedItem));
        }

        private void ExtValueChangedHandler(object sender, EventArgs e)
        {
            updatingMyState = true;
            // A name is looked up only when the value's runtime type is exactly the current enum
            // type. A value of any other type, such as one held from before the type changed,
            // clears the selection instead.
            cmbValue.SelectedItem = EnumExt.EnumType != null && EnumExt.Value != null && EnumExt.Value.GetType() == EnumExt.EnumType
                ? Enum.GetName(EnumExt.EnumType, EnumExt.Value)
                : null;
            updatingMyState = false;
        }
    }
}
