/*
 * Binds a text box to a string cockpit element. Attaching copies the value and the Multiline and
 * MaxLength settings into the box, then subscribes to their ValueChanged events. Typed text stays
 * in the box until PublishText sends it, and it is sent only when it differs from the element's
 * value.
 */
using System;
using System.Windows.Forms;
using SoltaNor.Ext.Cockpit.Model;

namespace SoltaNor.WinApp.Cockpit
{
    /// <summary>
    /// A text box; the text goes to the element when Enter is pressed in a single-line box or
    /// when the box loses the focus. Multiline and MaxLength follow the element's settings.
    /// </summary>
    public class StringControl : BaseCockpitInputControl
    {
        private const int MultilineHeight = 60;

        private readonly TextBox txtValue;
        /// <summary>
        /// Height right after construction: the single-line height that SettingsChangedHandler
        /// restores when Multiline is turned off.
        /// </summary>
        private readonly int singleLineControlHeight;

        public StringControl()
        {
            txtValue = new TextBox { Dock = DockStyle.Fill };
            txtValue.KeyDown += TxtValueKeyDownHandler;
            // Validated fires after the focus leaves and validation passes, so leaving the box
            // commits the text.
            txtValue.Validated += (s, e) => PublishText();
            panelContent.Controls.Add(txtValue);
            singleLineControlHeight = Height;
        }

        private StringCockpitExtension StringExt { get { return Extension as StringCockpitExtension; } }

        protected override void OnCockpitExtensionAttaching()
        {
            base.OnCockpitExtensionAttaching();
            if (StringExt == null) return;
            ExtValueChangedHandler(StringExt, EventArgs.Empty);
            // Settings are applied after the value, and both before subscribing, so the box starts
            // with the element's current state.
            SettingsChangedHandler(StringExt, EventArgs.Empty);
            BeginSyncedListeningToEvent(StringExt, "ValueChanged", ExtValueChangedHandler);
            BeginSyncedListeningToEvent(StringExt.Multiline, "ValueChanged", SettingsChangedHandler);
            BeginSyncedListeningToEvent(StringExt.MaxLength, "ValueChanged", SettingsChangedHandler);
        }

        protected override void OnCockpitExtensionRemoving()
        {
            if (StringExt != null)
            {
                EndSyncedListeningToEvent(StringExt, "ValueChanged", ExtValueChangedHandler);
                EndSyncedListeningToEvent(StringExt.Multiline, "ValueChanged", SettingsChangedHandler);
                EndSyncedListeningToEvent(StringExt.MaxLength, "ValueChanged", SettingsChangedHandler);
            }
            base.OnCockpitExtensionRemoving();
        }

        private void TxtValueKeyDownHandler(object sender, KeyEventArgs e)
        {
            // In a multiline box Enter is left alone so it can start a new line.
            if (e.KeyCode == Keys.Enter && !txtValue.Multiline)
            {
                PublishText();
                // Suppressing the key press keeps the Enter from being handled further by the box.
                e.SuppressKeyPress = true;
            }
        }

        private void PublishText()
        {
            // The comparison avoids a second update when Enter and the later Validated publish the
            // same text, and avoids one when nothing was edited.
            if (StringExt != null && !string.Equals(StringExt.Value, txtValue.Text))
                StringExt.UpdateValue(txtValue.Text);
        }

        private void ExtValueChangedHandler(object sender, EventArgs e)
        {
            // A null value shows as an empty box.
            txtValue.Text = StringExt.Value ?? "";
        }

        /// <summary>
        /// A MaxLength of 0 means no limit. A multiline box makes the control taller, which the
        /// cockpit follows through HeightChanged.
        /// </summary>
        private void SettingsChangedHandler(object sender, EventArgs e)
        {
            // 32767 is the TextBox default limit and stands for an unlimited length here.
            txtValue.MaxLength = StringExt.MaxLength.Value > 0 ? StringExt.MaxLength.Value : 32767;
            txtValue.Multiline = StringExt.Multiline.Value;
            txtValue.ScrollBars = txtValue.Multiline ? ScrollBars.Vertical : ScrollBars.None;
            // For example, turning Multiline on gives a height of TitleRegionHeight + 60, and
            // turning it off restores the height saved at construction.
            Height = txtValue.Multiline ? TitleRegionHeight + MultilineHeight : singleLineControlHeight;
        }
    }
}
