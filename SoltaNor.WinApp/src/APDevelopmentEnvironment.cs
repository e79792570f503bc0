/*
 * Starts the development environment through an ordered list of initialization steps: settings, an
 * optional PowerShell-backed graphical shell, the node runtime, the GUI core, the main window, a
 * boot script, GUI extensions, the network server and finally showing the window. Created objects
 * are kept in a type-keyed asset dictionary shared with the GUI core, and each is set as a shell
 * variable when a shell exists. The server is a shared NancyServerContext instance whose
 * configuration is restored from and saved to the "remote" settings group. Disposal stops the
 * server, then releases the window, core and runtime, saving their settings.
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
    class APDevelopmentEnvironment : ApplicationPart
    {
        private Dictionary<Type, Object> GuiCoreAssets { get; set; }
        internal Runtime Runtime { get; private set; }
        internal GUICore Core { get; private set; }
        internal MainForm MainForm { get; private set; }

        public APDevelopmentEnvironment(ApplicationContext appContext) : base(appContext)
        {
            GuiCoreAssets = new Dictionary<Type, object>();
        }

        /// <summary>
        /// The key is T's compile-time type; Dictionary.Add throws ArgumentException if that type
        /// is already registered.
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
            return (T)GuiCoreAssets[typeof(T)];
        }

        /// <summary>
        /// GUI extensions load after the main form exists and after the boot script has been handed
        /// to the shell. The server step comes after both.
        /// </summary>
        public override IEnumerable<InitializationStep> GetInitializationSteps()
        {
            yield return new InitializationStep(LoadSettings);
            yield return new InitializationStep(InitializeApplicationCoreShell);
            yield return new InitializationStep(InitializeRuntime);
            yield return new InitializationStep(InitializeGuiCore);
            yield return new InitializationStep(InitializeMainForm);
            yield return new InitializationStep(RunBootScript);
            yield return new InitializationStep(InitializeGuiExtensions);
            yield return new InitializationStep(InitializeRemoteServerContext);
            yield return new InitializationStep(FinishInitialization);
        }

        private void LoadSettings()
        {
            SplashMessage(Resources.BootMsg_LoadingSettings);
            SettingsManager.RegisterGroup("guicore");
            SettingsManager.RegisterGroup("paintsettings");
            // The remote group holds the server configuration that InitializeRemoteServerContext
            // restores and OnDisposing writes back.
            SettingsManager.RegisterGroup("remote");
            SettingsManager.ReadAllGroups();
        }

        private void InitializeRuntime()
        {
            SplashMessage(Resources.BootMsg_InitializingRuntime);
            Runtime = new Runtime(AppContext.Configuration, AppContext.MsgBus);
            Runtime.ThreadManager.UseMultiThreading = true;
            // The cap is twice the processor count, at least 10: four processors give max(10, 8) =
            // 10, eight give 16.
            Runtime.ThreadManager.MaxThreadCount = Math.Max(10, Environment.ProcessorCount * 2);
            // The No* startup flags are negated, so NoUserLibs = true passes false for user
            // libraries.
            Runtime.NodeFactory.RegisterAllAvailableNodes(StartupSettings.AdditionalLibPaths, StartupSettings.AdditionalLibs, !StartupSettings.NoSystemLibs, !StartupSettings.NoUserLibs);
            Runtime.OnRestore(SettingsManager.GetReader("runtime"));

            if (HasAsset<GraphicalShell>())
            {
                var shell = GetAsset<GraphicalShell>();
                shell.SetVariable("runtime", Runtime);
            }
        }

        private void InitializeGuiCore()
        {
            SplashMessage(Resources.BootMsg_InitializingUserInterface);
            Core = new GUICore(Runtime, SettingsManager.GetStorage("guicore"), GuiCoreAssets);
            Core.PaintSettings.OnRestore(SettingsManager.GetReader("paintsettings"));

            if (HasAsset<GraphicalShell>())
            {
                var shell = GetAsset<GraphicalShell>();
                shell.SetVariable("gui", Core);
            }
        }

        private void InitializeMainForm()
        {
            SplashMessage(Resources.BootMsg_InitializingMainWindow);
            MainForm = new MainForm(Core);
            // StartupFile is set here, before FinishInitialization shows the form.
            MainForm.StartupFile = StartupSettings.StartupFile;
            RegisterMainForm(MainForm);

            if (HasAsset<GraphicalShell>())
            {
                var shell = GetAsset<GraphicalShell>();
                shell.SetVariable("mainForm", MainForm);
            }
        }

        /// <summary>
        /// Static shared handler: a shell exit only writes a hint line into the shell and requests
        /// no application exit.
        /// </summary>
        private static EventHandler<ExitEventArgs> _handleCoreShellExit = (s, e) =>
        {
            ((GraphicalShell)s).WriteLine(Resources.APDevelopmentEnvironment_CoreShellExitHint);
        };

        private void InitializeApplicationCoreShell()
        {
            // Without a shell asset, every later HasAsset<GraphicalShell> check is false, and
            // RunBootScript returns immediately.
            if (!StartupSettings.UseShell || !PSInstallation.IsPowerShellInstalled) return;
            SplashMessage(Resources.BootMsg_InitializingCoreShell);
            var shell = new GraphicalShell();
            shell.Exit += _handleCoreShellExit;
            shell.StartShell(typeof(DNShell).Assembly);
            ShellRegistry.Shell = shell;
            RegisterAsset(shell);
        }

        private void RunBootScript()
        {
            String scriptsPath = AppContext.Configuration.ScriptsPath;
            if (!HasAsset<GraphicalShell>() || scriptsPath == null) return;
            SplashMessage(Resources.BootMsg_RunningBootScript);
            String bootScript = System.IO.Path.Combine(scriptsPath, "boot.ps1");
            if (System.IO.File.Exists(bootScript))
            {
                var shell = GetAsset<GraphicalShell>();
                // Dispatched through InvokeAsync with LocalScope set; nothing here waits for the
                // script's result before tracing.
                shell.InvokeAsync(new CommandInfo(bootScript) { LocalScope = true });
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
            // The instance is created only once per process. If it is already initialized, it is
            // reused without calling InitializeInstance again, so this part's AppContext and
            // Runtime are not passed in.
            if (!NancyServerContext.IsInstanceInitialized)
            {
                NancyServerContext.InitializeInstance(AppContext, Runtime);
            }
            var serverContext = NancyServerContext.Instance;
            // Configuration is restored and the context registered even when RunServer is false,
            // so disposal still finds it and stores the configuration.
            serverContext.Configuration.OnRestore(SettingsManager.GetReader("remote"));
            RegisterAsset(serverContext);
            if (AppContext.StartupSettings.RunServer)
            {
                SplashMessage(Resources.BootMsg_StartingNetworkServer);
                serverContext.StartServer();
            }
        }

        private void InitializeGuiExtensions()
        {
            SplashMessage(Resources.BootMsg_LoadingUserInterfaceExtensions);
            Core.InitGuiExtensions();
        }

        private void FinishInitialization()
        {
            SplashMessage(Resources.BootMsg_InitializationComplete);
            // UpdateGui runs before Show, so the window's GUI is refreshed before it is displayed.
            MainForm.UpdateGui();
            MainForm.Show();
        }

        protected override void OnDisposing()
        {
            // The server is stopped only if it is running, and its configuration is saved either
            // way. The form is hidden and disposed before the Core it was built with, then the
            // core and runtime follow. Paint settings are stored before core disposal, and runtime
            // tasks are aborted before its state is stored.
            if (HasAsset<NancyServerContext>())
            {
                var serverContext = GetAsset<NancyServerContext>();
                if (serverContext.IsServerRunning) serverContext.StopServer();
                serverContext.Configuration.OnStore(SettingsManager.GetWriter("remote"));
            }
            if (MainForm != null)
            {
                if (MainForm.Visible) MainForm.Hide();
                MainForm.Dispose();
                MainForm = null;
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
