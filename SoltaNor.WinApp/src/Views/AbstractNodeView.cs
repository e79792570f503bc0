/*
 * Base for docked views that react to node selection in whichever document is current. It moves
 * its NodeSelect subscription each time the core switches documents, and forwards each selection
 * to the subclass on the UI thread.
 */
using SoltaNor.Core;
using SoltaNor.Ext.Visual;


namespace SoltaNor.WinApp.Views
{
	abstract class AbstractNodeView : AbstractAppView
	{
		Document doc;

		public AbstractNodeView(GUICore core, string id, ViewPosition initPos)
			: base(core, id, initPos)
		{
			core.CurrentDocument += new System.EventHandler(core_CurrentDocument);
		}

		private void core_CurrentDocument(object sender, System.EventArgs e)
		{
			// Unsubscribe from the previous document first, so a replaced document no longer
			// drives this view.
			if (doc != null)
				doc.NodeSelect -= new System.EventHandler<EditorNodeSelectionEventArgs>(doc_NodeSelect);

			doc = core.CurrentDoc;

			if (doc != null)
				doc.NodeSelect += new System.EventHandler<EditorNodeSelectionEventArgs>(doc_NodeSelect);
		}

		void doc_NodeSelect(object sender, EditorNodeSelectionEventArgs e)
		{
			var im = new SimpleMethod(delegate { NotifyNodeSelect(e.Node); });

			if (this.InvokeRequired)
				this.Invoke(im);
			else
				im();
		}

		protected abstract void NotifyNodeSelect(INode n);
		
		public Document Document { get { return doc; } }
	}
}
