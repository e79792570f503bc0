using System;
using System.Windows.Forms;
using SoltaNor.Ext.Cockpit;
using SoltaNor.Ext.Cockpit.Model;

namespace SoltaNor.WinApp.Cockpit
{
    /// <summary>
    /// Shows each value the element receives as text, formatted with the element's format
    /// string, in as many lines as the element asks for.
    /// </summary>
    public class TextDisplayControl : BaseCockpitOutputControl
    {
        private readonly TextBox txtValue;
        private readonly int oneLineControlHeight;

        public TextDisplayControl()
        {
            txtValue = new TextBox { Dock = DockStyle.Fill, ReadOnly = true, Multiline = true };
            panelContent.Controls.Add(txtValue);
            oneLineControlHeight = Height;
        }

        private TextDisplayCockpitExtension TextExt { get { return Extension as TextDisplayCockpitExtension; } }

        protected override void OnCockpitExtensionAttaching()
        {
            base.OnCockpitExtensionAttaching();
            if (TextExt == null) return;
            LinesChangedHandler(TextExt, EventArgs.Empty);
            ShowValue(null);
            BeginSyncedListeningToEvent<ValuePublishingEventArgs>(TextExt, "NewValue", NewValueHandler);
            BeginSyncedListeningToEvent(TextExt.Lines, "ValueChanged", LinesChangedHandler);
            BeginSyncedListeningToEvent(TextExt.FormatString, "ValueChanged", FormatChangedHandler);
        }

        protected override void OnCockpitExtensionRemoving()
        {
            if (TextExt != null)
            {
                EndSyncedListeningToEvent<ValuePublishingEventArgs>(TextExt, "NewValue", NewValueHandler);
                EndSyncedListeningToEvent(TextExt.Lines, "ValueChanged", LinesChangedHandler);
                EndSyncedListeningToEvent(TextExt.FormatString, "ValueChanged", FormatChangedHandler);
            }
            base.OnCockpitExtensionRemoving();
        }

        /// <summary>
        /// The element keeps the last value and formats it, so the argument is not needed.
        /// </summary>
        public override void ShowValue(object value)
        {
            txtValue.Text = TextExt != null ? TextExt.StringValue : "";
        }

        private void NewValueHandler(object sender, ValuePublishingEventArgs e)
        {
            ShowValue(null);
        }

        private void FormatChangedHandler(object sender, EventArgs e)
        {
            ShowValue(null);
        }

        private void LinesChangedHandler(object sender, EventArgs e)
        {
            int lines = Math.Max(1, TextExt.Lines.Value);
            txtValue.ScrollBars = lines > 1 ? ScrollBars.Vertical : ScrollBars.None;
            // One line keeps the designer's height; each further line makes the control taller.
            Height = oneLineControlHeight + (lines - 1) * txtValue.Font.Height;
        }
    }
}
