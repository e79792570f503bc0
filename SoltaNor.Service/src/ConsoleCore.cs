using System;
using System.Collections.Generic;
using System.IO;

using SoltaNor.Persistence;
using SoltaNor.Core;
using SoltaNor.Service.Properties;
using System.Threading;

namespace SoltaNor.Service
{
	/// <summary>
	/// Contains the core logic for executing DN v1 in console-mode.
	/// </summary>
	internal partial class ConsoleCore : IDisposable
	{
		/// <summary>The startup settings</summary>
		private readonly StartupSettings ss;
		/// <summary>Object reference to the DN runtime</summary>
		private Runtime runtime;
		/// <summary>The message writer for output logging</summary>
		private MessageWriter msgw;
		/// <summary>The message bus for inter-app messaging</summary>
		private MessageBus msgbus;
		/// <summary>The engine specific configuration for loading and storage purposes</summary>
		private DefaultConfiguration config;
		/// <summary>The settings manager used to store runtime configurations</summary>
		private SettingsManager setmgr;
		/// <summary>The Graph instance that is loaded at execution start</summary>
		private IGraph graph;
		/// <summary>The path to the DN installation folder</summary>
		private String basePath;
		/// <summary>The users "Programs" folder</summary>
		private String userPath;
		/// <summary>The file to be executed</summary>
		private String programFile;
		/// <summary>Defines, whether the graph instance has already been executed at least once</summary>
		private Boolean started;
		/// <summary>Defines, if the exit criteria has been satisfied</summary>
		private Boolean exitFlag;
		/// <summary>Guards, that this class is only disposed once</summary>
		private Boolean isDisposed;
		/// <summary>Event handle to wait for exit flag</summary>
		private readonly EventWaitHandle exitEventHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

		/// <summary>
		/// Initializes a new instance of the <see cref="ConsoleCore"/> class.
		/// </summary>
		/// <param name="ss">The start-up settings.</param>
		public ConsoleCore(StartupSettings ss)
		{
			this.ss = ss;
			// The static console event keeps this instance referenced for the life of the process.
			Console.CancelKeyPress += this.Console_CancelKeyPress;
		}

		/// <summary>
		/// Handles the CancelKeyPress event of the Console control.
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">The CancelKeyPress event arguments.</param>
		void Console_CancelKeyPress(object sender, ConsoleCancelEventArgs e)
		{
			this.Stop();
			// Setting Cancel keeps the default handler from killing the process, so the exit below
			// happens only after Stop has finished, with exit code 0.
			e.Cancel = true;
			Environment.Exit(0);
		}

		/// <summary>
		/// Gets the startup settings.
		/// </summary>
		/// <value>The startup settings.</value>
		public StartupSettings StartupSetting
		{
			get { return this.ss; }
		}

		/// <summary>
		/// Gets the message writer.
		/// </summary>
		/// <value>The message writer.</value>
		public MessageWriter MessageWriter
		{
			get { return this.msgw; }
		}

		/// <summary>
		/// Initialize the environment of the DN runtime.
		/// </summary>
		/// <returns>True if initialization has been successful, false otherwise.</returns>
		public Boolean Initialize()
		{
			// The checks run in order and stop at the first failure. Nothing after them is
			// created, so msgw and runtime stay null.
			if (!this.CheckBasePath())
				return false;
			if (!this.CheckUserPath())
				return false;
			if (!this.CheckFile())
				return false;

			// initialize message writer & bus
			this.msgw = new MessageWriter();
			msgw.SuppressError = !ss.LogError;
			msgw.SuppressWarning = !ss.LogWarning;
			msgw.SuppressInformation = !ss.LogInfo;
			msgw.SuppressVerbose = !ss.LogVerbose;
			msgw.DateFormat = Resources.DateFormat.Substring(3).TrimEnd('}'); // "{0:fmt}" holds the DateTime format fmt

			this.msgbus = SoltaNor.Core.MessageBus.DefaultInstance;
			// The writer is subscribed before the runtime exists, so messages from runtime set-up
			// and node registration are logged.
			this.msgbus.Message += this.msgw.WriteMessage;

			this.config = new DefaultConfiguration(this.basePath, this.userPath);
			this.config.CheckFixConfiguration();

			this.runtime = new Runtime(this.config, this.msgbus);

			// System and workspace libraries load unless their No flags are set.
			this.runtime.NodeFactory.RegisterAllAvailableNodes(ss.AdditionalLibPaths, ss.AdditionalLibs, !ss.NoSystemLibs, !ss.NoWorkspaceLibs);

			this.setmgr = new SettingsManager(this.config.SettingsPath);
			this.setmgr.RegisterGroup("runtime");
			this.setmgr.ReadAllGroups();

			// Groups must be registered and read before the runtime restores from the "runtime"
			// reader.
			this.runtime.OnRestore(this.setmgr.GetReader("runtime"));
			// The command line's thread options hold over the stored ones.
			this.runtime.ThreadManager.UseMultiThreading = ss.UseMultiThreading;
			this.runtime.ThreadManager.MaxThreadCount = ss.ThreadCount;

			this.config.CheckVariableConfiguration();

			XmlGraphStorage storage = new XmlGraphStorage(this.runtime, programFile);
			this.graph = storage.Restore();
			// Restore returns null when the file cannot be loaded as a program.
			if (this.graph == null) {
				CON.ERRL(Resources.ProgramLoadingFailed);
				CON.ERRL("\t" + this.programFile);
				return false;
			}

			// Activations stay blocked until Run clears them, so no node fires while handlers are
			// attached or super input is transferred.
			this.graph.BlockActivations = true;
			this.graph.StartLife += this.graph_StartLife;
			this.graph.Death += this.graph_Death;
			this.graph.FlagChanged += graph_FlagChanged;

			this.TransferSuperInput();

			return true;
		}

		/// <summary>
		/// Checks the base path to which DN files are to be installed and/or the one where the DN process is to execute.
		/// </summary>
		/// <returns>True if path has been found, False otherwise.</returns>
		private Boolean CheckBasePath()
		{
			this.basePath = this.ss.SystemPath;
			if (!Directory.Exists(this.basePath)) {
				CON.ERRL(Resources.BasePath_NotExists);
				CON.ERRL("\t" + basePath);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Checks the path to the users programs directory.
		/// </summary>
		/// <returns>True if path has been found, False otherwise.</returns>
		private Boolean CheckUserPath()
		{
			this.userPath = ss.WorkspacePath;
			if (!Directory.Exists(this.userPath)) {
				CON.ERRL(Resources.UserPath_NotExists);
				CON.ERRL("\t" + userPath);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Checks the DN program file.
		/// </summary>
		/// <returns>True if file has been found, False otherwise.</returns>
		private Boolean CheckFile()
		{
			this.programFile = ss.StartupFile;
			if (!File.Exists(this.programFile)) {
				CON.WL(Resources.FileNotFound);
				CON.WL("\t" + this.programFile);
				return false;
			}
			return true;
		}

		#region IDisposable Members

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			if (this.isDisposed)
				return;
			// The flag is set first, so the finalizer and an explicit call never dispose twice.
			// SuppressFinalize skips the finalizer after an explicit call.
			this.isDisposed = true;
			GC.SuppressFinalize(this);
			if (this.runtime != null)
				this.runtime.Dispose();
			if (this.msgbus != null)
				this.msgbus.Dispose();
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~ConsoleCore()
		{
			Dispose();
		}

		#endregion

		#region EVENTHANDLERS

		/// <summary>
		/// Handler for the start life event of the Graph instance.
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">The empty event arguments.</param>
		private void graph_StartLife(Object sender, EventArgs e)
		{
			if (!this.started) {
				// Only the first start clears the exit flag. Later StartLife events leave it
				// unchanged.
				this.exitFlag = false;
				this.started = true;
			}
		}

		/// <summary>
		/// Handler for the graph death event.
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">The empty event arguments.</param>
		private void graph_Death(Object sender, EventArgs e)
		{
			if (this.ss.ExitCriteria == ExitCriteria.DEATH)
				this.Stop();
		}

		/// <summary>
		/// Handler for the flag changed event.
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">The flag changed event arguments.</param>
		private void graph_FlagChanged(Object sender, GraphFlagChangedEventArgs e)
		{
			if (!this.ss.NoUI) {
				CON.WL(String.Format(Resources.ConsoleCore_GraphFlagChanged, e.Name,
					Enum.GetName(typeof(TokenState), e.State)));
			}
			// Other flags are only printed; only the configured flag can end execution.
			if (!e.Name.Equals(this.ss.ExitFlagName))
				return;

			if (this.ss.ExitCriteria == ExitCriteria.FLAG_VALID && e.State == TokenState.Valid) {
				this.Stop();
				return;
			}
			if (this.ss.ExitCriteria == ExitCriteria.FLAG_INVALID && e.State == TokenState.Invalid) {
				this.Stop();
				return;
			}
			if (this.ss.ExitCriteria == ExitCriteria.FLAG_NOT_SET && e.State == TokenState.NotSet)
				this.Stop();
		}
		#endregion

		/// <summary>
		/// Stops program execution of DN and releases resources.
		/// </summary>
		private void Stop()
		{
			if (!ss.NoUI)
				CON.WL(Resources.Shutdown_Started);
			// On repeated calls (for example Death followed by the exit flag), the null graph
			// skips teardown. Messages are still written and the event is still set.
			try {
				if (this.graph != null) {
					// Activations are blocked and exitFlag is raised before disposal, so no node fires
					// during teardown and a later Run does not wait.
					this.graph.BlockActivations = true;
					this.exitFlag = true;
					this.graph.Dispose();
					this.runtime.Children.Remove(this.graph);
					this.graph = null;
				}

				if (!ss.NoUI) {
					CON.WL(Resources.Shutdown_Finished);
					CON.Footer();
				}
			} finally {
				// This releases the single WaitOne in Run, also when the teardown failed (Stop runs
				// inside a node's activation, which only traces the exception). Auto-reset lets
				// exactly one waiter through.
				this.exitEventHandle.Set();
			}
		}

		/// <summary>
		/// Starts Graph execution.
		/// </summary>
		public void Run()
		{
			// graph execution
			this.graph.BlockActivations = false;
			this.graph.ActivateNodes();

			// If Stop already ran during ActivateNodes, the flag skips the wait. The auto-reset
			// event would also stay set until this wait consumes it.
			if (!this.exitFlag)
				this.exitEventHandle.WaitOne();
		}
	}
}
