/*
 * Creates and tracks docked view ports for nodes. CheckNode wraps each of a node's view-port
 * extensions in a NodeViewPort, shows it in the host's dock panel and lists it. A port leaves the
 * list through its Destroy event. Each port follows its extension's show, hide, caption and
 * control changes. When the extension detaches, the port unhooks its handlers, drops its control,
 * raises Destroy and disposes itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using System.Drawing;
using WeifenLuo.WinFormsUI.Docking;

namespace SoltaNor.WinApp.Views
{
	#region ViewPortManager

	class ViewPortManager : IEnumerable<NodeViewPort>
	{
		readonly GUICore core;
		readonly List<NodeViewPort> viewPorts = new List<NodeViewPort>();

		public ViewPortManager(GUICore core)
		{
			this.core = core;
		}

		public void InitDefaultViewPortPosition()
		{
			
		}

		public void CheckNode(INode node)
		{
			var exts = node.GetExtensions(typeof(ViewPortExtension));

			foreach (var ext in exts)
			{
				var x = (ViewPortExtension)ext;
				var vp = new NodeViewPort(this, x);
				viewPorts.Add(vp);

				vp.Show(core.GuiHost.DockPanel);
				vp.Destroy += ViewPortDestroy;

				// Pumps pending window messages after each port is shown.
				Application.DoEvents();
			}
		}

		public DockPanel GetDockPanel()
		{
			return core.GuiHost.DockPanel;
		}

		private void ViewPortDestroy(object sender, EventArgs e)
		{
			NodeViewPort vp = sender as NodeViewPort;
			if (vp != null)
				viewPorts.Remove(vp);
		}

		public NodeViewPort this[int index]
		{
			get { return viewPorts[index]; }
		}

		public int Count
		{
			get { return viewPorts.Count; }
		}

		#region IEnumerable<NodeViewPort> Members

		public IEnumerator<NodeViewPort> GetEnumerator()
		{
			return viewPorts.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable)viewPorts).GetEnumerator();
		}

		#endregion
	}

	#endregion

	class NodeViewPort : AbstractView
	{
		readonly string id;
		readonly ViewPortManager vpMan;

		readonly ViewPortExtension ext;

		Control lastControl;

		public override string ViewId
		{
			get { return id; }
		}

		public NodeViewPort(ViewPortManager man, ViewPortExtension ext)
			: base(ViewPosition.Bottom)
		{
			vpMan = man;
			this.ext = ext;

			// The id combines node address and extension id; for example, address A and extension
			// id 2 give "A.ViewPort[2]".
			id = ext.Node.GetAddress() + ".ViewPort[" + ext.Id + "]";
			HideOnClose = true;

			this.Text = ext.Caption;
			this.Icon = ext.Icon;

			// Adopt a control the extension already has; later changes arrive through
			// ViewPortControlChanged.
			if (ext.ViewPortControl != null)
				ext_ViewPortControlChanged(null, null);

			ext.Show += ext_Show;
			ext.Hide += ext_Hide;
			ext.ViewPortControlChanged += ext_ViewPortControlChanged;
			ext.CaptionChanged += ext_CaptionChanged;
			ext.Detaching += ext_Detaching;
		}

		protected override void OnViewPositionChanged()
		{
			base.OnViewPositionChanged();

			// Tells the extension whether the port is visible, treating only the Hidden dock state
			// as invisible.
			ext.Visible = this.DockState != DockState.Hidden;
		}

		void ext_Hide(object sender, EventArgs e)
		{
			try { this.Hide(); }
			catch (NullReferenceException) { }
		}

		void ext_Show(object sender, EventArgs e)
		{
			this.Show(vpMan.GetDockPanel());
		}

		void ext_Detaching(object sender, EventArgs e)
		{
			ext.Visible = false;

			ext.Show -= ext_Show;
			ext.Hide -= ext_Hide;
			ext.ViewPortControlChanged -= ext_ViewPortControlChanged;
			ext.CaptionChanged -= ext_CaptionChanged;
			ext.Detaching -= ext_Detaching;

			if (lastControl != null)
			{
				Controls.Remove(lastControl);
				lastControl = null;
			}
			// Raising Destroy before Dispose lets the manager drop this port from its list.
			if (Destroy != null)
				Destroy(this, EventArgs.Empty);
			Dispose();
		}

		void ext_CaptionChanged(object sender, EventArgs e)
		{
			ThreadHelper.SaveInvoke(this, new SimpleMethod(UpdateDockPanelTitleText));
		}

		void UpdateDockPanelTitleText()
		{
			this.Text = ext.Caption;
			// TabText is kept equal to Text so the dock tab and window title match.
			TabText = this.Text;
		}

		void ext_ViewPortControlChanged(object sender, EventArgs e)
		{
			// Layout is suspended while the old control is swapped for the new one, then resumed
			// with a layout pass.
			SuspendLayout();
			if (lastControl != null)
				Controls.Remove(lastControl);
			lastControl = ext.ViewPortControl;
			if (lastControl != null)
				Controls.Add(lastControl);
			ResumeLayout(true);
		}

		public event EventHandler Destroy;
	}
}
