using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using SoltaNor.Model;
using SoltaNor.Core;

using SoltaNor.Ext.Visual.Properties;

namespace SoltaNor.Ext.Visual
{
	/// <summary>
	/// This is the base class for every tool of the DNVisual extension.
	/// </summary>
	public abstract class AbstractTool : IEditorTool
	{
		/// <summary>
		/// The current graph document.
		/// </summary>
		protected IGraphDocument doc;

		/// <summary>
		/// This is the toolbar icon.
		/// </summary>
		/// <returns>The icon image.</returns>
		public abstract Image Icon
		{
			get;
		}

		/// <summary>
		/// This is the toolbar caption.
		/// </summary>
		/// <returns>The caption of the tool.</returns>
		public abstract string Caption
		{
			get;
		}

		/// <summary>
		/// This is the toolbar description.
		/// </summary>
		/// <returns>The description of the tool.</returns>
		public abstract string Description
		{
			get;
		}

		/// <summary>
		/// Returns a new instance of the current tool object.
		/// </summary>
		/// <returns>The new tool.</returns>
		public abstract IEditorTool GetNewInstance();


		/// <summary>
		/// This method is called when the tool has to be initialized.
		/// </summary>
		/// <param name="document">The current document.</param>
		public virtual void Activate( IGraphDocument document)
		{
			// Set document
			doc = document;
			
			// Attach event handlers
			doc.MouseDown += new EventHandler<EditorMouseEventArgs>(GraphDocument_MouseDown);
			// Each Activate adds one more subscription to every event. Activate must be paired
			// with Deactivate before it is called again, or the handlers run several times.
			doc.MouseMove += new EventHandler<EditorMouseEventArgs>(GraphDocument_MouseMove);
			doc.MouseUp += new EventHandler<EditorMouseEventArgs>(GraphDocument_MouseUp);
			doc.MouseEnter += new EventHandler( GraphDocument_MouseEnter );
			doc.MouseLeave += new EventHandler(GraphDocument_MouseLeave);
			doc.MouseDoubleClick += new EventHandler<EditorMouseEventArgs>( GraphDocument_MouseDoubleClick);
			doc.MouseWheel += new EventHandler<EditorMouseEventArgs>( GraphDocument_MouseWheel);
			doc.MouseNodeEnter +=new EventHandler<EditorNodeEventArgs>( GraphDocument_MouseNodeEnter);
			doc.NodeHelp +=new EventHandler<EditorNodeEventArgs>(GraphDocument_NodeHelp);
			doc.MouseNodeLeave += new EventHandler<EditorNodeEventArgs>(GraphDocument_MouseNodeLeave);
			doc.NodeSelect += new EventHandler<EditorNodeSelectionEventArgs>(GraphDocument_NodeSelect);
			doc.MousePortEnter +=new EventHandler<EditorPortEventArgs>(GraphDocument_MousePortEnter);
			doc.MousePortLeave +=new EventHandler<EditorPortEventArgs>(GraphDocument_MousePortLeave);
			
			// The overlay hook lets subclasses draw on top of the graph while the tool is active.
			doc.Editor.Painter.PaintOverlay += new EventHandler<GraphPaintEventArgs>(Painter_PaintOverlay);

			// Caption is abstract, so a subclass's Caption must already work during Activate.
			CoreTrace.VerboseF(603, Resources.AbstractTool_ToolActivated, Caption);
		}
		
		/// <summary>
		/// This method is called when the tool has to be deactivated.
		/// </summary>
		public virtual void Deactivate()
		{
			// Remove event handlers
			doc.MouseDown -= new EventHandler<EditorMouseEventArgs>(GraphDocument_MouseDown);
			// Removal uses new delegates, which compare equal by target and method, so these lines
			// detach the handlers added in Activate. Deactivate must follow an Activate, since it
			// dereferences doc.
			doc.MouseMove -= new EventHandler<EditorMouseEventArgs>(GraphDocument_MouseMove);
			doc.MouseUp -= new EventHandler<EditorMouseEventArgs>(GraphDocument_MouseUp);
			doc.MouseEnter -=new EventHandler(GraphDocument_MouseEnter);
			doc.MouseLeave -=new EventHandler(GraphDocument_MouseLeave);
			doc.MouseDoubleClick -=new EventHandler<EditorMouseEventArgs>(GraphDocument_MouseDoubleClick);
			doc.MouseWheel -=new EventHandler<EditorMouseEventArgs>(GraphDocument_MouseWheel);
			doc.MouseNodeEnter -=new EventHandler<EditorNodeEventArgs>( GraphDocument_MouseNodeEnter);
			doc.NodeHelp -=new EventHandler<EditorNodeEventArgs>(GraphDocument_NodeHelp);
			doc.MouseNodeLeave -= new EventHandler<EditorNodeEventArgs>(GraphDocument_MouseNodeLeave);
			doc.NodeSelect -= new EventHandler<EditorNodeSelectionEventArgs>(GraphDocument_NodeSelect);
			doc.MousePortEnter -=new EventHandler<EditorPortEventArgs>(GraphDocument_MousePortEnter);
			doc.MousePortLeave -=new EventHandler<EditorPortEventArgs>(GraphDocument_MousePortLeave);

			doc.Editor.Painter.PaintOverlay -= new EventHandler<GraphPaintEventArgs>(Painter_PaintOverlay);

			// The trace is written before doc is cleared, and subclasses overriding Deactivate
			// should call base last if they still need doc.
			CoreTrace.VerboseF(604, Resources.AbstractTool_ToolDeactivated, Caption);
			
			// Set document to null, because the document should not be used after deactivation.
			doc = null;
		}
		#region IToolbarTool Members

		/// <summary>
		/// This event rises whenever the cursor has been changed.
		/// </summary>
		public event EventHandler ToolCursorChanged;

		private Cursor toolCursor;

		/// <summary>
		/// This is the cursor of the tool.
		/// </summary>
		public Cursor ToolCursor
		{
			get
			{
				return toolCursor;
			}
			set
			{
				// Setting the same cursor again raises no event. Listeners are notified only on a
				// real change.
				if ( value == toolCursor)
					return;
				toolCursor = value;
				// The handler is checked for null because the event may have no subscribers.
				if ( ToolCursorChanged != null)
					ToolCursorChanged(this, EventArgs.Empty);
			}
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// The handlers are empty so subclasses override only the events they need. Activate wires
		/// all of them regardless.
		/// </summary>
		protected virtual void GraphDocument_MouseMove( object sender, EditorMouseEventArgs e)
		{
		}

		protected  virtual void GraphDocument_MouseDown(object sender, EditorMouseEventArgs e)
		{
		}

		protected  virtual void GraphDocument_MouseUp(object sender, EditorMouseEventArgs e)
		{
		}

		protected  virtual void GraphDocument_MouseEnter(object sender, EventArgs e)
		{
		}

		protected  virtual void GraphDocument_MouseLeave(object sender, EventArgs e)
		{
		}

		protected  virtual void GraphDocument_MouseDoubleClick(object sender, EditorMouseEventArgs e)
		{
		}

		protected  virtual void GraphDocument_MouseWheel(object sender, EditorMouseEventArgs e)
		{
		}

		protected  virtual void GraphDocument_MouseNodeEnter(object sender, EditorNodeEventArgs e)
		{
		}

		protected  virtual void GraphDocument_MousePortLeave(object sender, EditorPortEventArgs e)
		{
		}

		protected  virtual void GraphDocument_MousePortEnter(object sender, EditorPortEventArgs e)
		{
		}

		protected  virtual void GraphDocument_NodeSelect(object sender, EditorNodeSelectionEventArgs e)
		{
		}

		protected  virtual void GraphDocument_MouseNodeLeave(object sender, EditorNodeEventArgs e)
		{
		}

		protected  virtual void GraphDocument_NodeHelp(object sender, EditorNodeEventArgs e)
		{
		}

		protected virtual void Painter_PaintOverlay(object sender, GraphPaintEventArgs e)
		{
		}

		#endregion
	}
}
