/*
 * Starts the application through an ordered list of initialization steps: settings, an optional
 * PowerShell-backed graphical shell, the node runtime, the GUI core, the host control supplied by
 * the application context, a boot script, an optional network server, and completion. Objects
 * created along the way go into a type-keyed asset dictionary, which is also handed to the GUI
 * core. Each new object is set as a shell variable when a shell exists. Disposal works back
 * through the same objects: it stops the server, writes paint and runtime settings back, and
 * disposes the core and the runtime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoltaNor.Core;
using SoltaNor.Ext.Remoting;
using SoltaNor.Ext.Shell;
using SoltaNor.WinApp.Properties;
using de.torriren.shell;

namespace SoltaNor.WinApp
{
    class APControl : ApplicationPart
    {
        /// <summary>
        /// Assets are keyed by the exact type they were registered under, so a lookup by a base or
        /// derived type misses. The same dictionary instance is passed to the GUICore constructor.
        /// </summary>
        private Dictionary<Type, Object> GuiCoreAssets { get; set; }
        internal Runtime Runtime { get; private set; }
        internal GUICore Core { get; private set; }
        internal DNApplicationControl HostControl { get; private set; }

        public APControl(ApplicationContext appContext) : base(appContext)
        {
            GuiCoreAssets = new Dictionary<Type, object>();
        }

        /// <summary>
        /// T is the argument's compile-time type, so RegisterAsset(shell) with a GraphicalShell
        /// variable stores it under GraphicalShell. Dictionary.Add throws ArgumentException on a
        /// second asset of the same type.
        /// </summary>
        private void RegisterAsset<T>(T asset)
        {
            GuiCoreAssets.Add(typeof(T), asset);
        }

        internal bool HasAsset<T>()
        {
            return GuiCoreAssets.ContainsKey(typeof(T));
        }

        internal T GetAsset<T>()
        {
            // Throws KeyNotFoundException when nothing is registered under T, which is why every
            // caller here checks HasAsset first.
            return (T)GuiCoreAssets[typeof(T)];
        }

        /// <summary>
        /// Order matters. The shell exists before the steps that set variables in it, and the
        /// runtime exists before the GUICore that takes it. The boot script runs after runtime, gui
        /// and hostControl are already set in the shell.
        /// </summary>
        public override IEnumerable<InitializationStep> GetInitializationSteps()
        {
            yield return new InitializationStep(LoadSettings);
            yield return new InitializationStep(InitializeApplicationCoreShell);
            yield return new InitializationStep(InitializeRuntime);
            yield return new InitializationStep(InitializeGuiCore);
            yield return new InitializationStep(InitializeHostControl);
            yield return new InitializationStep(RunBootScript);
            yield return new InitializationStep(InitializeRemoteServerContext);
            yield return new InitializationStep(FinishInitialization);
        }

        private void LoadSettings()
        {
            SplashMessage(Resources.BootMsg_LoadingSettings);
            // Both groups are registered before ReadAllGroups, and InitializeGuiCore later reads
            // both of them through GetStorage and GetReader.
            SettingsManager.RegisterGroup("guicore");            
            SettingsManager.RegisterGroup("paintsettings");
            SettingsManager.ReadAllGroups();
        }

        private void InitializeRuntime()
        {
            SplashMessage(Resources.BootMsg_InitializingRuntime);
            Runtime = new Runtime(AppContext.Configuration, AppContext.MsgBus);
            Runtime.ThreadManager.UseMultiThreading = true;
            // The cap is twice the processor count but never below 10. Four processors give
            // max(10, 8) = 10; eight give 16.
            Runtime.ThreadManager.MaxThreadCount = Math.Max(10, Environment.ProcessorCount * 2);
            
            SplashMessage(Resources.BootMsg_BrowsingNodeLibraries);
            // The startup flags are negated, so NoSystemLibs = true passes false for system
            // libraries; user libraries work the same way.
            Runtime.NodeFactory.RegisterAllAvailableNodes(StartupSettings.AdditionalLibPaths, StartupSettings.AdditionalLibs, !StartupSettings.NoSystemLibs, !StartupSettings.NoUserLibs);
            Runtime.OnRestore(SettingsManager.GetReader("runtime"));

            // This is false when InitializeApplicationCoreShell returned early, because then no
            // GraphicalShell was registered.
            if (HasAsset<GraphicalShell>())
            {
                var shell = GetAsset<GraphicalShell>();
                shell.SetVariable("runtime", Runtime);
            }
        }

        private void InitializeGuiCore()
        {
            SplashMessage(Resources.BootMsg_InitializingUserInterface);
            // When this runs, the asset dictionary holds at most the shell; the server context is
            // added by a later step.
            Core = new GUICore(Runtime, SettingsManager.GetStorage("guicore"), GuiCoreAssets);
            Core.PaintSettings.OnRestore(SettingsManager.GetReader("paintsettings"));

            if (HasAsset<GraphicalShell>())
            {
                var shell = GetAsset<GraphicalShell>();
                shell.SetVariable("gui", Core);
            }
        }

        private void InitializeHostControl()
        {
            SplashMessage(Resources.BootMsg_InitializingWorkspace);
            // Passes this part to the host control to build its GUI, then registers the host's
            // ParentForm as the main form.
            AppContext.ApplicationControl.InitializeGui(this);
            RegisterMainForm(AppContext.ApplicationControl.ParentForm);

            if (HasAsset<GraphicalShell>())
            {
                var shell = GetAsset<GraphicalShell>();
                shell.SetVariable("hostControl", AppContext.ApplicationControl);
            }
        }

        private void InitializeApplicationCoreShell()
        {
            // With the shell disabled or PowerShell missing, no shell asset is registered, and
            // every later shell-related step skips its shell work.
            if (!StartupSettings.UseShell || !PSInstallation.IsPowerShellInstalled) return;
            SplashMessage(Resources.BootMsg_InitializingCoreShell);
            var shell = new GraphicalShell();
            // An exit typed in the shell prints a notice in the shell and then forwards the
            // request to the host control's OnExitRequest.
            shell.Exit += (s, e) =>
            {
                var cs = (GraphicalShell)s;
                cs.WriteLine(Resources.APControl_HostApplicationInformedAboutAttemptToExit);
                AppContext.ApplicationControl.OnExitRequest();
            };
            shell.StartShell(typeof(DNShell).Assembly);
            ShellRegistry.Shell = shell;
            RegisterAsset(shell);
        }

        private void RunBootScript()
        {
            String scriptsPath = AppContext.Configuration.ScriptsPath;
            // Needs both a registered shell and a configured scripts path; the script looked for
            // is boot.ps1 inside ScriptsPath.
            if (!HasAsset<GraphicalShell>() || scriptsPath == null) return;
            SplashMessage(Resources.BootMsg_RunningBootScript);
            String bootScript = System.IO.Path.Combine(scriptsPath, "boot.ps1");
            if (System.IO.File.Exists(bootScript))
            {
                var shell = GetAsset<GraphicalShell>();
                // The script is handed over through InvokeAsync with LocalScope set. Nothing here
                // waits for its result before tracing and returning.
                shell.InvokeAsync(new CommandInfo(bootScript) { LocalScope = true});
                CoreTrace.Verbose(Resources.APDevelopmentEnvironment_RunBootScript_Finished);
            }
            else
            {
                CoreTrace.Warning(720, Resources.APDevelopmentEnvironment_NoCoreShellBootScriptFound);
            }
        }

        private void InitializeRemoteServerContext()
        {
            if (!AppContext.StartupSettings.LoadServer) return;
            SplashMessage(Resources.BootMsg_InitializingNetworkServer);
            var serverContext = new ServerContext(AppContext, Runtime);
            // If StartServer throws, the exception is only logged as a warning and startup
            // continues. The context is still registered, so OnDisposing calls StopServer on it
            // either way.
            try
            {
                serverContext.StartServer();
                CoreTrace.Verbose(Resources.APDevelopmentEnvironment_NetworkServerStarted);
            }
            catch (Exception ex)
            {
                CoreTrace.Warning(746, Resources.APDevelopmentEnvironment_RemoteServerInitializationFailed, ex);
            }
            RegisterAsset(serverContext);
        }

        private void FinishInitialization()
        {
            SplashMessage(Resources.BootMsg_InitializationComplete);
            AppContext.ApplicationControl.FinishInitialization();
        }

        protected override void OnDisposing()
        {
            // Shutdown order is server first, then the core, then the runtime. Paint settings are
            // stored before the core is disposed. Runtime tasks are aborted before its state is
            // stored. Nulling the properties makes a repeated call skip them.
            if (HasAsset<ServerContext>())
            {
                var serverContext = GetAsset<ServerContext>();
                serverContext.StopServer();
            }
            if (Core != null)
            {
                Core.PaintSettings.OnStore(SettingsManager.GetWriter("paintsettings"));
                Core.Dispose();
                Core = null;
            }
            if (Runtime != null)
            {
                Runtime.ThreadManager.AbortAllTasks();
                Runtime.OnStore(SettingsManager.GetWriter("runtime"));
                Runtime.Dispose();
                Runtime = null;
            }
        }
    }
}
