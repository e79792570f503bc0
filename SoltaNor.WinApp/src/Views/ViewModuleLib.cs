/*
 * Fills a left-docked view with a module library control, titled and iconed from resources, then
 * initializes that control with the GUI core and writes a verbose trace.
 */
using System.Windows.Forms;

using SoltaNor.WinApp.Properties;
using SoltaNor.WinApp.Controls;

namespace SoltaNor.WinApp.Views {
	internal class ViewModuleLib : AbstractAppView {
		public const string ID = "View.ModuleLib";
		
		private readonly ModuleLibrary sgl;

		public override string ViewId {
			get { return ID; }
		}

		public ViewModuleLib( GUICore core ) :
				base( core, ID, ViewPosition.Left ) {
			Width = 200;
			Height = 300;
			Text = Resources.ModuleLib_Title;
			Icon = Resources.ico_DNModule;

			sgl = new ModuleLibrary();
			sgl.Dock = DockStyle.Fill;
			Controls.Add(sgl);
			
			// Runs after the control is docked and added to the view, so it is already placed when
			// it receives the core.
			sgl.Initialize( core );
			
			SoltaNor.Core.CoreTrace.Verbose(
				   735,
				   Resources.ViewModuleLib_ModuleLibInitialized
			);
		}
	}
}
