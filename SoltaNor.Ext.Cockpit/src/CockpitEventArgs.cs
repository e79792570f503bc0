using System;

namespace SoltaNor.Ext.Cockpit
{
  /// <summary>
  /// Event args for control view events.
  /// </summary>
  public class CockpitControlViewEventArgs<TView> : EventArgs
    where TView : class, ICockpitControlView
  {
    /// <summary>
    /// Set once in the constructor; handlers receive the view that was added or removed, possibly
    /// from a nested cockpit.
    /// </summary>
    public TView View { get; private set; }

    public CockpitControlViewEventArgs(TView view)
    {
      this.View = view;
    }
  }

  /// <summary>
  /// Event args for cockpit.
  /// </summary>
  public class CockpitEventArgs<TView> : EventArgs
    where TView : class, ICockpitControlView
  {
    public CockpitBase<TView> Cockpit { get; private set; }

    /// <summary>
    /// The cockpit passed here may sit several levels below the one raising the event.
    /// </summary>
    public CockpitEventArgs(CockpitBase<TView> graphCockpit)
    {
      this.Cockpit = graphCockpit;
    }
  }
}
