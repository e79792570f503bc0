/*
 * Docked panel on the right that shows a cockpit for the current document's graph. Whenever the
 * current document changes, the old cockpit is disposed and the panel cleared before a new cockpit
 * is built for the new graph. No cockpit is built when there is no document.
 */
using System;
using System.Windows.Forms;

using SoltaNor.WinApp.Cockpit;

namespace SoltaNor.WinApp.Views
{
	class ViewCockpit : AbstractAppView
	{
		public const string ID = "View.Cockpit";

		readonly Panel cockpitPanel;
		WinFormsCockpit cockpit;


		public override string ViewId
		{
			get { return ID; }
		}

		public ViewCockpit(GUICore core)
			: base(core, "View.Cockpit", ViewPosition.Right)
		{
			this.Text = SoltaNor.WinApp.Properties.Resources.Cockpit_Title;
			this.Icon = SoltaNor.WinApp.Properties.Resources.ico_Cockpit;

			// Fenster-Größe
			this.Width = 256; this.Height = 512;
			// automatisch scrollbar
			this.AutoScroll = true;

						
			core.CurrentDocument += CoreCurrentDocumentHandler;

			cockpitPanel = new Panel() { Width = this.ClientSize.Width, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };

			this.Controls.Add(cockpitPanel);
		}

		private void CoreCurrentDocumentHandler(object sender, EventArgs e)
		{
			var g = (core.CurrentDoc != null) ? core.CurrentDoc.Graph : null;

			if (cockpit != null)
			{
				// When the graph is the same as before, the existing cockpit is kept rather than
				// rebuilt.
				if (cockpit.Graph == g)
					return;
				cockpit.Dispose();
				cockpit = null;
				cockpitPanel.Controls.Clear();
			}

			if (g != null)
				cockpit = new WinFormsCockpit("BrataRo:Cockpit", g, cockpitPanel, false) { AutoHeight = true };
		}
	}
}
