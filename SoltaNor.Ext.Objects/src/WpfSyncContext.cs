/*
 * Gives the program a WPF dispatcher thread for running tasks. If the process already has a WPF
 * Application, its dispatcher is used; otherwise an Application is created and run on a new STA
 * thread. Tasks that arrive before that Application exists wait in offLineTasks and are posted in
 * arrival order once it does. The lock on offLineTasks guards both the queue and the moment app is
 * assigned, so no task slips between queue and dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using SoltaNor.Core;
using SoltaNor.Ext.Objects.Properties;

namespace SoltaNor.Ext.Objects
{
  public class WpfSyncContext : ISingleThreadContext
  {
    const string ID = "wpf";
    static readonly object syncRoot = new object();
    static WpfSyncContext instance;

    readonly Thread appThread;
    Application app;
    readonly Queue<ThreadStart> offLineTasks = new Queue<ThreadStart>();

    public static void Register(IThreadManager threadManager)
    {
      // The lock ensures that threads calling Register at the same time still share a single
      // instance.
      lock(syncRoot)
        if(instance == null)
          instance = new WpfSyncContext();
      threadManager.RegisterSingleThreadContext(instance);
    }

    private WpfSyncContext()
    {
      app = Application.Current;
      if(app == null)
      {
        appThread = new Thread(() =>
        {
          CoreTrace.Info(100210, Resources.WpfSyncContext_WpfThreadStarted);
          lock(offLineTasks)
          {
            app = new Application();
            // Keeps the dispatcher running when no window is open; only Close ends it.
            app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            while(offLineTasks.Count > 0)
              app.Dispatcher.BeginInvoke(offLineTasks.Dequeue());
          }

          try
          {
            // Blocks until Shutdown; a crash is logged and the thread then ends.
            app.Run();
          }
          catch(Exception ex)
          {
            CoreTrace.Error(100211, Resources.WpfSyncContext_WpfThreadCrashed, ex);
          }

          CoreTrace.Info(100212, Resources.WpfSyncContext_WpfThreadEnded);
        });
        appThread.Name = "WpfSyncContext.MsgLoop";
        appThread.SetApartmentState(ApartmentState.STA);
        appThread.Start();
      }
    }

    #region ISingleThreadContext Members

    public string Id
    {
      get
      {
        return ID;
      }
    }

    public void InvokeAsync(ThreadStart task)
    {
      lock(offLineTasks)
      {
        if(app == null)
        {
          offLineTasks.Enqueue(task);
          return;
        }

        // Queued tasks are posted first, so tasks run in the order InvokeAsync received them.
        while(offLineTasks.Count > 0)
          app.Dispatcher.BeginInvoke(offLineTasks.Dequeue());

        // BeginInvoke returns without waiting for the task to run.
        app.Dispatcher.BeginInvoke(task);
      }
    }

    public void Close()
    {
      // Windows are closed and the application shut down on the dispatcher thread, as WPF
      // requires.
      InvokeAsync(new ThreadStart(() =>
      {
        CoreTrace.Info(100213, Resources.WpfSyncContext_SignallingWpfThreadToEnd);
        foreach(Window window in app.Windows)
          window.Close();
        app.Shutdown();
      }));
    }

    #endregion

  }
}
