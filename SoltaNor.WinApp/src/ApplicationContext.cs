/*
 * Holds the state shared during one run of the application and drives its startup and shutdown.
 * When a DNApplicationControl is given, RunApplication boots directly. Otherwise it boots from the
 * Load event of a hidden, minimized ExecutionBaseForm inside a Windows Forms message loop. Booting
 * sets up the message bus and logging, the XML schemas, the configuration and the "runtime"
 * settings group, then picks one application part from the startup flags and invokes that part's
 * initialization steps one by one. Failures are recorded by NotifyExecutionInterrupt and turned
 * into shutdown by ExitOnInterruption. ExitApplication disposes the part, writes settings unless
 * interrupted, disposes the bus and, when not hosted, ends the message loop.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.Ext.Shell;
using SoltaNor.Persistence;
using SoltaNor.WinApp.PropertySupport;
using System.Globalization;
using SoltaNor.WinApp.Properties;

namespace SoltaNor.WinApp
{
    #region ApplicationContext class
    /// <summary>
    /// Defines the context which contains all necessary data for
    /// the execution of the application with the given startup settings.
    /// </summary>
    internal class ApplicationContext : IApplicationContext
    {
        #region Properties and Fields

        /// <summary>
        /// Returns startup settings.
        /// </summary>
        public StartupSettings StartupSettings { get; private set; }

        /// <summary>
        /// Returns the message bus.
        /// </summary>
        public MessageBus MsgBus { get; private set; }

        /// <summary>
        /// Returns application configuration.
        /// </summary>
        public IConfiguration Configuration { get; private set; }

        /// <summary>
        /// Null until BootApplicationBase creates it from the configuration's settings path, so it
        /// stays null if boot fails before that point.
        /// </summary>
        public SettingsManager SettingsManager { get; private set; }
        
        /// <summary>
        /// Returns reference to the application control in which the SoltaNor WinApp is embedded.
        /// </summary>
        public DNApplicationControl ApplicationControl { get; private set; }

        /// <summary>
        /// Set through RegisterMainForm during the part's initialization steps; BootApplication
        /// treats a run that ends its steps without one as interrupted.
        /// </summary>
        private Form MainForm { get; set; }
		
        /// <summary>
        /// Set together by NotifyExecutionInterrupt and never cleared again, so once a run is
        /// interrupted ExitApplication skips writing settings.
        /// </summary>
        private bool IsInterrupted { get; set; }
        private Exception InterruptException { get; set; }
        
        /// <summary>
        /// Null when the splash is disabled or after CloseSplashForm, and BootMessage checks for
        /// that before each use.
        /// </summary>
        private SplashForm SplashForm { get; set; }

        /// <summary>
        /// Chosen at the end of BootApplicationBase; RemoveGraph and ExecuteScript branch on its
        /// concrete type, and ExitApplication disposes it and sets it back to null.
        /// </summary>
        public ApplicationPart SelectedAppPart { get; set; }
        #endregion

        #region Constructor

        public ApplicationContext(StartupSettings startupSettings)
            : this(startupSettings, null)
        {
        }

        /// <summary>
        /// A null control means standalone mode, which decides whether RunApplication starts its
        /// own message loop and whether ExitApplication ends it. The culture override is applied
        /// before anything else, so forms and messages created later on this thread use it.
        /// </summary>
        public ApplicationContext(StartupSettings startupSettings, DNApplicationControl control)
        {
            StartupSettings = startupSettings;
            ApplicationControl = control;

            LocalizeCurrentThread(startupSettings);

            // Initialize class bank for command line arguments
            // Interpretation of arguments is needed by main
            PropertySupport.PropertySupport.Initialize();
        }

        #endregion

        /// <summary>
        /// Only records the failure; the caller must check ExitOnInterruption afterwards. A null
        /// exception still counts as an interruption but leads to a quiet exit without the crash
        /// dialog.
        /// </summary>
        public void NotifyExecutionInterrupt(Exception e)
        {
            IsInterrupted = true;
            InterruptException = e;
        }

        public void RegisterMainForm(Form mainForm)
        {
            MainForm = mainForm;
            // Closing the registered form runs ExitApplication, so the main form's lifetime bounds
            // the application's lifetime.
            MainForm.Closed += new EventHandler(MainForm_Closed);
        }

        void MainForm_Closed(object sender, EventArgs e)
        {
            ExitApplication();
        }

        /// <summary>
        /// Invisible form that Application.Run uses as its window in standalone mode, so that
        /// booting happens inside a running message loop from the form's Load event.
        /// </summary>
        private class ExecutionBaseForm : Form
        {
            #region Properties and Fields

            private ApplicationContext AppContext { get; set; }

            #endregion

            #region Konstruktor

            public ExecutionBaseForm(ApplicationContext appContext)
            {
                AppContext = appContext;
                ShowInTaskbar = false;
                WindowState = FormWindowState.Minimized;

                Load += new EventHandler(ExecutionBaseForm_Load);
            }

            void ExecutionBaseForm_Load(object sender, EventArgs e)
            {
                // Hidden first so only the splash and the part's own main form appear.
                Hide();
                AppContext.BootApplication();
                AppContext.NotifyApplicationStarted();
            }

            /// <summary>
            /// Set before the dialog is shown, so a further Activated event raised while the box is
            /// open or the form closes returns at once instead of showing a second dialog.
            /// </summary>
            bool emergencyShutdown = false;
            void ExecutionBaseForm_Activated(object sender, EventArgs e)
            {
                if (emergencyShutdown) return;
                emergencyShutdown = true;
                MessageBox.Show(this, Resources.ExecutionBaseForm_CriticalErrorUnexpectedActivation,
                    Resources.ExecutionBaseForm_UnexpectedError_Caption,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
                Application.Exit();
            }

            #endregion
        }

        /// <summary>
        /// In hosted mode boot runs synchronously on the caller's thread and this method returns
        /// afterwards. In standalone mode it blocks inside Application.Run until ExitApplication
        /// calls Application.ExitThread.
        /// </summary>
        public void RunApplication()
        {
            if (ApplicationControl != null)
            {
                BootApplication();
                NotifyApplicationStarted();
            }
            else
            {
                ExecutionBaseForm tb = new ExecutionBaseForm(this);
                Application.Run(tb);
            }
        }

        private void NotifyApplicationStarted()
        {
            CoreTrace.Verbose(700, Resources.ApplicationContext_ApplicationStartFinished);
        }

        /// <summary>
        /// Is called if all application parts were released. After running
        /// this method no other application part can be executed.
        /// </summary>
        public void ExitApplication()
        {
            // Shutdown order is fixed: first the part is disposed, then settings are written, and
            // the message bus goes last. Each step is followed by DoEvents so pending window
            // messages from that step are processed before the next.
            CoreTrace.Verbose(701, Resources.ApplicationContext_ExitingApplication);
            
            // Let the main form close
            Application.DoEvents();

            // Dispose selected application part
            if (SelectedAppPart != null)
            {
                SelectedAppPart.Dispose();
                SelectedAppPart = null;
                Application.DoEvents();
            }

            // Write settings only if not interrupted
            if (!IsInterrupted)
            {
                // Skipped whenever IsInterrupted is set, including any failure during boot, so in
                // that case the settings on disk stay as they were.
                WriteSettings();
                Application.DoEvents();
            }

            // Dispose the message bus
            if (MsgBus != null)
            {
                MsgBus.Dispose();
                MsgBus = null;
                Application.DoEvents();
            }

            // Lets garbage colletor to collect all released ressources
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);

            // Only the loop started by RunApplication is ended; with a hosting control its thread
            // keeps running.
            if (ApplicationControl == null)
            {
                // Exit execution thread and application main form
                Application.ExitThread();
            }
        }


        /// <summary>
        /// Initializes the graphical user interface, loads the
        /// settings, and starts the application.
        /// </summary>
        private void BootApplication()
        {
            // Nothing here lowers the priority again, so the thread stays at the highest priority
            // after boot.
            Thread.CurrentThread.Priority = ThreadPriority.Highest;

            // Show the Form
            Application.DoEvents();

            // A failure in the base boot is shown at once in a message box and also recorded, so
            // ExitOnInterruption below reports it a second time in the crash dialog and exits.
            try
            {
                BootApplicationBase();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Resources.ApplicationContext_BootApplication_ExceptionCaught + Environment.NewLine + ex);
                NotifyExecutionInterrupt(ex);
            }

            Application.DoEvents();

            // if the application execution has been interrupted, then exit the application
            if (ExitOnInterruption()) return;

            if (SelectedAppPart == null)
            {
                ExitApplication();
                return;
            }

            // execute all initialization steps
            foreach (InitializationStep step in SelectedAppPart.GetInitializationSteps())
            {
                Application.DoEvents();
                try
                {
                    step.Invoke();
                }
                catch (Exception exc)
                {
                    NotifyExecutionInterrupt(exc);
                }
                if (ExitOnInterruption()) return;
            }

            // Check for main window
            if (MainForm == null)
            {
                NotifyExecutionInterrupt(new Exception(Resources.ApplicationContext_BootApplication_NoMainForm));
                if (ExitOnInterruption()) return;
            }

            // Close Splash Form
            CloseSplashForm();
        }

        /// <summary>
        /// Returns false while nothing is interrupted. Otherwise it closes the splash, reports the
        /// recorded exception if there is one and exits the application, then returns true so the
        /// caller stops booting.
        /// </summary>
        private bool ExitOnInterruption()
        {
            if (!IsInterrupted) return false;

            CloseSplashForm();

            if (InterruptException == null)
            {
                ExitApplication();
                return true;
            }

            // Traced only once BootApplicationBase has set MsgBus; earlier failures appear only in
            // the dialog.
            if (MsgBus != null)
                CoreTrace.Error(721,
                    Resources.ApplicationContext_UnhandledException, InterruptException);

            // Starting message box on separat thread in order to run
            // independent from the main message loop.
            Thread thrDialog = new Thread(
                delegate(object exc)
                {
                    MessageBox.Show(Resources.ApplicationContext_UnhandledException + Environment.NewLine +
                        Environment.NewLine +
                        Resources.ApplicationContext_ExceptionInfoText + Environment.NewLine +
                        InterruptException, Resources.ApplicationContext_Systemcrash,
                        MessageBoxButtons.OK, MessageBoxIcon.Stop);
                });
            // The dialog runs on its own thread, so ExitApplication proceeds on this thread while
            // the message is still open.
            thrDialog.Start(InterruptException);
            ExitApplication();
            return true;
        }

        /// <summary>
        /// Creates a message bus, loads the configuration. and restores the settings.
        /// </summary>
        private void BootApplicationBase()
        {
            // Show the splash form
            if (StartupSettings.ShowSplashForm)
                SplashForm = SplashForm.ShowSplashForm(1500, 600, 40, false);

            // Initialize the message bus
            BootMessage(Resources.ApplicationContext_BootMessage_InitializingMessageSystem);
            // Shared default instance; ExitApplication disposes it and clears the property.
            MsgBus = MessageBus.DefaultInstance;
            MessageWriter plainTextWriter = new MessageWriter();
            // "T" is the standard long time pattern, so each entry carries only the time of day.
            plainTextWriter.DateFormat = @"T";
            MsgBus.Message += plainTextWriter.WriteMessage;
            // File logging needs both the Log flag and a workspace path; files go into a "logs"
            // folder under the workspace, which is created if absent outside the try block below.
            if (StartupSettings.Log && StartupSettings.WorkspacePath != null)
            {
                // One file per start, named by local start time to the second; two starts in the
                // same second share a file, since the writer opens it in append mode.
                String logFileName = String.Format("DN_{0:yyyy-MM-dd-HH-mm-ss}.log", DateTime.Now);
                String logDirectory = Path.Combine(StartupSettings.WorkspacePath, "logs");
                if (!Directory.Exists(logDirectory)) Directory.CreateDirectory(logDirectory);
                string logFilePath = Path.Combine(logDirectory, logFileName);
                // Only IOException is caught: if the file cannot be opened, the error is traced
                // and boot continues with just the first writer attached, while other exception
                // types reach BootApplication's handler.
                try
                {
                    StreamWriter logStreamWriter = new StreamWriter(logFilePath, true);
                    logStreamWriter.AutoFlush = true;
                    MessageWriter logFileWriter = new MessageWriter(logStreamWriter);
                    logFileWriter.DateFormat = @"T";
                    MsgBus.Message += logFileWriter.WriteMessage;
                }
                catch (IOException ex)
                {
                    CoreTrace.Error(735,
                        Resources.ApplicationContext_OpenLogFileFailed,
                        logFilePath, ex);
                }
            }

            // Compile the XML schemas
            BootMessage(Resources.ApplicationContext_BootMessage_CompilingXmlSchemas);
            Xml.Init();

            // Load and validate the system configuration
            BootMessage(Resources.ApplicationContext_BootMessage_LoadingConfiguration);
            // Configuration is checked in two phases around the restore: fixed values first, then
            // the "runtime" settings group is restored into it, and only after that are the
            // variable values checked.
            DefaultConfiguration cfg = new DefaultConfiguration(StartupSettings.SystemPath, StartupSettings.WorkspacePath);
            cfg.CheckFixConfiguration();

            BootMessage(Resources.ApplicationContext_BootMessage_LoadingSettings);
            SettingsManager = new SettingsManager(cfg.SettingsPath);
            SettingsManager.RegisterGroup("runtime");
            SettingsManager.ReadAllGroups();
            cfg.OnRestore(SettingsManager.GetStorage("runtime"));

            BootMessage(Resources.ApplicationContext_BootMessage_ValidatingSettings);
            cfg.CheckVariableConfiguration();

            // Assigned only after all checks pass, so Configuration stays null if any of them
            // throws.
            Configuration = cfg;

            // The flags are tested in this order and the first one set wins: help, test, then
            // control-hosted, and with none set the development environment starts. For example,
            // with StartupHelp and StartupTest both set, APHelp is chosen.
            if (StartupSettings.StartupHelp)
            {
                BootMessage(Resources.ApplicationContext_BootMessage_StartingHelpSystem);
                SelectedAppPart = new APHelp(this);
            }
            else if (StartupSettings.StartupTest)
            {
                BootMessage(Resources.ApplicationContext_BootMessage_StartingTestEnvironment);
                SelectedAppPart = new APTest(this);
            }
            else if (StartupSettings.ControlHosted)
            {
                BootMessage(Resources.ApplicationContext_BootMessage_StartingDevelopementEnvironment);
                SelectedAppPart = new APControl(this);
            }
            else
            {
                BootMessage(Resources.ApplicationContext_BootMessage_StartingDevelopementEnvironment);
                SelectedAppPart = new APDevelopmentEnvironment(this);
            }
        }

        /// <summary>
        /// Sets the specified text on the progress display.
        /// </summary>
        /// <param name="message">The new message text.</param>
        public void BootMessage(string message)
        {
            // Each message is traced, then sent to the hosting control and the splash form if they
            // exist; DoEvents after each lets them repaint while boot blocks the thread.
            CoreTrace.VerboseF(702, Resources.ApplicationContext_BootMessage, message);

            if (ApplicationControl != null)
            {
                ApplicationControl.BootMessage(message);
                Application.DoEvents();
            }
            if (SplashForm != null)
            {
                SplashForm.ShowMessage(message);
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Closes the Splash Screen.
        /// </summary>
        private void CloseSplashForm()
        {
            // Returns at once if there is no splash or it was already closed. The form closes
            // through its own timer, and clearing the field stops further BootMessage output to
            // it.
            if (SplashForm == null) return;
            SplashForm.StartCloseTimer();
            SplashForm = null;
            CoreTrace.Verbose(703,
                Resources.ApplicationContext_ClosingSplashForm);
        }

        /// <summary>
        /// Stores all setting values.
        /// </summary>
        private void WriteSettings()
        {
            // Nothing to write if boot failed before the settings manager was created.
            if (SettingsManager == null) return;
            CoreTrace.Verbose(704,
                Resources.ApplicationContext_StartWritingSettings);
            // A write failure is traced and shown as a warning but not rethrown, so
            // ExitApplication still goes on to dispose the message bus.
            try
            {
                SettingsManager.WriteAllGroups();
                CoreTrace.Verbose(705,
                    Resources.ApplicationContext_FinishedWritingSettings);
            }
            catch (Exception ex)
            {
                CoreTrace.Warning(706,
                    Resources.ApplicationContext_ErrorWhileWritingSettings, ex);
                MessageBox.Show(Resources.ApplicationContext_ErrorWhileWritingSettings,
                    Resources.Warning,
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        private void LocalizeCurrentThread(StartupSettings ss)
        {
            // A null override leaves the thread's culture unchanged.
            if (ss.LocalizationOverride == null) return;
            CultureInfo ci;
            try
            {
                // An unknown culture name throws CultureNotFoundException; the user is warned and
                // the thread keeps its current culture. On success both formatting culture and UI
                // culture are set, for this thread only.
                ci = CultureInfo.GetCultureInfo(ss.LocalizationOverride);
            }
            catch (CultureNotFoundException)
            {
                CoreTrace.WarningF(753,
                    Resources.ApplicationContext_LocalizationOverrideFailed, ss.LocalizationOverride);
                MessageBox.Show(String.Format(Resources.ApplicationContext_LocalizationOverrideFailed, ss.LocalizationOverride),
                    Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }

        /// <summary>
        /// Acts only when the development environment is the selected part and ignores the call
        /// otherwise; it finds the document that holds the graph through the part's Core and closes
        /// it there.
        /// </summary>
        public void RemoveGraph(IGraph graph)
        {
            if (!(SelectedAppPart is APDevelopmentEnvironment)) return;
            APDevelopmentEnvironment app = (APDevelopmentEnvironment)SelectedAppPart;
            Document doc = app.Core.GetDocumentByGraph(graph);
            app.Core.Close(doc, false);
        }

        public void LoadPublicGraph(string path)
        {
            throw new NotImplementedException();
        }
        
        /// <summary>
        /// Runs the script synchronously in the GraphicalShell asset of the selected part's Core
        /// and returns its output text. It throws NotSupportedException when the part is neither
        /// the development environment nor APControl, or when its Core has no shell. Failures
        /// during execution are traced and returned as text rather than thrown.
        /// </summary>
        public string ExecuteScript(string script)
        {
            IAssetContainer assetCont = null;
            if (SelectedAppPart != null)
            {
                if (SelectedAppPart is APDevelopmentEnvironment)
                {
                    assetCont = ((APDevelopmentEnvironment)SelectedAppPart).Core;
                }
                else if (SelectedAppPart is APControl)
                {
                    assetCont = ((APControl)SelectedAppPart).Core;
                }
            }
            if (assetCont == null)
                throw new NotSupportedException(Resources.ApplicationContext_ExecuteScript_NotSupported_NoDevelopmentEnvironment);

            de.torriren.shell.GraphicalShell sh = assetCont.HasAsset<de.torriren.shell.GraphicalShell>() ? assetCont.GetAsset<de.torriren.shell.GraphicalShell>() : null;
            if (sh == null)
                throw new NotSupportedException(Resources.ApplicationContext_ExecuteScript_NotSupported_NoApplicationCoreShell);

            try
            {
                var cmd = new de.torriren.shell.CommandInfo(script)
                {
                    WriteDecorations = true,
                    RetrieveOutput = true
                };
                sh.InvokeSync(cmd);
                string output = cmd.Output;
                // A null output means the script produced none; a fixed resource text is returned
                // instead, so a successful call always yields a non-null string.
                return output ?? Resources.ApplicationContext_ExecuteScript_ExecutedNoOutput;
            }
            catch (Exception ex)
            {
                ShellTrace.Error(747,
                    string.Format(Resources.ApplicationContext_ExecuteScript_RemoteExecutionFailed, script), ex);
                return string.Format(Resources.ApplicationContext_ExecuteScript_ErrorWhileExecution, ex);
            }
        }
    }
    #endregion
}
