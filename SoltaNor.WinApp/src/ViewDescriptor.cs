/*
 * Holds the fixed settings for registering a view: the view itself, plus a caption, a shortcut
 * key, a sort position and whether automatic UI is wanted.
 */
using System.Windows.Forms;

using SoltaNor.WinApp.Views;
using System;

namespace SoltaNor.WinApp
{
	/// <summary>
	/// Specifies how a <see cref="AbstractView"/> should be initialized.
	/// </summary>
	public class ViewDescriptor
	{
		readonly AbstractView view;
		readonly string caption;
		readonly Keys shortcut;
		readonly int sortIndex;
		readonly bool withAutoUI;
	
		/// <summary>
		/// Used for views that get automatic UI. Caption and shortcut are stored as given, and only
		/// a null view is rejected.
		/// </summary>
		internal ViewDescriptor(AbstractView view, string caption, Keys shortcut, int sortIndex)
		{
			if (view == null)
				throw new ArgumentNullException("view");

			this.view = view;
			this.caption = caption;
			this.shortcut = shortcut;
			this.sortIndex = sortIndex;
			this.withAutoUI = true;
		}

		/// <summary>
		/// Bare form for views without automatic UI: no caption, Keys.None and sort index 0.
		/// </summary>
		internal ViewDescriptor(AbstractView view)
		{
			if (view == null)
				throw new ArgumentNullException("view");
			
			this.view = view;
			this.caption = null;
			this.shortcut = Keys.None;
			this.sortIndex = 0;
			this.withAutoUI = false;
		}

		internal AbstractView View
		{
			get { return view; }
		}

		public string Id
		{
			get { return view.ViewId; }
		}

		public string Caption
		{
			get { return caption; }
		}

		public Keys Shortcut
		{
			get { return shortcut; }
		}

		public int SortIndex
		{
			get { return sortIndex; }
		}

		public bool WithAutoUI
		{
			get { return withAutoUI; }
		}
	}
}
