/*
 * Runs tasks either on the .NET thread pool or inline, and separately funnels tasks bound to a
 * named context through one dedicated worker thread. Pool tasks go through TaskWorker, which
 * records the id as working and raises TaskStart and TaskEnd around the delegate. Single-threaded
 * tasks are queued under a lock. The worker thread, started by the constructor, drains the queue,
 * passes each task to the registered context's InvokeAsync, and then waits on an AutoResetEvent.
 * Dispose clears the queue, stops the worker and closes every registered context.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace SoltaNor.Core {
  public class PoolThreadManager :IThreadManager {
    /// <summary>
    /// Queued work item: an id, an optional context name and the delegate to run.
    /// </summary>
    private class Task {
      public string Id { get; private set; }
      public string SyncContext { get; private set; }
      public ThreadStart TaskDelegate { get; private set; }

      public Task(string id, string syncContext, ThreadStart taskDelegate) {
        Id = id;
        SyncContext = syncContext;
        TaskDelegate = taskDelegate;
      }

      public Task(string id, ThreadStart taskDelegate) {
        Id = id;
        TaskDelegate = taskDelegate;
      }
    }

    private const string MAX_THREAD_COUNT = "ThreadManager_MaxThreadCount";
    private const string USE_MULTI_THREADING = "ThreadManager_UseMultiThreading";

    /// <summary>
    /// Ids of tasks between TaskStart and TaskEnd; locked while adding or removing.
    /// </summary>
    private readonly List<string> workingIDs = new List<string>();
    /// <summary>
    /// Static, so task ids are numbered across all manager instances.
    /// </summary>
    private static int cnt = 0;
    private readonly IRuntime runtime;

    public PoolThreadManager(IRuntime runtime) {
      this.runtime = runtime;
      InitializeSingleThreadEnvironment();
    }
    
    #region SingleThreadEnvironment

    private Queue<Task> singleThreadTasks;
    private Thread singleThread;
    private AutoResetEvent autoResetEvent;
    private bool singleThreadEnvironmentCanceled;
 
    private void InitializeSingleThreadEnvironment() {
      singleThreadTasks = new Queue<Task>();
      autoResetEvent = new AutoResetEvent(false);
      singleThreadEnvironmentCanceled = false;
      singleThread = new Thread(SingleThreadWorker);
      singleThread.Name = "PoolThreadManager.SingleThreadWorker";
      singleThread.Start();
    }

    private void SingleThreadWorker() {
      while(true) {
        // The queue is drained before waiting, so tasks queued before the worker first waits are
        // not left behind.
        while(IsSingleThreadedTaskWaiting) {
          Task task = DequeueNextSingleThreadedTask();
          // The context named by the task must already be registered, because the dictionary
          // lookup has no fallback. The context runs the task through TaskWorker, so it is tracked
          // like a pool task.
          syncContexts[task.SyncContext].InvokeAsync(() => TaskWorker(task.Id, task.TaskDelegate));
        }
        // An AutoResetEvent stays signalled if Set ran while the worker was busy, so a
        // notification that arrives between draining and waiting still wakes it.
        autoResetEvent.WaitOne();
        if(singleThreadEnvironmentCanceled) {
          break;
        }
      }
    }

    private bool IsSingleThreadedTaskWaiting {
      get {
        bool result;
        lock(singleThreadTasks) {
          result = singleThreadTasks.Count > 0;
        }
        return result;
      }
    }

    private Task DequeueNextSingleThreadedTask() {
      Task result = null;
      lock(singleThreadTasks) {
        if(singleThreadTasks.Count > 0) {
          result = singleThreadTasks.Dequeue();
        }
      }
      return result;
    }

    private void NotifySingleThreadWorker() {
      autoResetEvent.Set();
    }

    private void NotifyNewSingleThreadedTask(string id, string syncContext, ThreadStart taskDelegate) {
      lock(singleThreadTasks) {
        singleThreadTasks.Enqueue(new Task(id, syncContext, taskDelegate));
      }
      NotifySingleThreadWorker();
    }

    /// <summary>
    /// Clearing the queue before setting the flag ends any drain loop early, and the final Set
    /// makes the worker leave its wait and exit.
    /// </summary>
    private void CancelSingleThreadEnvironment() {
      lock(singleThreadTasks) {
        singleThreadTasks.Clear();
      }
      singleThreadEnvironmentCanceled = true;
      NotifySingleThreadWorker();
      
      foreach(KeyValuePair<string, ISingleThreadContext> pair in syncContexts) {
        pair.Value.Close();
      }
    }

    #endregion SingleThreadEnvironment

    #region events

    public event EventHandler<TaskEventArgs> TaskStart;
    public event EventHandler<TaskEventArgs> TaskAbort;
    public event EventHandler<TaskEventArgs> TaskEnd;

    protected void OnTaskStart(string id, Thread thread) {
      if(TaskStart != null)
        TaskStart(this, new TaskEventArgs(id, thread));
    }

    protected void OnTaskAbort(string id, Thread thread) {
      if(TaskAbort != null)
        TaskAbort(this, new TaskEventArgs(id, thread));
    }

    protected void OnTaskEnd(string id, Thread thread) {
      if(TaskEnd != null)
        TaskEnd(this, new TaskEventArgs(id, thread));
    }

    #endregion

    #region Taskmanagement


    /// <summary>
    /// The pre-increment makes the first id "Task_1".
    /// </summary>
    public string GetNewTaskId() {
      return "Task_" + Convert.ToString(++cnt);
    }

    /// <summary>
    /// With multithreading off, the delegate runs inline on the caller's thread without TaskWorker,
    /// so no id is recorded and no events are raised.
    /// </summary>
    public void RunTask(string taskId, ThreadStart task) {
      if(UseMultiThreading) {
        ThreadPool.QueueUserWorkItem(delegate {
          TaskWorker(taskId, task);
        });
      } else {
        task();
      }

    }

    /// <summary>
    /// If the delegate throws, the id is not removed and TaskEnd is not raised.
    /// </summary>
    private void TaskWorker(string id, ThreadStart task) {
      lock(workingIDs) {
        workingIDs.Add(id);
      }
      OnTaskStart(id, Thread.CurrentThread);
      task();
      lock(workingIDs) {
        workingIDs.Remove(id);
      }
      OnTaskEnd(id, Thread.CurrentThread);
    }


    public void RunTaskSingleThreaded(string taskId, string syncContext, ThreadStart task) {
      NotifyNewSingleThreadedTask(taskId, syncContext, task);
    }

    /// <summary>
    /// Only logs a warning; no task is stopped.
    /// </summary>
    public void AbortAllTasks() {
      CoreTrace.Warning(117, Properties.Resources.PoolThreadManager_AbortAllTasks_NotSupported);
    }

    public bool IsTaskRunning(string taskId) {
      return workingIDs.Contains(taskId);
    }

    #endregion Taskmanagement

    #region Properties

    private bool useMT = true;

    public bool UseMultiThreading {
      get {
        return useMT;
      }
      set {
        useMT = value;
      }
    }

    #region MaxThreadCount

    public int MaxThreadCount {
      get {
        int maxThreadCount, complThreads;

        // Diese Methode ist nötig, da die MaxThreadCount im ThreadPool
        // jederzeit geändert werden kann und somit evtl. veraltert ist.
        ThreadPool.GetMaxThreads(out maxThreadCount, out complThreads);

        return maxThreadCount;
      }
      set {
        int maxThreadCount, complThreads;

        // Diese Methode ist nötig, da die MaxThreadCount im ThreadPool
        // jederzeit geändert werden kann und somit evtl. veraltert ist.
        ThreadPool.GetMaxThreads(out maxThreadCount, out complThreads);

        try {
          maxThreadCount = value;

          // Values below the processor count are raised to it: asking for 2 on an 8-core machine
          // sets 8 and logs an info message. The completion-port limit read above is passed back
          // unchanged.
          if(maxThreadCount < Environment.ProcessorCount) {
            maxThreadCount = Environment.ProcessorCount;
            CoreTrace.Info(118, Properties.Resources.PoolThreadManager_ThreadLimit);
          }

          ThreadPool.SetMaxThreads(maxThreadCount, complThreads);
        }
        catch(Exception e) {
          // Failures are logged as warnings rather than thrown.
          CoreTrace.Warning(119, Properties.Resources.PoolThreadManager_SetMaxThreads_Error, e);
        }
      }
    }

    #endregion MaxThreadCount

    public int ActiveThreadCount {
      get {
        return workingIDs.Count;
      }
    }

    #endregion Properties

    
    /// <summary>
    /// Keyed by each context's Id; registering another context with the same Id replaces the
    /// earlier one.
    /// </summary>
    private readonly Dictionary<string, ISingleThreadContext> syncContexts = new Dictionary<string, ISingleThreadContext>();

    #region Methods

    public void RegisterSingleThreadContext(ISingleThreadContext context) {
      syncContexts[context.Id] = context;
    }

    /// <summary>
    /// Null or empty ids are never supported.
    /// </summary>
    public bool SupportsSingleThreadContext(string id) {
      return !string.IsNullOrEmpty(id) && syncContexts.ContainsKey(id);
    }

    #endregion

    #region IStorable Member

    public void OnStore(Persistence.IPropertyWriter pw) {
      pw.WriteProperty(MAX_THREAD_COUNT, this.MaxThreadCount);
      pw.WriteProperty(USE_MULTI_THREADING, this.UseMultiThreading);
    }

    /// <summary>
    /// Stored values are read with the current ones as defaults, and the thread count passes
    /// through the clamping setter.
    /// </summary>
    public void OnRestore(Persistence.IPropertyReader pr) {
      this.MaxThreadCount = pr.ReadPropertyAsInt32(MAX_THREAD_COUNT, this.MaxThreadCount);
      this.UseMultiThreading = pr.ReadPropertyAsBoolean(USE_MULTI_THREADING, this.UseMultiThreading);
    }

    #endregion

    #region IDisposable Members

    public void Dispose() {
      CancelSingleThreadEnvironment();
    }

    #endregion
  }
}
