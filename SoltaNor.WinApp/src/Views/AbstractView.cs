using WeifenLuo.WinFormsUI.Docking;

namespace SoltaNor.WinApp.Views {
	/// <summary>
	/// Diese Klasse bildet eine abstrakte Basisklasse, die alle Felder und
	/// Methoden enthält, die von allen Dockingfenstern einer Anwendung benötigt
	/// werden.
	/// </summary>
	public abstract class AbstractView : DockContent {
		/// <summary>
		/// Wird hier der Eindeutigkeit wegen verwendet und durch ein fixes 
		/// System.String - Objekt implementiert, weshalb das Überschreiben 
		/// vermieden werden sollte.
		/// </summary>
		public abstract string ViewId { get; }
		

		/// <summary>
		/// Event, daß beim Wechsel der Position des View ausgelöst wird.
		/// </summary>
		public event System.EventHandler ViewPositionChanged;

		/// <summary>
		/// Konstruktor für alle von "AbstractView" abgeleiteten Dockingfenster.
		/// </summary>
		/// <param name="initPos">
		/// Grobe Position des Viewfensters im Anwendungsdesktop.
		/// </param>
		protected AbstractView( ViewPosition initPos ) {
			// Closing only hides the window, so the same instance and its state are reused when
			// the view is shown again.
			base.HideOnClose = true;
			// ShowHint is the position used the first time the content is shown; later moves go
			// through DockState.
			base.ShowHint = ConvertViewState( initPos );
			// Every dock state change, including hide and float, is passed on as
			// ViewPositionChanged.
			base.DockStateChanged += DockContent_DockStateChanged;
		}

		void DockContent_DockStateChanged( object sender, System.EventArgs e ) {
			OnViewPositionChanged();
		}

		protected virtual void OnViewPositionChanged() {
			if( ViewPositionChanged != null )
				ViewPositionChanged( this, System.EventArgs.Empty );
		}

		/// <summary>
		/// Liefert die aktuelle Position des Viewfensters oder setzt
		/// selbige.
		/// </summary>
		public ViewPosition ViewPosition {
			get {
				// A dock state with no matching ViewPosition reads back as ViewPosition.Unknown.
				return ConvertViewState( DockState );
			}

			set {
				// Setting Unknown, or any value not listed below, requests DockState.Unknown.
				DockState = ConvertViewState( value );
			}
		}

		/// <summary>
		/// Maps ViewPosition to DockState one to one; anything unlisted maps to DockState.Unknown.
		/// Must stay the exact inverse of the overload below, or reading ViewPosition after setting
		/// it returns a different value.
		/// </summary>
		private static DockState ConvertViewState( ViewPosition vp ) {
			switch( vp ) {
				case ViewPosition.Document:
					return DockState.Document;
				case ViewPosition.Top:
					return DockState.DockTop;
				case ViewPosition.TopAutoHide:
					return DockState.DockTopAutoHide;
				case ViewPosition.Right:
					return DockState.DockRight;
				case ViewPosition.RightAutoHide:
					return DockState.DockRightAutoHide;
				case ViewPosition.Bottom:
					return DockState.DockBottom;
				case ViewPosition.BottomAutoHide:
					return DockState.DockBottomAutoHide;
				case ViewPosition.Left:
					return DockState.DockLeft;
				case ViewPosition.LeftAutoHide:
					return DockState.DockLeftAutoHide;
				case ViewPosition.Floating:
					return DockState.Float;
				case ViewPosition.Hidden:
					return DockState.Hidden;
				default:
					return DockState.Unknown;
			}
		}

		/// <summary>
		/// Reverse of the mapping above; unlisted DockState values become ViewPosition.Unknown.
		/// </summary>
		private static ViewPosition ConvertViewState( DockState ds ) {
			switch( ds ) {
				case DockState.DockBottom:
					return ViewPosition.Bottom;
				case DockState.DockBottomAutoHide:
					return ViewPosition.BottomAutoHide;
				case DockState.DockLeft:
					return ViewPosition.Left;
				case DockState.DockLeftAutoHide:
					return ViewPosition.LeftAutoHide;
				case DockState.DockRight:
					return ViewPosition.Right;
				case DockState.DockRightAutoHide:
					return ViewPosition.RightAutoHide;
				case DockState.DockTop:
					return ViewPosition.Top;
				case DockState.DockTopAutoHide:
					return ViewPosition.TopAutoHide;
				case DockState.Document:
					return ViewPosition.Document;
				case DockState.Float:
					return ViewPosition.Floating;
				case DockState.Hidden:
					return ViewPosition.Hidden;
				default:
					return ViewPosition.Unknown;
			}
		}
	}
}
