/*
 * Docked view on the left that hosts a CLR library browser filling the view. Dragging a member out
 * of the browser starts a Move drag-and-drop whose data comes from a node factory for that member.
 */
using System;

using Lib = SoltaNor.Ext.Objects;
using Visual = SoltaNor.Ext.Visual;

namespace SoltaNor.WinApp.Views
{
	class ViewObjectLibrary : AbstractAppView
	{
		public const string ID = "View.ObjectLibrary";

		readonly Lib.ClrLibraryBrowser browser;


		public override string ViewId
		{
			get { return ID; }
		}

		public ViewObjectLibrary(GUICore core)
			: base(core, "View.ObjectLibrary", ViewPosition.Left)
		{
			this.Text = SoltaNor.WinApp.Properties.Resources.ObjectLibrary_Title;
			this.Icon = SoltaNor.WinApp.Properties.Resources.ico_ObjectLib;

			browser = new Lib.ClrLibraryBrowser();			
			browser.Dock = System.Windows.Forms.DockStyle.Fill;
			browser.MemberDrag += new EventHandler<Lib.MemberDragEventArgs>(browser_MemberDrag);

			this.Controls.Add(browser);
		}

		static void browser_MemberDrag(object sender, Lib.MemberDragEventArgs e)
		{
			// The factory wraps the dragged member's info, and the helper's result becomes the
			// drag data.
			var factory = new Lib.ObjectMemberNodeFactory(e.MemberInfo);
			e.Control.DoDragDrop(Visual.DragAndDropHelper.StartDragAndDrop(factory), System.Windows.Forms.DragDropEffects.Move);
		}
	}
}
