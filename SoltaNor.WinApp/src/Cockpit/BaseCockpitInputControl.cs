/*
 * Base for cockpit views that feed values into a CockpitInputExtension, adding an auto-publish
 * check box and a publish button to the title panel. The check box and the extension's AutoPublish
 * value are mirrored in both directions. The check box is hidden while AutoPublish's input port is
 * connected. The button is enabled only while auto-publish is off, and it publishes the last
 * value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SoltaNor.Ext.Cockpit.Model;
using SoltaNor.Ext.Shell;
using SoltaNor.Ext.Cockpit;
using SoltaNor.Core;

namespace SoltaNor.WinApp.Cockpit
{
    public partial class BaseCockpitInputControl : BaseCockpitControl
    {
        protected BaseCockpitInputControl()
        {
            InitializeComponent();
        }

        #region CockpitInputExtension Attachment

        /// <summary>
        /// Null when no extension is attached or the attached one is not a CockpitInputExtension;
        /// the check box and button handlers below test for null.
        /// </summary>
        protected CockpitInputExtension InputExtension
        {
            get { return Extension as CockpitInputExtension; }
        }

        protected override void OnCockpitExtensionAttaching()
        {
            // The base attaches first, so the view is registered and captioned before the check
            // box is synced and the input subscriptions start.
            base.OnCockpitExtensionAttaching();
            AutoPublishChangedHandler(Extension, EventArgs.Empty);
            UpdateChkAutoPublishVisibility();
            BeginSyncedListeningToEvent(InputExtension.AutoPublish, "ValueChanged", AutoPublishChangedHandler);
            BeginSyncedListeningToEvent(InputExtension.AutoPublish, "IsInPortConnectedChanged", AutoPublishIsInPortConnectedChangedHandler);
        }

        protected override void OnCockpitExtensionRemoving()
        {
            // Input subscriptions end before the base removes the view, the reverse of the attach
            // order.
            EndSyncedListeningToEvent(InputExtension.AutoPublish, "ValueChanged", AutoPublishChangedHandler);
            EndSyncedListeningToEvent(InputExtension.AutoPublish, "IsInPortConnectedChanged", AutoPublishIsInPortConnectedChangedHandler);
            base.OnCockpitExtensionRemoving();
        }

        #endregion

        private void AutoPublishIsInPortConnectedChangedHandler(object sender, EventArgs e)
        {
            UpdateChkAutoPublishVisibility();
        }
        
        private void AutoPublishChangedHandler(object sender, EventArgs e)
        {
            // Setting Checked only on a real difference keeps CheckedChanged from firing
            // needlessly. When it does fire, its handler writes the same value back to
            // AutoPublish.
            if (InputExtension.AutoPublish.Value != chkAutoPublish.Checked)
                chkAutoPublish.Checked = InputExtension.AutoPublish.Value;
        }

        private void UpdateChkAutoPublishVisibility()
        {
            // When called off the UI thread, it re-enters itself there through a synchronous
            // Invoke.
            if (InvokeRequired)
            {
                Invoke(new SimpleMethod(UpdateChkAutoPublishVisibility));
            }
            else
            {
                chkAutoPublish.Visible = !InputExtension.AutoPublish.IsInPortConnected;
            }
        }

        private void ChkAutoPublishCheckedChangedHandler(object sender, EventArgs e)
        {
            // Highlight color marks auto-publish on, and the manual publish button is usable only
            // while it is off. The model is updated only when an input extension is attached.
            chkAutoPublish.BackColor = chkAutoPublish.Checked ? SystemColors.Highlight : SystemColors.ControlDark;
            btnPublish.Enabled = !chkAutoPublish.Checked;
            if (InputExtension != null)
                InputExtension.AutoPublish.Value = chkAutoPublish.Checked;
        }

        private void BtnPublishClickHandler(object sender, EventArgs e)
        {
            if (InputExtension != null)
                InputExtension.PublishLastValue();
        }
    }
}
