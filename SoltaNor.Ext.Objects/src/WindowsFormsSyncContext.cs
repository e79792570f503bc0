/*
 * Runs a WinForms message loop on its own STA thread around a hidden form and runs tasks on that
 * thread through the form's Invoke. Register creates one shared instance on first use and
 * registers it with the thread manager. Close clears the shared instance, then closes the form and
 * exits the loop from the loop thread itself.
 */
using System.Threading;
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.Ext.Objects.Properties;

namespace SoltaNor.Ext.Objects
{
  public class WindowsFormsSyncContext : ISingleThreadContext
  {
    const string ID = "winforms";
    static WindowsFormsSyncContext instance;

    readonly ApplicationContext appContext;
    readonly Thread appThread;
    /// <summary>
    /// Signalled by the form's Load handler; the constructor waits on it.
    /// </summary>
    readonly ManualResetEvent formLoaded = new ManualResetEvent(false);

    public static void Register(IThreadManager threadManager)
    {
      if(instance == null)
        instance = new WindowsFormsSyncContext();
      threadManager.RegisterSingleThreadContext(instance);
    }

    private WindowsFormsSyncContext()
    {
      appContext = new ApplicationContext();
      appThread = new Thread(() =>
      {
        // Minimized, kept out of the taskbar and hidden once loaded, the form is never seen and
        // serves only as the Invoke target.
        Form form = new Form()
        {
          ShowInTaskbar = false,
          WindowState = FormWindowState.Minimized,
          Text = "DN_WinFormsMsgLoop",
          StartPosition = FormStartPosition.Manual
        };
        form.SetDesktopBounds(0, 0, 400, 100);
        form.Load += (sender, ea) =>
        {
          Form f = (Form)sender;
          f.Hide();
          formLoaded.Set();
        };
        appContext.MainForm = form;
        // Blocks this thread in the message loop until ExitThread is called in Close.
        Application.Run(appContext);
      });
      appThread.Name = "WindowsFormsSyncContext.MsgLoop";
      // WinForms needs a single-threaded apartment for its windows.
      appThread.SetApartmentState(ApartmentState.STA);
      appThread.Start();
      // Invoke needs the form's handle, so callers get the context only once the form has loaded.
      formLoaded.WaitOne();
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
      appContext.MainForm.Invoke(task);
    }

    public void Close()
    {
      CoreTrace.Info(0, Resources.WindowsFormsSyncContext_Shutdown);
      // A closed loop is not handed out again; the next Register starts a new one.
      if(instance == this)
        instance = null;
      InvokeAsync(new ThreadStart(() =>
      {
        appContext.MainForm.Close();
        appContext.ExitThread();
      }));
    }

    #endregion
  }
}
