using System;
using System.Collections.Generic;
using System.Linq;
using SoltaNor.Ext.Cockpit.Model;
using SoltaNor.Model;
using SoltaNor.Core;
using SoltaNor.Core.Nodes;
using SoltaNor.Persistence;
using SoltaNor.Ext.Cockpit.Properties;

namespace SoltaNor.Ext.Cockpit
{
  /// <typeparam name="TView">Type of cockpit view. Must be a descendant of ICockpitControlView.</typeparam>
  public abstract class CockpitBase<TView> : IExtension<IGraph>, IStorable, IDisposable
    where TView : class, ICockpitControlView
  {
    #region Basic and create/init operations

    /// <summary>
    /// Base constructor for cockpit. Use it from derived classes.
    /// </summary>
    /// <param name="extId">Id of the extension</param>
    /// <param name="graph">A graph that is a view port. All cockpit controls will be searched in this graph.</param>
    protected CockpitBase(string extId, IGraph graph)
    {
      if (extId == null) throw new ArgumentNullException("extId");
      if (graph == null) throw new ArgumentNullException("graph");

      IsEmpty = true;
      this.Id = extId;
      this.Graph = graph;
      // Attaching before discovery lets nested cockpits and TryGetCockpit find this instance by Id
      // in the graph.
      Graph.AttachExtension(this);

      foreach (var ce in DiscoverCockpitExtensions())
      {
        var control = GetControlView(ce);
        if (control != null)
        {
          controlsViews.Add(control);
          control.Extension.SortIndex.ValueChanged += OnControlOrderChanged;
        }
      }
      // Views are sorted by SortIndex value, so a view with no SortIndex fails the sort here.
      SortControlViews();

      // <sic:> we only need to wire control change events for this level.
      //        sub-cockpits will wire their sub cockpits on their own.
      foreach (var subCockpit in DiscoverSubGraphNodes().Select(GetOrCreateCockpit))
      {
        subCockpit.ControlOrderChanged += OnControlOrderChanged;
        subCockpit.CockpitControlAdded += SubCockpitControlAddedHandler;
        subCockpit.CockpitControlRemoved += SubCockpitControlRemovedHandler;
        subCockpit.SubCockpitAdded += SubCockpitSubCockpitAdded;
        subCockpit.SubCockpitRemoved += SubCockpitSubCockpitRemoved;
        subCockpits.Add(subCockpit);
      }
      // Computed only after both views and sub cockpits are collected, since emptiness depends on
      // both.
      UpdateEmptyFlag();

      graph.ChildAdded += NodeAddedHandler;
      graph.ChildRemoved += NodeRemovedHandler;
      graph.SubGraphAdded += SubGraphAddedHandler;
      graph.SubGraphRemoved += SubGraphRemovedHandler;
    }

    private readonly List<TView> controlsViews = new List<TView>();

    private void SortControlViews()
    {
      // List.Sort is not stable, so views with equal SortIndex may swap places on each re-sort.
      controlsViews.Sort((v1, v2) =>
        v1.Extension.SortIndex.Value.CompareTo(v2.Extension.SortIndex.Value));
    }

    private readonly List<CockpitBase<TView>> subCockpits = new List<CockpitBase<TView>>();

    private void UpdateEmptyFlag()
    {
      // A cockpit is empty only when it has no views and every sub cockpit is empty; with no sub
      // cockpits, All returns true.
      IsEmpty = controlsViews.Count == 0 && subCockpits.All(c => c.IsEmpty);
    }

    /// <summary>
    /// Returns a cockpit for a specified subgraph node.
    /// Creates new cockpit (and its extension) if required.
    /// </summary>
    /// <param name="sgn">Subgraph node to provide cockpit for.</param>
    /// <returns>A cockpit for a specified subgraph node.</returns>
    protected CockpitBase<TView> GetOrCreateCockpit(NSubGraph sgn)
    {
      var subGraph = sgn.SubGraph;

      // Reuses the cockpit already attached to the subgraph under this Id, so each subgraph holds
      // at most one cockpit per Id.
      if (subGraph.IsExtensionLoaded(Id))
        return (CockpitBase<TView>)subGraph.GetExtension(Id);

      CockpitBase<TView> cockpit = CreateCockpit(subGraph, sgn.Name);
      // Only newly created cockpits get their title kept in sync with the node name; reused ones
      // keep their handler from creation.
      sgn.NameChanged += (sender, args) => cockpit.Title = sgn.Name;

      return cockpit;
    }

    /// <summary>
    /// Returns a control associated with the cockpit element node.
    /// Creates a new one if required.
    /// </summary>
    /// <param name="ce">A cockpit element node to return control for.</param>
    /// <returns>A control for the supplied element.</returns>
    protected TView GetControlView(CockpitExtension ce)
    {
      ICockpitControlView value;
      // A view already registered under this Id in the element's Views is reused instead of
      // creating a second one.
      if (!ce.Views.TryGetValue(Id, out value))
      {
        try
        {
          value = CreateControlView(ce);
        }
        catch (NotSupportedException)
        {
          // An unsupported element type is logged and skipped; callers treat null as "no view".
          CoreTrace.WarningF(100401,
            Resources.CockpitBase_CockpitControlNotSupported, ce.GetType().Name);
          return null;
        }
      }

      // The cast throws InvalidCastException if the stored view is not a TView.
      return (TView)value;
    }

    #endregion

    #region Public Properties

    string title;

    /// <summary>
    /// Title of the cockpit to be used for presentation in panels/tabs.
    /// </summary>
    public string Title
    {
      get { return title; }
      protected set
      {
        // Setting the same title raises no event.
        if (title == value) return;
	      title = value;
      
        OnTitleChanged();
      }
    }

    /// <summary>
    /// Raised when title changed.
    /// </summary>
    public event EventHandler TitleChanged;

    protected void OnTitleChanged()
    {
      if (TitleChanged != null)
        TitleChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Cockpit graph - a view port for controls.
    /// </summary>
    public IGraph Graph { get; private set; }

    /// <summary>
    /// Collection of cockpit controls.
    /// </summary>
    public IEnumerable<TView> ControlViews 
    {
      get { return controlsViews; }
    }

    /// <summary>
    /// Collection of subcockpits.
    /// </summary>
    public IEnumerable<CockpitBase<TView>> SubCockpits
    {
      get { return subCockpits; }
    }

    /// <summary>
    /// Specifies whether cockpit root graph and sub cockpits graphs are empty.
    /// </summary>
    public bool IsEmpty { get; private set; }
    #endregion

    #region Changing control and subcockpit collections handlers and events

    /// <summary>
    /// Handles new node added to the root cockpit graph:
    /// check if node is a cockpit element and if so creates a control instance.
    /// </summary>
    private void NodeAddedHandler(object sender, ChildEventArgs<IGraph, INode> e)
    {
      if (!e.Child.IsExtensionLoaded(CockpitExtension.ExtensionName))
        return;

      // Create view:
      var ce = (CockpitExtension)e.Child.GetExtension(CockpitExtension.ExtensionName);
      // Returns null for unsupported elements, which are then ignored entirely.
      var control = GetControlView(ce);
      if (control == null) return;

      controlsViews.Add(control);
      // Re-sorting on SortIndex change keeps the list ordered after edits.
      control.Extension.SortIndex.ValueChanged += OnControlOrderChanged;
      SortControlViews();

      // Adding a view always makes this cockpit non-empty, so no full recompute is needed.
      IsEmpty = false;

      OnCockpitControlAdded(this, new CockpitControlViewEventArgs<TView>(control));
    }

    private void NodeRemovedHandler(object sender, ChildEventArgs<IGraph, INode> e)
    {
      if (!e.Child.IsExtensionLoaded(CockpitExtension.ExtensionName))
        return;

      var ce = (CockpitExtension)e.Child.GetExtension(CockpitExtension.ExtensionName);
      // Must return the same view instance that was added, so Remove and the unsubscribe match.
      var control = GetControlView(ce);
      if (control == null) return;

      // Unsubscribe before dropping the view so a later SortIndex change does not re-sort this
      // list.
      control.Extension.SortIndex.ValueChanged -= OnControlOrderChanged;

      controlsViews.Remove(control);
      UpdateEmptyFlag();

      OnCockpitControlRemoved(this, new CockpitControlViewEventArgs<TView>(control));
    }

    private void SubGraphAddedHandler(object sender, SubGraphEventArgs e)
    {
      // Prefers a cockpit already attached to the subgraph, creating one only when absent.
      var subCockpit = TryGetCockpit(e.SubGraph, Id) ?? GetOrCreateCockpit(e.Node);

      subCockpits.Add(subCockpit);

      subCockpit.CockpitControlAdded += SubCockpitControlAddedHandler;
      subCockpit.CockpitControlRemoved += SubCockpitControlRemovedHandler;
      subCockpit.SubCockpitAdded += SubCockpitSubCockpitAdded;
      subCockpit.SubCockpitRemoved += SubCockpitSubCockpitRemoved;
      subCockpit.ControlOrderChanged += OnControlOrderChanged;

      // Only a non-empty child can flip this flag; an empty child leaves it unchanged.
      if (!subCockpit.IsEmpty)
        IsEmpty = false;

      OnSubCockpitAdded(this, new CockpitEventArgs<TView>(subCockpit));
    }

    private void SubGraphRemovedHandler(object sender, SubGraphEventArgs e)
    {
      // A subgraph without a cockpit under this Id was never tracked, so there is nothing to undo.
      var sc = TryGetCockpit(e.SubGraph, Id);
      if (sc == null)
        return;

      sc.CockpitControlAdded -= SubCockpitControlAddedHandler;
      sc.CockpitControlRemoved -= SubCockpitControlRemovedHandler;
      sc.SubCockpitAdded -= SubCockpitSubCockpitAdded;
      sc.SubCockpitRemoved -= SubCockpitSubCockpitRemoved;
      sc.ControlOrderChanged -= OnControlOrderChanged;

      subCockpits.Remove(sc);
      // Removal may leave this cockpit empty, so emptiness is recomputed in full.
      UpdateEmptyFlag();

      OnSubCockpitRemoved(this, new CockpitEventArgs<TView>(sc));
    }

    private void SubCockpitControlAddedHandler(object sender, CockpitControlViewEventArgs<TView> e)
    {
      IsEmpty = false;
      // The original sender is forwarded so hosts can tell which nested cockpit changed.
      OnCockpitControlAdded(sender, e);
    }

    private void SubCockpitControlRemovedHandler(object sender, CockpitControlViewEventArgs<TView> e)
    {
      // A removed nested view may have been the last one anywhere below, so recompute.
      UpdateEmptyFlag();
      OnCockpitControlRemoved(sender, e);
    }

    private void SubCockpitSubCockpitAdded(object sender, CockpitEventArgs<TView> e)
    {
      if (!e.Cockpit.IsEmpty)
        IsEmpty = false;

      OnSubCockpitAdded(sender, e);
    }

    private void SubCockpitSubCockpitRemoved(object sender, CockpitEventArgs<TView> e)
    {
      UpdateEmptyFlag();
      OnSubCockpitRemoved(sender, e);
    }

    public event EventHandler<CockpitControlViewEventArgs<TView>> CockpitControlAdded;

    protected void OnCockpitControlAdded(object sender, CockpitControlViewEventArgs<TView> e)
    {
      if (CockpitControlAdded != null)
        CockpitControlAdded(sender, e);
    }

    public event EventHandler<CockpitControlViewEventArgs<TView>> CockpitControlRemoved;
    
    protected void OnCockpitControlRemoved(object sender, CockpitControlViewEventArgs<TView> e)
    {
      if (CockpitControlRemoved != null)
        CockpitControlRemoved(sender, e);
    }

    /// <summary>
    /// Raised when a subcockpit added.
    /// </summary>
    public event EventHandler<CockpitEventArgs<TView>> SubCockpitAdded;

    protected void OnSubCockpitAdded(object sender, CockpitEventArgs<TView> e)
    {
      if (SubCockpitAdded != null)
        SubCockpitAdded(sender, e);
    }

    /// <summary>
    /// Raised when a subcockpit removed.
    /// </summary>
    public event EventHandler<CockpitEventArgs<TView>> SubCockpitRemoved;

    protected void OnSubCockpitRemoved(object sender, CockpitEventArgs<TView> e)
    {
      if (SubCockpitRemoved != null)
        SubCockpitRemoved(sender, e);
    }

    /// <summary>
    /// Raised when control order changed.
    /// </summary>
    public event EventHandler ControlOrderChanged;

    protected void OnControlOrderChanged(object sender, EventArgs e)
    {
      // Sorts only this level; a nested cockpit sorts its own list before forwarding.
      SortControlViews();

      if (ControlOrderChanged != null)
        ControlOrderChanged(sender, e);
    }

    #endregion

    #region handy methods
    /// <summary>
    /// Discovers subgraph nodes in a cockpit view port graph.
    /// </summary>
    /// <returns>Subgraph nodes in a cockpit view port graph.</returns>
    /// <remarks> Discover only direct descendants. </remarks>
    private IEnumerable<NSubGraph> DiscoverSubGraphNodes()
    {
      // Only direct children with a non-null SubGraph count; deeper levels are found by the nested
      // cockpits.
      return Graph.Children
        .Select(n => new { n, sgn = n as NSubGraph })
        .Where(c => c.sgn != null && c.sgn.SubGraph != null)
        .Select(c => c.sgn);
    }

    private IEnumerable<CockpitExtension> DiscoverCockpitExtensions()
    {
      // Checks IsExtensionSupported, whereas the add and remove handlers check IsExtensionLoaded.
      return
        from n in Graph.Children
        where n.IsExtensionSupported(CockpitExtension.ExtensionName)
        select (CockpitExtension)n.GetExtension(CockpitExtension.ExtensionName);
    }

    /// <summary>
    /// Checks if the corresponding subgraph has the cockpit extension.
    /// and returns it if yes. Otherwise returns null.
    /// </summary>
    /// <param name="graph">A graph to search for cockpit extension for.</param>
    /// <param name="cockpitId">A required cockpit id.</param>
    /// <returns>A cockpit extension preset in a subgraph or null.</returns>
    public static CockpitBase<TView> TryGetCockpit(IGraph graph, string cockpitId)
    {
      if (!graph.IsExtensionLoaded(cockpitId))
        return null;

      // Throws InvalidCastException if an extension with this Id is not a CockpitBase of the same
      // view type.
      return (CockpitBase<TView>) graph.GetExtension(cockpitId);
    }
    #endregion

    #region Virtual / Abstract
    protected abstract CockpitBase<TView> CreateCockpit(IGraph graph, string title);
    protected abstract TView CreateControlView(CockpitExtension ce);
    #endregion

    #region Storable + Dispose
    // IExtension<IGraph>
    public string Id { get; private set; }
    // IStorable Members
    public void OnStore(IPropertyWriter pw)
    { }
    public void OnRestore(IPropertyReader pr)
    { }
    public void AfterAttaching(IGraph g)
    { }
    public void AfterDetaching(IGraph o)
    { }
    public void AfterRestoring()
    { }
    public bool IsUsingStorage
    {
      get { return false; }
    }
    public bool IsDisposed { get; private set; }

    public void Dispose()
    {
      // Detaching first removes this cockpit from the graph so lookups by Id no longer return it.
      Graph.DetachExtension(this);
      Graph.ChildAdded -= NodeAddedHandler;
      Graph.ChildRemoved -= NodeRemovedHandler;
      Graph.SubGraphAdded -= SubGraphAddedHandler;
      Graph.SubGraphRemoved -= SubGraphRemovedHandler;
      foreach (var v in controlsViews)
        v.Extension.SortIndex.ValueChanged -= OnControlOrderChanged;
      controlsViews.Clear();
      // Disposes nested cockpits as well, since this cockpit holds them in its list.
      foreach (var sc in subCockpits)
        sc.Dispose();
      subCockpits.Clear();
    }
    #endregion
  }

}
