using System;


namespace SoltaNor.WinApp.Views {
	/// <summary>
	/// Base for views that need the GUI core and receive BeforeShow and AfterHide hooks tied to
	/// Load and Closed.
	/// </summary>
	abstract class AbstractAppView : AbstractView {
		/// <summary>
		/// GUI-Core bzw. die wichtigsten Objekte der Anwendung.
		/// </summary>
		protected readonly GUICore core;
		/// <summary>
		/// Eindeutige ID des Views. Kann null sein, wenn nicht angegeben. Views
		/// ohne ID werden auch nicht an der gespeicherten Position 
		/// wieder hergestellt. 
		/// </summary>
		protected readonly string id;

		protected AbstractAppView( GUICore core, string id, ViewPosition initPos ) : base( initPos ) {
			this.core = core;
			this.id = id;
			// Load fires only the first time the form is shown, so BeforeShow runs once per
			// instance, not on every re-show after hiding.
			Load += AbstractView_Load;
			// Because HideOnClose is set in the base, closing normally hides the view, so
			// AfterHide may not run when the user closes the window.
			Closed += AbstractView_Closed;
		}

		private void AbstractView_Closed( object sender, System.EventArgs e ) {
			AfterHide();
		}

		private void AbstractView_Load( object sender, System.EventArgs e ) {
			BeforeShow();
		}

		protected virtual void BeforeShow() {}
		protected virtual void AfterHide() {}
	}
}
