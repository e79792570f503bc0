using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Reflection;
using SoltaNor.Model;
using SoltaNor.Persistence;

namespace SoltaNor.Core
{
  /// <summary>
  /// A node represents an executing point, like a cpu-core of a computer.
  /// Within the nodes of a graph, the activity of a graph is accomplyshed.
  /// </summary>
  public abstract class Node : 
    HierarchyObject<IGraph, INode, IPort>, INode
  {
    #region tracing

    private static readonly TraceSource    traceSource = 
        new TraceSource("Node");

    private static readonly Random rand = new Random(
        DateTime.Now.Millisecond);

    public static TraceSource NodeTraceSource
    {
      get { return traceSource; }
    }

    protected override TraceSource LocalTrace
    {
      get { return traceSource; }
    }

    #endregion

    #region Konstruktion, Initialisierung

    private readonly Dictionary<string, string> commands;

    protected Node()
    {
      commands = new Dictionary<string, string>();
      // search for automatically constructable ports and store them
      LoadDeclarativePorts();
    }
    #endregion

    #region Abstraktionen

    /// <summary>
    /// calculate the calculatable from inputs
    /// to outputs whilst setting the outputs
    /// to refresh after exiting
    /// </summary>
    public abstract void Work();
    #endregion

    #region Events

    public event EventHandler BeforeActivation;

    protected void OnBeforeActivation()
    {
      var auxH = BeforeActivation;
      if (auxH != null)
        auxH(this, EventArgs.Empty);
    }

    public event EventHandler BeforeReactivation;

    protected void OnBeforeReactivation()
    {
      var auxH = BeforeReactivation;
      if (auxH != null)
        auxH(this, EventArgs.Empty);
    }

    public event EventHandler AfterActivation;

    protected void OnAfterActivation()
    {
      var auxH = AfterActivation;
      if (auxH != null)
        auxH(this, EventArgs.Empty);
    }

    #endregion

    #region Portaktionen

    /// <summary>
    /// Reads declarative ports information gathered
    /// by the attributes and adds the ports to this instance.
    /// </summary>
    private void LoadDeclarativePorts()
    {
      // Only public instance members are found by these reflection calls; in ports need a writable
      // property or a non-readonly field, whose type becomes the port's accepted type.
      var pis = this.GetType().GetProperties();
      foreach (var pi in pis)
        if (Attribute.IsDefined(pi, typeof (InPortAttribute)) &&
            pi.CanWrite)
        {
          var ipa =
              (InPortAttribute)
              Attribute.GetCustomAttribute(
                  pi, typeof (InPortAttribute));
          // The port is not stored here; passing this to the constructor is expected to register
          // it as a child of the node.
          InPort ip = new InPort(this, ipa.Name, 
                                new [] { pi.PropertyType });
          ip.AttachExtension(new PropertyInPortExt(pi));
        }

      var fis = this.GetType().GetFields();
      foreach (var fi in fis)
        if (Attribute.IsDefined(fi, typeof (InPortAttribute)) &&
            !fi.IsStatic && fi.IsPublic && !fi.IsInitOnly)
        {
          InPortAttribute ipa =
              (InPortAttribute)
              Attribute.GetCustomAttribute(
                  fi, typeof (InPortAttribute));
          InPort ip = new InPort(this, ipa.Name, new[] { fi.FieldType });
          ip.AttachExtension(new FieldInPortExt(fi));
        }

      // Out port fields must be of type OutPortHandler<T>; T becomes the port's value type, so
      // GetGenericArguments()[0] is always present.
      foreach (var fi in fis)
        if (IsOutPortField(fi))
        {
          OutPortAttribute opa =
            (OutPortAttribute)
            Attribute.GetCustomAttribute(
              fi, typeof(OutPortAttribute));
          var type = fi.FieldType.GetGenericArguments()[0];
          OutPort op = new OutPort(this, opa.Name, type);
          op.AttachExtension(new DelegateOutPortExt(fi));
        }
    }

    private static bool IsOutPortField(FieldInfo fi)
    {
      if (Attribute.IsDefined(fi, typeof (OutPortAttribute)) && !fi.IsStatic &&
          fi.IsPublic && !fi.IsInitOnly)
      {
        var type = fi.FieldType;
        return type.IsGenericType &&
               type.GetGenericTypeDefinition() ==
               typeof (OutPortHandler<>);
      }
      return false;
    }
    #endregion

    #region Ausführungsorganisation

    /// <summary>
    /// checks if the running action is prevented an the action
    /// will returned or the deferred invoking parameters will
    /// released to the caller
    /// </summary>
    /// <returns>if false the execution is prevented</returns>
    private bool CheckPreventions()
    {
      // Prevents re-entry while a run is in progress and any run while the node is detached from a
      // graph with a runtime or already disposed.
      return !active &&  // is not already active
             Parent != null && Parent.Runtime != null &&
             !this.IsDisposed;
    }

    /// <summary>
    /// Activates this node.
    /// After the function returns normally for all activatable outports output tokens will be generated.
    /// </summary>
    private void ActivationPhase1()
    {
      // The check and the set of active happen under one lock, so two concurrent Activate calls
      // cannot both pass; the loser simply returns and relies on the winner's reactivation check
      // at the end of phase 2.
      bool canActivate;
      IThreadManager threadManager = null;
      lock (instanceLock)
      {
        canActivate = CheckPreventions();
        if (canActivate)
        {
          // Taken under the lock: the node may be disposed before the run is scheduled.
          threadManager = ThreadManager;
          active = true;
          // BeforeActivation fires once per run of activations: a chained reactivation keeps
          // activeForEvents set, so the event is not raised again until AfterActivation has fired.
          // Both events change under the lock, so a run that starts while another ends is counted.
          if (!activeForEvents)
          {
            OnBeforeActivation();
            activeForEvents = true;
          }
        }
      }
      if (canActivate)
      {
        switch (parallelizing)
        {
          case Parallelizing.Synchron:
            ActivationPhase2();
            break;
          case Parallelizing.MultiThreaded:
            // The random five-digit suffix only tells task names apart when the same node is
            // scheduled repeatedly; it is not guaranteed to be unique.
            threadManager.RunTask(GetAddress() + "_" +
                                   rand.Next(10000, 99999),
                                   ActivationPhase2);
            break;
          case Parallelizing.SingleThreaded:
            if (threadManager.SupportsSingleThreadContext(
              this.syncContextId))
            {
              threadManager.RunTaskSingleThreaded(
                GetAddress() + "_" + rand.Next(10000, 99999),
                 this.syncContextId,
                 ActivationPhase2
                 );
            }
            else
            {
              // Without a matching single-thread context the work is dropped, and active must be
              // reset here or the node would refuse every later activation.
              TraceWarning(403, Properties.Resources.Node_SyncContextNotFound);
              lock (instanceLock)
                active = false;
            }
            break;
        }
      }
    }


    [NonSerialized]
    private readonly object instanceLock = new object();

    private void ActivationPhase2()
    {
      // Recorded so ActiveThread can report the executing thread; it is only returned while active
      // is true.
      usingThread = Thread.CurrentThread;
      // A pending reactivation request is consumed here, and WasReactivated lets Work see that
      // this run came from it until the run ends.
      if (reactivate)
      {
        reactivate = false;
        wasReactivated = true;
      }

      // each time activation occure, its possible to use the actual token
      foreach (var inPort in this.InPorts) 
        inPort.PrepareNextToken();
      // Exceptions from Work are traced, not rethrown, so a failing node still fires its outputs
      // and clears active in the finally block.
      try
      {
        Work();
      }
      catch (Exception ex)
      {
        if (Parent != null && Parent.Runtime != null)
          TraceWarning(420,
                       Properties.Resources.Node_WorkException + "\n" +
                        Properties.Resources.Node + ": " +
                        this.GetAddress(), ex);
      }
      finally
      {
        // Downstream nodes are collected first and activated only after every out port has fired,
        // so each receives all tokens of this run; a node connected through several ports is
        // activated once, and self-loops are excluded.
        var needActivation =
          new List<INode>();
        foreach (var outPort in OutPorts)
        {
          if (outPort.NeedToFire)
          {
            outPort.Fire();
            if (outPort.ConnectionCount > 0)
            {
              foreach (InPort inPort in outPort.ConnectedPorts)
              {
                if (!needActivation.Contains(inPort.Parent) &&
                    (inPort.Parent != null) && (inPort.Parent != this))
                  needActivation.Add(inPort.Parent);
              }
            }
          }
        }
        foreach (var node in needActivation)
          node.Activate();

        // active is cleared before IsActivationRequired is checked; a token arriving after this
        // point can start a new activation directly instead of being lost.
        lock (instanceLock)
        {
          wasReactivated = false;
          active = false;
          // Tokens waiting on in ports or a Reactivate request cause another run, scheduled as a new
          // task rather than called recursively, which keeps the stack from growing with each round.
          // The runtime is read once: the node may be disposed meanwhile, and phase 1 then refuses
          // the new run.
          var runtime = this.Graph?.Runtime;
          if (IsActivationRequired && runtime != null)
          {
            OnBeforeReactivation();
            runtime.ThreadManager.RunTask(runtime.ThreadManager.GetNewTaskId(),
                                   ActivationPhase1);
          }
          else
          {
            OnAfterActivation();
            activeForEvents = false;
          }
        }
      }
    }


    /// <summary>
    /// A subclass may override this to require further runs; the base only looks at the reactivate
    /// flag and waiting input tokens.
    /// </summary>
    public virtual bool IsActivationRequired
    {
      get
      {
        if (reactivate)
          return true;
        foreach (InPort port in InPorts)
          if (port.HasWaitingToken)
            return true;
        return false;
      } 
    }
    #endregion

    #region Command-Funktionalität

    protected void AddCommand(string caption, string command)
    {
      // The command string is the key, so adding the same command twice throws ArgumentException.
      commands.Add(command, caption);
    }

    #endregion

    #region OutPort-Routinen

    /// <summary>
    /// Puts a value into the specified output port.
    /// </summary>
    /// <param name="handler">Address of the destination port.</param>
    /// <param name="value">Value to transfer.</param>
    /// <remarks>This is a shortcut method for putting values into an output port so that the value can be transferred as token.</remarks>
    protected static void Send<T>(OutPortHandler<T> handler, T value)
    {
      if (handler == null)
        throw new ArgumentNullException("handler");
       handler(new Token(value));
    }

    /// <summary>
    /// Puts a value into the specified output port.
    /// </summary>
    /// <param name="handler">Address of the destination port.</param>
    /// <param name="value">Value to transfer.</param>
    /// <param name="state">Token state</param>
    /// <remarks>This is a shortcut method for putting values into an output port so that the value can be transferred as token.</remarks>
    protected static void Send<T>(OutPortHandler<T> handler,
                                  T value, 
                                  TokenState state)
    {
      if (handler == null)
        throw new ArgumentNullException("handler");
      handler(new Token(value, state));
    }

    protected static void SendNotSet<T>(OutPortHandler<T> handler)
    {
      if (handler == null)
        throw new ArgumentNullException("handler");
      handler(new Token(TokenState.NotSet));
    }
    #endregion

    #region Model-Funktionalität

    protected override void OnChildAdded(IPort childToAdd)
    {
      base.OnChildAdded(childToAdd);
      TraceVerbose(401,
        Properties.Resources.Node_OnChildAdded_TraceMsg + 
        Environment.NewLine + LogTools.Format(this) + Environment.NewLine +
        childToAdd);
    }

    protected override void OnChildRemoved(IPort childToRemove)
    {
      base.OnChildRemoved(childToRemove);
      TraceVerbose(402,
        Properties.Resources.Node_OnChildRemoved_TraceMsg +
        Environment.NewLine + LogTools.Format(this) +
        Environment.NewLine + childToRemove);
    }
    #endregion

    #region Adressierung

    public string GetAddress()
    {
      // A detached node still gets a readable address, for example "\NoRuntime\NoGraph\Adder" for
      // a node named Adder.
      var graph = Parent;
      if (graph == null)
        return @"\NoRuntime\NoGraph\" + Name;
      return graph.GetAddress() + @"\" + Name;
    }
    #endregion

    #region Bereitstellung von Graph und Simulator

    /// <summary>
    /// Removes all connections to other nodes.
    /// </summary>
    public void Isolate()
    {
      // Ports are copied to an array first because disconnecting may change the child collection
      // during enumeration.
      var auxChildren = this.Children.ToArray();
      foreach (IPort port in auxChildren)
      {
        OutPort outPort = port as OutPort;
        if (outPort != null)
          outPort.DisconnectAll();
        else
        {
          InPort inPort = port as InPort;
          if (inPort != null)
            inPort.Disconnect();
        }
      }
    }
    #endregion

    #region Headeraktionen

    /// <summary>
    /// Activates this node the the other model parts the graph concurrency runtime.
    /// </summary>
    public void Activate()
    {
      // While the graph blocks activations, the request is remembered in reactivate and picked up
      // by the next run through IsActivationRequired.
      if (Parent != null && ! Parent.BlockActivations)
        ActivationPhase1();
      else
        reactivate = true;
    }

    /// <summary>
    /// Create a duplicate instance in the same parent graph of the found 
    /// in this node.
    /// </summary>
    /// <returns>The created instance</returns>
    public INode Duplicate()
    {
      return Duplicate(Parent);
    }

    /// <summary>
    /// Create a duplicate instance in the specified parent graph of the found 
    /// in this node.
    /// </summary>
    /// <returns>The created instance</returns>
    public INode Duplicate(IGraph parent)
    {
      // Duplication goes through the persistence form, so only state written by OnStore, and not
      // the NonSerialized runtime flags, reaches the copy.
      var sn = new SerializedNode(this);
      return sn.Instantiate(parent, false);
    }

    /// <summary>
    /// This is the parent graph of this instance
    /// </summary>
    public IGraph Graph
    {
      get { return Parent; }
    }

    /// <summary>
    /// ThreadManager in use by the nodes graph
    /// </summary>
    public IThreadManager ThreadManager
    {
      get
      {
        if (IsDisposed)
          throw new ObjectDisposedException(GetAddress());

        // Parent.Runtime is not checked, so a graph without a runtime raises
        // NullReferenceException on the next line.
        if (Parent == null)
          throw new NullReferenceException(Properties.Resources.Node_ThreadManagerDiscoveryFailure);
        return Parent.Runtime.ThreadManager;
      }
    }
    #endregion

    #region get-accessor

    protected override string NameDefaultValue
    {
      get { return Properties.Resources.Node_Name_Default; }
    }

    public string TypeCaption
    {
      get
      {
        var ni = NodeInfo;
        return ni != null ? ni.Caption : GetType().FullName;
      }
    }

    public string TypeGroup
    {
      get
      {
        var ni = NodeInfo;
        return ni != null && ni.Group != null ? ni.Group : "Standard";
      }
    }

    public string TypeDescription
    {
      get
      {
        var ni = NodeInfo;
        return ni != null && ni.Description != null
                 ? ni.Description
                 : "Keine Beschreibung";
      }
    }

    /// <summary>
    /// Returns all contained in ports in a IEnumerable
    /// </summary>
    public IEnumerable<InPort> InPorts
    {
      get { return GetChildrenByType<InPort>(); }
    }

    /// <summary>
    /// Returns all contained out ports in a IEnumerable
    /// </summary>
    public IEnumerable<OutPort> OutPorts
    {
      get { return GetChildrenByType<OutPort>(); }
    }

    /// <summary>
    /// Contains all available context menu items to the node to be shown
    /// in a VisualNode controller. Contains a pair of command to show and
    /// description for the user.
    /// </summary>
    public IDictionary<string, string> Commands
    {
      get { return commands; }
    }

    public NodeInfoAttribute NodeInfo
    {
      get { return NodeInfoAttribute.FromNode(this.GetType()); }
    }

    [NonSerialized]
    private bool parallelizable = true;

    public bool IsParallelizable
    {
      get { return parallelizable; }
      protected set
      {
        parallelizable = value;
        // Turning off parallelizing forces synchronous execution first, so the Parallelizing
        // setter's guard never sees an invalid combination.
        if (! parallelizable)
          Parallelizing = Parallelizing.Synchron;
      }
    }

    [NonSerialized]
    private volatile Parallelizing parallelizing = 
      Parallelizing.MultiThreaded;

    public Parallelizing Parallelizing
    {
      get { return parallelizing; }
      set
      {
        // A non-parallelizable node only accepts Synchron; OnRestore goes through this setter, so
        // restoring another mode into such a node throws.
        if (!parallelizable && value != Parallelizing.Synchron)
          throw new InvalidOperationException(Properties.Resources.Node_NotParallelizable);
        parallelizing = value;
      }
    }

    private string syncContextId;

    public string SingleThreadContextId
    {
      get { return syncContextId; }
      set { syncContextId = value; }
    }

    [NonSerialized]
    private volatile bool active;

    public bool IsActive
    {
      get { return active; }
    }

    [NonSerialized]
    private volatile bool reactivate;
    [NonSerialized]
    private volatile bool wasReactivated;
    [NonSerialized]
    private volatile bool activeForEvents;

    public bool Reactivate
    {
      get { return reactivate; }
      set { reactivate = value; }
    }

    protected bool WasReactivated
    {
      get { return wasReactivated;  }
    }

    [NonSerialized]
    private volatile bool isAborted;

    [NonSerialized]
    private Thread usingThread;

    public Thread ActiveThread
    {
      get 
      {
        if (!active) return null;
        return usingThread;
      }
    }

    public bool IsWorkAborted
    {
      get { return isAborted; }
      set { isAborted = value;  }
    }
    #endregion  

    #region Hierarchystate-Aktionen

    public virtual void OnInitPortDefaults()
    {
    }

    public virtual void OnDefaultCommand()
    {
      Activate();
    }

    public virtual void OnCommand(string command)
    {
    }

    public virtual void OnGraphExtensionAttached(IExtension<IGraph> extension) { }

    public virtual void OnGraphExtensionDetached(IExtension<IGraph> extension) { }

    #endregion

    #region Persistenz

    public override void OnStore(IPropertyWriter pw)
    {
      base.OnStore(pw);
      pw.WritePropertyEnum("parallelizing", Parallelizing);
      // The context id is only written when set; on restore the current value then stays as the
      // default.
      if (! string.IsNullOrEmpty(SingleThreadContextId))
        pw.WriteProperty("singleThreadContextId", syncContextId);
    }

    public override void OnRestore(IPropertyReader pr)
    {
      base.OnRestore(pr);
      // Stored values are read back through the property setters, so the Parallelizing check
      // applies; the current values act as defaults for missing entries.
      Parallelizing = pr.ReadPropertyAsEnum("parallelizing",
                                            Parallelizing);
      SingleThreadContextId =
        pr.ReadPropertyAsString("singleThreadContextId",
                                SingleThreadContextId);
    }

    #endregion

    #region Object-Aktionen

    public override string ToString()
    {
      return GetType().FullName + "[" + Id + "]" +
             ((Name != null) ? " \"" + Name + "\"" : "");
    }

    public int CompareTo(INode other)
    {
      var auxTypeInfo1 = NodeInfo;
      var auxTypeInfo2 = other.NodeInfo;
      // Nodes are ordered by their NodeInfo first and then by Id; a node without NodeInfo
      // sorts before one with NodeInfo.
      var result = auxTypeInfo1 == null || auxTypeInfo2 == null
        ? (auxTypeInfo1 == null ? 0 : 1) - (auxTypeInfo2 == null ? 0 : 1)
        : auxTypeInfo1.CompareTo(auxTypeInfo2);
      return result != 0 ? result : Id.CompareTo(other.Id);
    }

    #endregion


  }
}
