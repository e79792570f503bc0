using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;

namespace SoltaNor.WinApp
{
    /// <summary>
    /// Settings that are relevant for the startup
    /// </summary>
    class StartupSettings
    {
        public const string ENV_VAR_BASEPATH = "DN_BASE_PATH";
        public const string ENV_VAR_USERPATH = "DN_USER_PATH";

        readonly System.Collections.Generic.List<string> addLibPaths = new System.Collections.Generic.List<string>();
        readonly System.Collections.Generic.List<string> addLibs = new System.Collections.Generic.List<string>();

        string systemPath;
        string workspacePath;
        bool noSystemLibs = false;
        bool noUserLibs = false;
        bool splashForm = true;
        string startupFile;
        bool startupHelp = false;
        bool startupTest = false;
        bool log;
        string localizationOverride = null;
        bool controlHosted = false;
        bool useShell;
        bool loadServer;
        bool runServer;

        /// <summary>
        /// Initialize the settings from a commandline
        /// </summary>
        /// <param name="args"></param>
        internal StartupSettings(string[] args)
        {
            // Precedence is defaults, then environment variables, then the command line, because
            // later assignments overwrite earlier ones.
            systemPath = Application.StartupPath;
            string envSystemPath = Environment.GetEnvironmentVariable(ENV_VAR_BASEPATH);
            // Only an unset variable keeps the default. A variable set to an empty string still
            // replaces the path.
            if (envSystemPath != null)
                systemPath = envSystemPath;

            workspacePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SoltaNors");
            string envUserPath = Environment.GetEnvironmentVariable(ENV_VAR_USERPATH);
            if (envUserPath != null)
                workspacePath = envUserPath;

            // The do-while reads args[0] before its condition is checked, so an empty array has to
            // return here.
            if (args.Length == 0) return;

            int oldPos;
            int pos = 0;
            // Every path through Parse moves pos forward. An option that needs a value but comes
            // last returns args.Length, so the length check ends the loop.
            do
            {
                oldPos = pos;
                pos = Parse(args, pos);
            }
            while (pos > oldPos && pos < args.Length);
        }

        /// <summary>
        /// Returns the index of the next argument to read.
        /// </summary>
        int Parse(string[] args, int pos)
        {
            switch (args[pos])
            {
                case "-sp":
                case "--systempath":
                    pos++;
                    if (args.Length > pos)
                    {
                        // Repeating an option with a single value keeps only the last value. -lp
                        // and -lib accumulate instead.
                        systemPath = args[pos];
                        return ++pos;
                    }
                    break;
                case "-wsp":
                case "--workspacepath":
                    pos++;
                    if (args.Length > pos) 
                    {
                        workspacePath = args[pos];
                        return ++pos;
                    }
                    break;
                // Options are applied left to right, so a later -wsp restores a workspace path and
                // an earlier one is discarded. WorkspacePath is null after this option.
                case "-nows":
                case "--noworkspace":
                    workspacePath = null;
                    return ++pos;
                case "-lp":
                case "--addlibpath":
                    pos++;
                    if (args.Length > pos) 
                    {
                        addLibPaths.Add(args[pos]);
                        return ++pos;
                    }
                    break;
                case "-lib":
                case "--addlib":
                    pos++;
                    if (args.Length > pos) 
                    {
                        addLibs.Add(args[pos]);
                        return ++pos;
                    }
                    break;
                case "-nosl":
                case "--nosyslibs":
                    noSystemLibs = true;
                    return ++pos;
                case "-nowsl":
                case "--noworkspacelibs":
                    noUserLibs = true;
                    return ++pos;
                case "-h":
                case "--help":
                    startupHelp = true;
                    return ++pos;
                case "-t":
                case "--test":
                    startupTest = true;
                    return ++pos;
                case "-ns":
                case "--nosplash":
                    splashForm = false;
                    return ++pos;
                case "-l":
                case "--locale":
                    pos++;
                    if (args.Length > pos)
                    {
                        localizationOverride = args[pos];
                        return ++pos;
                    }
                    break;
                case "-log":
                    log = true;
                    return ++pos;
                case "-sh":
                case "--shell":
                    useShell = true;
                    return ++pos;
                case "-svr":
                case "--loadserver":
                    loadServer = true;
                    return ++pos;
                case "-rsvr":
                case "--runserver":
                    // Running the server requires it to be loaded, so both flags are set together.
                    loadServer = runServer = true;
                    return ++pos;
                default:
                    // Only the last argument is taken as the startup file. Unknown arguments in
                    // other positions are skipped. For "x y.dn", startupFile is "y.dn". A trailing
                    // recognised option such as "-h" is not treated as a file, because its case
                    // matches first.
                    if (pos == args.Length - 1)
                    {
                        startupFile = args[pos];
                    }
                    return ++pos;
            }
            // pos was already incremented past the option, so it equals args.Length here and the
            // value is ignored.
            return pos;
        }

        #region Properties

        /// <summary>
        /// System path of DyNo
        /// </summary>
        public string SystemPath
        {
            get { return systemPath; }
        }

        /// <summary>
        /// Workspace path of DyNo
        /// </summary>
        public string WorkspacePath
        {
            get { return workspacePath; }
        }

        /// <summary>
        /// Paths where to search for DyNo root libraries additional to the workspace and sys-defined paths
        /// </summary>
        public string[] AdditionalLibPaths
        {
            // Each get returns a new array, so callers cannot change the stored list.
            get { return addLibPaths.ToArray(); }
        }

        /// <summary>
        /// DyNo root libraries additional to the root libraries
        /// </summary>
        public string[] AdditionalLibs
        {
            get { return addLibs.ToArray(); }
        }

        /// <summary>
        /// Exclude libraries from the system path
        /// </summary>
        public bool NoSystemLibs
        {
            get { return noSystemLibs; }
        }

        /// <summary>
        /// Exclude libraries from the user path
        /// </summary>
        public bool NoUserLibs
        {
            get { return noUserLibs; }
        }

        /// <summary>
        /// Show the loading icon on start
        /// </summary>
        public bool ShowSplashForm
        {
            get { return splashForm; }
        }

        /// <summary>
        /// Show start help
        /// </summary>
        public bool StartupHelp
        {
            get { return startupHelp; }
        }

        /// <summary>
        /// Run tests on start
        /// </summary>
        public bool StartupTest
        {
            get { return startupTest; }
        }

        /// <summary>
        /// Startup file path
        /// </summary>
        public string StartupFile
        {
            get { return startupFile; }
        }

        /// <summary>
        /// Whether to start with trace log and unhandled exception window logging
        /// </summary>
        public bool Log
        {
            get { return log; }
        }

        /// <summary>
        /// Locale override string
        /// </summary>
        public string LocalizationOverride
        {
            get { return localizationOverride; }
        }

        /// <summary>
        /// Whether DyNo is run by another process, e.g. as a control, and that process is responsible for disposing DyNo.
        /// </summary>
        public bool ControlHosted
        {
            get { return controlHosted; }
        }

        /// <summary>
        /// Whether to load the shell immediately
        /// </summary>
        public bool UseShell
        {
            get { return useShell; }
        }

        /// <summary>
        /// Whether to load the server immediately
        /// </summary>
        public bool LoadServer
        {
            get { return loadServer; }
        }

        /// <summary>
        /// Whether to make the server available for .NET remoting
        /// <remarks>LoadServer must also be true</remarks>
        /// </summary>
        public bool RunServer
        {
            get { return runServer; }
        }
        #endregion

        /// <summary>
        /// Used when another process hosts the application. StartupFile, StartupHelp, StartupTest
        /// and LocalizationOverride keep their defaults of null or false. Neither environment
        /// variables nor Application.StartupPath are consulted, so a null systemPath stays null.
        /// </summary>
        public StartupSettings(string systemPath, string workspacePath, bool noSystemLibs, bool noUserLibs,
            bool log, bool useShell, bool loadServer, bool runServer,
            IEnumerable<string> additionalLibs, IEnumerable<string> additionalLibPaths)
        {
            this.systemPath = systemPath;
            this.workspacePath = workspacePath;
            this.noSystemLibs = noSystemLibs;
            this.noUserLibs = noUserLibs;
            this.log = log;
            this.useShell = useShell;
            this.loadServer = loadServer;
            // runServer is stored as given, even when loadServer is false.
            this.runServer = runServer;

            // Null library sequences leave the lists empty rather than failing in AddRange.
            if (additionalLibs != null)
                this.addLibs.AddRange(additionalLibs);
            if (additionalLibPaths != null)
                this.addLibPaths.AddRange(additionalLibPaths);

            // A hosted instance never shows the splash form and is marked hosted regardless of the
            // caller.
            this.splashForm = false;
            this.controlHosted = true;
        }
    }
}
