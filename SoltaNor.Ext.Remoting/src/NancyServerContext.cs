using System;
using System.IO;
using System.Linq;
using System.Reflection;
using SoltaNor.Core;
using SoltaNor.Remoting;
using Nancy;
using Nancy.Hosting.Self;
using SoltaNor.Ext.Remoting.Model;
using System.Collections.Concurrent;
using SoltaNor.Ext.Remoting.Properties;
using Nancy.Bootstrapper;

namespace SoltaNor.Ext.Remoting
{
    /// <summary>
    /// Represents the web server context of SoltaNors.
    /// </summary>
    public class NancyServerContext
    {
        /// <summary>
        /// Gets the current instance of the server context.
        /// </summary>
        /// <value>
        /// The current server context.
        /// </value>
        public static NancyServerContext Instance { get; private set; }

        /// <summary>
        /// Indicates if the single instance of the server context is already initialized.
        /// </summary>
        /// <value>
        /// <c>true</c> if the single instance of the server context is already initialized.
        /// otherwise, <c>false</c>.
        /// </value>
        public static bool IsInstanceInitialized { get { return Instance != null; } }

        /// <summary>
        /// Initializes the single instance of the server context.
        /// </summary>
        /// <param name="appContext">The runtime environment for this execution of SoltaNors.</param>
        /// <param name="runtime">The runtime engine that is to be exposed via remoting.</param>
        /// <exception cref="System.InvalidOperationException">
        /// The instance is already initilaized.
        /// </exception>
        public static void InitializeInstance(IApplicationContext appContext, IRuntime runtime)
        {
            if (Instance != null)
                throw new InvalidOperationException(Resources.NancyServerContext_InitializeInstance_AllreadyInitialized);
            Instance = new NancyServerContext(appContext, runtime);
        }

        /// <summary>
        /// Gets the favico.ico page.
        /// </summary>
        /// <returns>The content of the page as a byte[] object.</returns>
        internal static byte[] GetFavIcon()
        {
            Type t = typeof(NancyServerContext);
            using (System.IO.Stream stream = t.Assembly.GetManifestResourceStream(t, "favicon.ico"))
            {
                byte[] Buffer = new byte[stream.Length];
                stream.Read(Buffer, 0, (int)stream.Length);
                return Buffer;
            }
        }

        /// <summary>
        /// Holds the SoltaNors remoting configuration.
        /// </summary>
        public RemoteConfiguration Configuration { get; private set; }

        /// <summary>
        /// The runtime environment this execution of SoltaNors.
        /// </summary>
        /// <value>The runtime environment.</value>
        internal IApplicationContext AppContext { get; private set; }

        /// <summary>
        /// Create a view model object representing the application context.
        /// </summary>
        /// <param name="currentUser">The current user context.</param>
        /// <returns>A view model object.</returns>
        public ApplicationContextViewModel CreateAppContextView(ICurrentUser currentUser)
        {
            return new ApplicationContextViewModel(currentUser, this.AppContext);
        }

        /// <summary>
        /// Holds the remotable instance of the runtime.
        /// </summary>
        /// <value>
        /// The runtime that is to be exposed via remoting.
        /// </value>
        internal IRuntime Runtime { get; private set; }

        /// <summary>
        /// Create a view model object representing the remote runtime.
        /// </summary>
        /// <param name="currentUser">The current user context.</param>
        /// <returns>A view model object.</returns>
        public RuntimeViewModel CreateRuntimeView(ICurrentUser currentUser)
        {
            return new RuntimeViewModel(currentUser, Runtime);
        }

        /// <summary>
        /// Hold the admin identifier, technically something which can be used to create an admit that has admin privileges.
        /// </summary>
        internal readonly Guid AdminGuid = System.Guid.NewGuid();

        /// <summary>
        /// Initializes a new instance of the <see cref="NancyServerContext"/> class.
        /// </summary>
        /// <param name="appContext">The runtime environment for this execution of SoltaNors.</param>
        /// <param name="runtime">The runtime engine that is to be exposed via remoting.</param>
        private NancyServerContext(IApplicationContext appContext, IRuntime runtime)
        {
            AppContext = appContext;
            Runtime = runtime;
            Configuration = new RemoteConfiguration();
        }

        /// <summary>
        /// Gets a value indicating whether the Nancy server is running.
        /// </summary>
        /// <value>
        /// <c>True</c> if Nancy server is running; otherwise, <c>False</c>.
        /// </value>
        public bool IsServerRunning
        {
            get { return host != null; }
        }

        /// <summary>
        /// The real base path the web server is located on.
        /// </summary>
        /// <remarks>
        /// This property is only set when calling <see cref="StartServer"/>,
        /// which actually sets it's real value, that might differ from the one in the
        /// application configuration.
        /// </remarks>
        public string ServerBasePath { get; private set; }

        /// <summary>
        /// The host of the Nancy framework interface.
        /// </summary>
        private NancyHost host;

        /// <summary>
        /// Starts the Nancy remoting server.
        /// </summary>
        /// <exception cref="InvalidOperationException">Server is already started.</exception>
        public void StartServer()
        {
            if (host != null)
                throw new InvalidOperationException(Resources.NancyServerContext_StartServer_AllreadyStarted);
            if (AppContext == null || Runtime == null)
                throw new InvalidOperationException(Resources.NancyServerContext_StartServer_NotInitialized);

            ServerBasePath = BasePathHelper.GetBasePath(Configuration);

            host = new NancyHost(new Bootstrapper(Configuration), new[] { new Uri(String.Format("{0}://{1}:{2}{3}", "http", Configuration.HostName, Configuration.Port, ServerBasePath)) });
            try
            {
                host.Start();
                CoreTrace.Info(100301, Resources.NancyServerContext_ServerStarted);
            }
            catch (Exception e)
            {
                CoreTrace.Error(100302, Resources.NancyServerContext_FailedStartingServer, e);
                host = null;
            }
        }

        /// <summary>
        /// Stops the Nance remoting server.
        /// </summary>
        /// <exception cref="InvalidOperationException">Server has not yet been started.</exception>
        public void StopServer()
        {
            if (host == null)
                throw new InvalidOperationException(Resources.NancyServerContext_StopServer_NotStarted);
            host.Stop();
            host = null;
            CoreTrace.Info(100303, Resources.NancyServerContext_ServerStopped);
        }
    }
}
