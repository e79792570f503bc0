/*
 * Root object that owns a runtime's graphs together with its configuration, message bus, thread
 * manager and node factory. The constructor checks its arguments, then creates a
 * PoolThreadManager, whose worker thread starts at once, and a NodeFactory, tracing each step.
 * Adding or removing a child graph is traced and announced through GraphAffected. Storing and
 * restoring delegate to the base and to each owned service in turn, and disposing shuts the thread
 * manager down before the base.
 */
using System;
using System.Diagnostics;
using SoltaNor.Model;
using SoltaNor.Properties;

namespace SoltaNor.Core {
  public class Runtime : ParentObject<IRuntime, IGraph>, IRuntime {
    private readonly IConfiguration configuration;
    private NodeFactory nodeFactory;
    private readonly IThreadManager threadManager;
    private readonly MessageBus messageBus;

    #region Constructor

    public Runtime(IConfiguration configuration, MessageBus messageBus) {
      AutoChildId = true;

      // Either null argument aborts construction before any thread is started.
      if(configuration == null) {
        throw new ArgumentNullException("configuration");
      }
      if(messageBus == null) {
        throw new ArgumentNullException("messageBus");
      }
      this.configuration = configuration;
      this.messageBus = messageBus;

      #region Preconfigure

      Name = Resources.Runtime_DefaultName;

      #endregion

      #region Initializing

      // GetAddress already uses the Name assigned just above.
      TraceVerbose(211, Resources.Runtime_StartInit + "\nAddress: " + GetAddress());
      TraceVerbose(212, Resources.Runtime_ConfigLoaded);

      #region ThreadManager

      // The manager receives this runtime while the runtime is still being constructed.
      threadManager = new PoolThreadManager(this);
      threadManager.UseMultiThreading = true;

      TraceVerbose(213, Resources.Runtime_DefaultThreadManagerInitialized);

      #endregion

      #region NodeFactory

      nodeFactory = new NodeFactory(this);

      TraceVerbose(214, Resources.Runtime_NodeFactoryInitialized);

      #endregion

      TraceVerbose(215, Resources.Runtime_EndInit);

      #endregion

    }

    protected override int IdDefaultValue {
      get {
        return 0;
      }
    }

    protected override string NameDefaultValue {
      get {
        return Resources.Runtime_Name_Default;
      }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Settable, so the factory built in the constructor can be replaced.
    /// </summary>
    public NodeFactory NodeFactory {
      get {
        return nodeFactory;
      }
      set {
        nodeFactory = value;
      }
    }

    public IThreadManager ThreadManager {
      get {
        return threadManager;
      }
    }

    public MessageBus MsgBus {
      get {
        return messageBus;
      }
    }

    public IConfiguration Configuration {
      get {
        return configuration;
      }
    }

    #endregion


    #region OnChildAdded

    protected override void OnChildAdded(IGraph childToAdd) {
      base.OnChildAdded(childToAdd);
      // Reported as Affection.Added, with this runtime as the source.
      TraceVerbose(216, Resources.Runtime_GraphAdded + "\n" + LogTools.Format(childToAdd));
      OnGraphAffected(new GraphEventArgs(this, childToAdd, Affection.Added));
    }

    #endregion OnChildAdded

    #region OnChildRemoved

    protected override void OnChildRemoved(IGraph childToRemove) {
      base.OnChildRemoved(childToRemove);
      TraceVerbose(217, Resources.Runtime_GraphRemoved + "\n" + LogTools.Format(childToRemove));
      OnGraphAffected(new GraphEventArgs(this, childToRemove, Affection.Removed));
    }

    #endregion OnChildRemoved

    #region GraphEvents

    /// <summary>
    /// Gets, whenever a Graph of this Runtime gets affected
    /// </summary>
    public event EventHandler<GraphEventArgs> GraphAffected;

    /// <summary>
    /// Signalize that a Graph of this Runtime was changed
    /// </summary>
    /// <param name="e">The GraphEventArgs</param>
    public void OnGraphAffected(GraphEventArgs e) {
      if(GraphAffected != null) {
        GraphAffected(this, e);
      }
    }

    #endregion GraphEvents

    #region GetAddress

    public string GetAddress() {
      // A backslash plus the current name, for example "\Main" for a runtime named Main.
      return @"\" + Name;
    }

    #endregion

    #region IStorable

    /// <summary>
    /// All parts write into the same property writer; restore reads them back in a different order,
    /// base first and thread manager last.
    /// </summary>
    public override void OnStore(Persistence.IPropertyWriter pw) {
      base.OnStore(pw);
      threadManager.OnStore(pw);
      configuration.OnStore(pw);
      messageBus.OnStore(pw);
    }

    public override void OnRestore(Persistence.IPropertyReader pr) {
      base.OnRestore(pr);
      messageBus.OnRestore(pr);
      configuration.OnRestore(pr);
      threadManager.OnRestore(pr);
    }

    #endregion IStorable

    #region IDisposable

    /// <summary>
    /// Disposing the thread manager stops its worker thread and closes its registered contexts
    /// before the base disposes.
    /// </summary>
    protected override void OnDisposing() {
      if(threadManager != null) {
        threadManager.Dispose();
      }
      base.OnDisposing();
    }

    #endregion IDisposable

    #region Trace

    /// <summary>
    /// Static, so every Runtime instance traces to one TraceSource named "Runtime", which
    /// LocalTrace also returns.
    /// </summary>
    private static readonly TraceSource traceSource = new TraceSource("Runtime");
    public static TraceSource RuntimeTraceSource {
      get {
        return traceSource;
      }
    }

    protected override TraceSource LocalTrace {
      get {
        return traceSource;
      }
    }

    #endregion

  }
}
