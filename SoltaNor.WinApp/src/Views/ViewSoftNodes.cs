/*
 * Fills the view with a node browser over the "nodes" folder under the configured scripts path,
 * and starts a move drag-and-drop carrying a node factory for each dragged node.
 */
using SoltaNor.Ext.Shell;
using SoltaNor.Ext.Visual;

using System.IO;
using System.Windows.Forms;

namespace SoltaNor.WinApp.Views {
	internal class ViewSoftNodes : AbstractView {
		public const string ID = "View.SoftNodes";

		private readonly PSNodesBrowser browser;
		private bool initialized;

		public override string ViewId {
			get { return ID; }
		}

		public ViewSoftNodes( GUICore core ) : base( ViewPosition.Left ) {
			Text = Properties.Resources.SoftNodes_Title;

			browser = new PSNodesBrowser( Path.Combine( core.Runtime.Configuration.ScriptsPath, "nodes" ) );
			browser.Dock = DockStyle.Fill;
			browser.PSNodeDrag += browser_PSNodeDrag;
			
			Controls.Add( browser );
		}

		private void browser_PSNodeDrag( object sender, PSNodeDragEventArgs e ) {
			PSNodeFactory psnf = new PSNodeFactory( e.NodeDescriptor );
			e.Control.DoDragDrop( DragAndDropHelper.StartDragAndDrop( psnf ), DragDropEffects.Move );
		}

		protected override void OnVisibleChanged( System.EventArgs e ) {
			base.OnVisibleChanged( e );
			// The flag loads the node list only the first time the view becomes visible; later
			// hide and show cycles keep the list already loaded.
			if( Visible && !initialized ) {
				browser.UpdateNodeList();
				initialized = true;
			}
		}
	}
}
