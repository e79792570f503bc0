/*
 * Stacks a cockpit's control views and its non-empty sub-cockpits vertically inside a WinForms
 * panel, each sub-cockpit living in its own GroupBox. Adding or removing controls or sub-cockpits,
 * reordering, or a child height change rebuilds the panel from scratch: ResetContent clears it,
 * LoadControls and LoadSubCockpits place children by advancing the shared top offset, and with
 * AutoHeight the panel takes the used height. Content events raised off the panel's thread are run
 * on it through Invoke.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SoltaNor.Ext.Cockpit;
using SoltaNor.Ext.Cockpit.Model;
using SoltaNor.Core;

namespace SoltaNor.WinApp.Cockpit
{
	internal class WinFormsCockpit : CockpitBase<BaseCockpitControl>
	{
		/// <summary>
		/// Nested cockpits start 16 pixels down inside their group box and use wider margins than
		/// the root.
		/// </summary>
		public struct LayoutParameter
		{
			public int InitialTop;
			public Padding Margin;

			public static readonly LayoutParameter Root = new LayoutParameter { InitialTop = 0, Margin = new Padding(2, 0, 2, 4) };
			public static readonly LayoutParameter Nested = new LayoutParameter { InitialTop = 16, Margin = new Padding(7, 0, 7, 8) };
		}

		public LayoutParameter Layout;
		/// <summary>
		/// Reset to InitialTop on each rebuild and advanced past every placed child and its
		/// margins.
		/// </summary>
		private int top; // indicates the vertical position of the control to be appended

		/// <param name="nested">Whether the cockpit is the root one or has a parent cockpit; this determines its layout.</param>
		public WinFormsCockpit( string extId, IGraph graph, Control panel, bool nested = false )
			: base( extId, graph )
		{
			CockpitPanel = panel;
			Layout = nested ? LayoutParameter.Nested : LayoutParameter.Root; // depending on whether it is the top-level or a nested one, its layout is different
			// On by default, so each rebuild resizes the panel to fit its children.
			AutoHeight = true;

			// The panel is filled once here, before any change events are hooked.
			InitializePanel();

			TitleChanged += TitleChangedHandler;

			CockpitControlAdded += CockpitContentChangedHandler;
			CockpitControlRemoved += CockpitContentChangedHandler;
			SubCockpitAdded += CockpitContentChangedHandler;
			SubCockpitRemoved += CockpitContentChangedHandler;

			ControlOrderChanged += CockpitContentChangedHandler;
		}

		private void TitleChangedHandler( object sender, EventArgs eventArgs )
		{
			CockpitPanel.Text = Title;
		}

		private void CockpitContentChangedHandler( object sender, EventArgs e )
		{
			if ( CockpitPanel.InvokeRequired )
			{
				CockpitPanel.Invoke( new Action( InitializePanel ) );
				return;
			}

			InitializePanel();
		}

		public Control CockpitPanel
		{
			get;
			private set;
		}

		public bool AutoHeight
		{
			get;
			set;
		}

		/// <summary>
		/// Bottom edge of the last child plus its bottom margin; 0 when nothing is placed.
		/// </summary>
		public int UsedHeight
		{
			get;
			set;
		}

		private void InitializePanel()
		{
			CockpitPanel.SuspendLayout();

			ResetContent();

			LoadControls();
			LoadSubCockpits();

			if ( AutoHeight )
				CockpitPanel.Height = UsedHeight;

			CockpitPanel.ResumeLayout();
		}

		private void ResetContent()
		{
			// Handlers are removed before clearing because LoadControls re-adds them, which would
			// otherwise stack duplicate subscriptions on every rebuild.
			foreach ( var c in CockpitPanel.Controls.OfType<BaseCockpitControl>() )
			{
				c.HeightChanged -= ControlControlHeightChangedHandler;
			}

			CockpitPanel.Controls.Clear();
			top = Layout.InitialTop;
			UsedHeight = 0;
		}

		private void LoadControls()
		{
			// Controls are ordered by ascending SortIndex, and sub-cockpits are always placed
			// after all of them.
			foreach ( var c in ControlViews.OrderBy( view => view.Extension.SortIndex.Value ) )
			{
				AddControlToPanel( c );
				CockpitPanel.Controls.Add( c );
				c.HeightChanged += ControlControlHeightChangedHandler;
			}
		}

		/// <summary>
		/// One view's height change shifts everything below it, so the whole panel is rebuilt.
		/// </summary>
		private void ControlControlHeightChangedHandler( object sender, EventArgs eventArgs )
		{
			InitializePanel();
		}

		private void LoadSubCockpits()
		{
			foreach ( var cockpit in SubCockpits
				.Where( sc => !sc.IsEmpty ) )
			{
				// The cast holds for sub-cockpits made by CreateCockpit, which returns
				// WinFormsCockpit.
				var c = ( WinFormsCockpit ) cockpit;
				AddControlToPanel( c.CockpitPanel );
				CockpitPanel.Controls.Add( c.CockpitPanel );
			}
		}

		/// <summary>
		/// With Root margins and heights 30 then 20: the first goes at 0 and top becomes 34, the
		/// second goes at 34 and top becomes 58, which is the UsedHeight. Width is the client width
		/// minus 4.
		/// </summary>
		private void AddControlToPanel( Control c )
		{
			top += Layout.Margin.Top;
			c.Top = top;
			c.Left = Layout.Margin.Left;
			c.Width = CockpitPanel.ClientSize.Width - Layout.Margin.Left - Layout.Margin.Right;
			c.Anchor = ( AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right );
			top += c.Height;
			top += Layout.Margin.Bottom;
			UsedHeight = top; // after the last item has been added, it holds the total height used
		}

		protected override CockpitBase<BaseCockpitControl> CreateCockpit( IGraph graph, string title )
		{
			// The child shares this cockpit's Id and uses the Nested layout.
			var cockpit = new WinFormsCockpit( Id, graph, new GroupBox { Text = title }, nested: true );
			cockpit.Title = title;
			return cockpit;
		}

		/// <summary>
		/// Extension types are tested in order, so the first matching branch decides the control;
		/// any other type throws NotSupportedException.
		/// </summary>
		protected override BaseCockpitControl CreateControlView( CockpitExtension ce )
		{
			BaseCockpitControl c = null;
			if ( ce is TriggerCockpitExtension )
			{
				c = new TriggerControl {
					CockpitId = Id,
					Extension = ce
				};
			}
			else if ( ce is BooleanCockpitExtension )
			{
				c = new BooleanControl {
					CockpitId = Id,
					Extension = ce
				};
			}
			else if ( ce is NumericCockpitExtension )
			{
				c = new NumericControl {
					CockpitId = Id,
					Extension = ce
				};
			}
			else if ( ce is StringCockpitExtension )
			{
				c = new StringControl {
					CockpitId = Id,
					Extension = ce
				};
			}
			else if ( ce is EnumCockpitExtension )
			{
				c = new EnumControl {
					CockpitId = Id,
					Extension = ce
				};
			}
			else if ( ce is FileCockpitExtension )
			{
				c = new FileControl {
					CockpitId = Id,
					Extension = ce
				};
			}
			else if ( ce is DirectoryCockpitExtension )
			{
				c = new DirectoryControl {
					CockpitId = Id,
					Extension = ce
				};
			}
			else if ( ce is TextDisplayCockpitExtension )
			{
				c = new TextDisplayControl {
					CockpitId = Id,
					Extension = ce
				};
			}
			else if ( ce is ImageDisplayCockpitExtension )
			{
				c = new ImageDisplayControl {
					CockpitId = Id,
					Extension = ce
				};
			}
			else
				throw new NotSupportedException();

			return c;
		}
	}
}
