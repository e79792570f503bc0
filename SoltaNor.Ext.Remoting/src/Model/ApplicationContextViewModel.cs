using System;
using SoltaNor.Core;
using SoltaNor.Remoting;

namespace SoltaNor.Ext.Remoting.Model
{
    /// <summary>
    /// View model class that represents the current environment, i.e. SoltaNors, .NET and OS versions.
    /// </summary>
    public class ApplicationContextViewModel : ViewModelBase, IRemoteApplicationContext
    {
        /// <summary>
        /// Hold the REST URL fragment that addresses the application context.
        /// </summary>
        public const string URL_NAME = "appcontext";

        /// <summary>
        /// Set only by the constructor. Every member below forwards to this context without a null
        /// check, so a null context fails on first use rather than at construction.
        /// </summary>
        internal IApplicationContext InternalAppContext { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationContextViewModel"/> class.
        /// </summary>
        /// <param name="currentUser">The current user, represented as a administrative or a normal user.</param>
        /// <param name="appContext">The current application context.</param>
        internal ApplicationContextViewModel(ICurrentUser currentUser, IApplicationContext appContext)
            : base(currentUser)
        {
            InternalAppContext = appContext;
        }

        /// <summary>
        /// Gets the absolute path to this model.
        /// </summary>
        /// <value>The path.</value>
        public override string MyPath
        {
            // The fragment is written out here rather than taken from URL_NAME. Both read
            // "appcontext", so changing only one makes this path and the REST route disagree.
            get { return BasePath + "appcontext/"; }
        }

        /// <summary>
        /// Gets the SoltaNors version.
        /// </summary>
        /// <value>The SoltaNors version.</value>
        public string SoltaNorsVersion { get { return typeof(INode).Assembly.GetName().Version.ToString(); } }

        /// <summary>
        /// Gets the .NET version.
        /// </summary>
        /// <value>The .NET version.</value>
        public string CLRVersion { get { return Environment.Version.ToString(); } }

        /// <summary>
        /// Gets the OS version.
        /// </summary>
        /// <value>The OS version.</value>
        public string OSVersion { get { return Environment.OSVersion.VersionString; } }

        /// <summary>
        /// Executes the given script in the current application context.
        /// </summary>
        /// <param name="script">The JavaScript code that is to be executed.</param>
        /// <returns>The result of the script execution.</returns>
        public string ExecuteScript(string script)
        {
            // The script text is passed on unchanged, and no disposal check is made first.
            return InternalAppContext.ExecuteScript(script);
        }
    }
}
