/*
 * Docked view on the right, sized 256 by 264, with its title and icon from resources; it stores
 * the core's current document each time the CurrentDocument event fires.
 */
using System;
using System.Windows.Forms;

namespace SoltaNor.WinApp.Views
{
	class ViewRuntimeExplorer : AbstractAppView
	{
		public const string ID = "View.RuntimeExplorer";

		Document doc;

		public override string ViewId
		{
			get { return ID; }
		}

		public ViewRuntimeExplorer(GUICore core)
			: base(core, "View.RuntimeExplorer", ViewPosition.Right)
		{
			this.Text = SoltaNor.WinApp.Properties.Resources.RuntimeExplorer_Title;
			this.Icon = SoltaNor.WinApp.Properties.Resources.ico_Info;
			
			// Fenster-Größe
			this.Width = 256; this.Height = 264;

			core.CurrentDocument += new EventHandler(core_CurrentDocument);
		}

		private void core_CurrentDocument(object sender, EventArgs e)
		{
			doc = core.CurrentDoc;
		}
	}
}
