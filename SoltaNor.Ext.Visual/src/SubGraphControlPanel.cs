/*
 * Shows and edits which module file one sub-graph node uses. The constructor fills the panel from
 * the node and subscribes to its SubGraphLoaded event, which re-syncs the text box and buttons;
 * Dispose drops that subscription. Browse buttons only fill the text box, Load hands that path to
 * the node and Unload clears it. UpdateGUI derives all button states and info fields from whether
 * the node holds a sub-graph.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using SoltaNor.Core.Nodes;
using SoltaNor.Core;
using SoltaNor.Ext.Visual.Properties;
using System.Threading;

namespace SoltaNor.Ext.Visual
{
	public partial class SubGraphControlPanel : UserControl
	{
		private readonly NSubGraph subGraphNode;
		private IContainer components;
		private TextBox txtFile;
		private Button btnBrowseSystem;
		private Button btnUnload;
		private Button btnLoad;
		private OpenFileDialog ofd;
		
		public SubGraphControlPanel(NSubGraph subGraphNode)
		{
			if(subGraphNode == null) throw new ArgumentNullException("subGraphNode");
			this.subGraphNode = subGraphNode;
			
			InitializeComponent();
			
			// Workspace browsing is disabled when the configuration has no workspace path, because
			// that path is the dialog's start folder.
			btnBrowseWorkspace.Enabled = subGraphNode.Graph.Runtime.Configuration.WorkspaceModuleLibraryPath != null;
			
			SyncWithSubGraphNode();
			
			this.subGraphNode.SubGraphLoaded += subGraphNode_SubGraphLoaded;
			this.Disposed += SubGraphControlPanel_Disposed;
		}

		private void subGraphNode_SubGraphLoaded(object sender, EventArgs e)
		{
			// SubGraphLoaded may be raised off the UI thread, so the sync is marshalled with
			// Invoke before any control is touched.
			if(InvokeRequired)
			{
				Invoke(new ThreadStart(SyncWithSubGraphNode));
				return;
			}
			SyncWithSubGraphNode();
		}

		private void SubGraphControlPanel_Disposed(object sender, EventArgs e)
		{
			subGraphNode.SubGraphLoaded -= subGraphNode_SubGraphLoaded;
		}

		private void SyncWithSubGraphNode()
		{
			txtFile.Text = subGraphNode.ModuleFile;
			UpdateGUI();
		}

		private IGraphDocument Doc
		{
			get
			{
				if(subGraphNode.IsExtensionSupported("DNVisual:VisualNode"))
				{
					NodeVisualization visual = (NodeVisualization)subGraphNode.GetExtension("DNVisual:VisualNode");
					return visual.GraphVisualization.GraphDocument;
				}
				// Null when the node has no visual extension, in which case Open does nothing.
				return null;
			}
		}

		private void UpdateGUI()
		{
			bool loaded = subGraphNode.SubGraph != null;

			btnLoad.Enabled = !loaded;
			btnReload.Enabled = loaded;
			btnUnload.Enabled = loaded;

			if(loaded)
			{
				IGraph graph = subGraphNode.SubGraph;
				lblId.Text = graph.Id.ToString(System.Globalization.CultureInfo.CurrentUICulture);
				lblName.Text = graph.Name;
				txtDescr.Text = graph.Description;
			}
			else
			{
				// Clearing these keeps the info of a previously loaded sub-graph from lingering
				// after Unload.
				lblId.Text = "";
				lblName.Text = "";
				txtDescr.Text = "";
			}

			btnOpen.Enabled = loaded;
		}

		private void btnLoad_Click(object sender, EventArgs e)
		{
			subGraphNode.ModuleFile = txtFile.Text;
			
			if (subGraphNode.IsExtensionSupported("DNVisual:VisualNode"))
			{
				NodeVisualization visual = (NodeVisualization)subGraphNode.GetExtension("DNVisual:VisualNode");
				visual.ArrangePorts();
			}
			// UpdateGUI runs after the assignment so the buttons reflect whatever SubGraph the
			// node now holds.
			UpdateGUI();
		}

		private void btnReload_Click(object sender, EventArgs e)
		{
			subGraphNode.ReloadModule();
			UpdateGUI();
		}

		private void btnUnload_Click(object sender, EventArgs e)
		{
			subGraphNode.ModuleFile = null;
			UpdateGUI();
		}

		private void btnBrowseSystem_Click(object sender, EventArgs e)
		{
			ofd.InitialDirectory = subGraphNode.Graph.Runtime.Configuration.SystemModuleLibraryPath;
			
			DialogResult result = ofd.ShowDialog();
			if(result == DialogResult.OK)
			{
				// The chosen file only goes into the text box, passed through TryMakePathRelative
				// with the configuration; nothing loads until Load is clicked.
				txtFile.Text = NSubGraph.TryMakePathRelative(ofd.FileName, subGraphNode.Graph.Runtime.Configuration);
			}
		}

		private void btnOpen_Click(object sender, EventArgs e)
		{
			IGraphDocument doc = Doc;
			if (doc != null)
			{
				doc.OnShowSubGraph(new SubGraphEventArgs(subGraphNode));
			}
		}

		private void btnBrowseWorkspace_Click(object sender, EventArgs e)
		{
			ofd.InitialDirectory = subGraphNode.Graph.Runtime.Configuration.WorkspaceModuleLibraryPath;
			
			DialogResult result = ofd.ShowDialog();
			if(result == DialogResult.OK)
			{
				txtFile.Text = NSubGraph.TryMakePathRelative(ofd.FileName, subGraphNode.Graph.Runtime.Configuration);
			}
		}
	}
}
