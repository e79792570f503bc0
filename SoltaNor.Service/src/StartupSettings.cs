/*
 * Builds the service's startup configuration from the command line and two environment variables.
 * The constructor first sets the system path to the assembly's folder and the workspace path to a
 * folder under the user's Personal folder, lets DN_SYSTEM and DN_WORKSPACE replace them, and then
 * calls Parse repeatedly. Each call consumes one option and its values and returns the index of
 * the next token. Parsing ends when a token is not consumed or the arguments run out, and that
 * unconsumed token becomes the startup file. Problems are collected rather than thrown, so callers
 * check HasParseError and ParseErrorMsg after construction, and ToString renders the resolved
 * values as labelled lines.
 */
using System;
using System.Collections.Generic;
using SoltaNor.Core;
using System.Text;
using System.Reflection;
using System.IO;
using SoltaNor.Service.Properties;

namespace SoltaNor.Service
{
    /// <summary>
    /// Reads all startup paramaters and all environment variables to configure starup.
    /// </summary>
    internal class StartupSettings
    {
        /// <summary>
        /// Both variables are read once in the constructor, before options are parsed, so a later
        /// -sp or -wsp option still overrides whatever they set.
        /// </summary>
        public const string ENV_VAR_SYSTEM_PATH = "DN_SYSTEM";              // eg. setenv("DN_SYSTEM",":somefolder");
        public const string ENV_VAR_WORKSPACE_PATH = "DN_WORKSPACE";        // eg. setenv("DN_WORKSPACE",":somefolder");
        #region fields

        /// <summary>
        /// Parse problems are appended here instead of being thrown, so parsing carries on past a
        /// bad option and the caller decides what to do.
        /// </summary>
        private readonly List<string> errors = new List<string>();

        // various UI settings
        private bool noUI = false;
        private bool helptext = false;
        private bool info = false;
        private bool showSettings = false;

        // localization override
        private string localizationOverride = null;

        // the dynamo graph file to be executed
        private readonly string startupFile;

        // library paths
        private string systemPath;
        private string workspacePath;

        /// <summary>
        /// Repeated -lp or -lib options accumulate in command-line order, and duplicates are kept.
        /// </summary>
        private readonly List<string> addLibPaths = new List<string>();
        private readonly List<string> addLibs = new List<string>();
        private bool noSystemLibs;
        private bool noWorkspaceLibs;

        // Dynamo exit criteria
        private ExitCriteria exitCriteria = ExitCriteria.DEATH;
        /// <summary>
        /// Assigned only when -eo parses one of the three FLAG_ criteria; under the default DEATH
        /// it stays null.
        /// </summary>
        private string exitFlagName = null;

        // error reporting
        private bool logError = true;
        /// <summary>
        /// Error, warning and info output start enabled and are switched off by --noERROR,
        /// --noWARNING and --noINFO; verbose starts disabled and only --VERBOSE turns it on.
        /// </summary>
        private bool logWarning = true;
        private bool logInfo = true;
        private bool logVerbose;

        // multi threading
        private bool multiThreading = true;
        /// <summary>
        /// Gives at least two threads: a one-core machine gets 2 and an eight-core machine gets 8.
        /// The -tp option replaces this with whatever integer it parses.
        /// </summary>
        private int threadCount = Math.Max(2, Environment.ProcessorCount);

        // superinput
        private readonly Dictionary<string, string> superInput = new Dictionary<string, string>();
        #endregion

        #region properties

        /// <summary>
        /// Becomes true as soon as any option reported an error, even if every other option parsed
        /// fine.
        /// </summary>
        public bool HasParseError { get { return errors.Count > 0; } }

        /// <summary>
        /// Puts a line break after each collected message, in the order they were found; the result
        /// is empty when there were no errors.
        /// </summary>
        public string ParseErrorMsg
        {
            get
            {
                var msg = new StringBuilder();

                foreach (string str in errors)
                {
                    msg.AppendLine(str);
                }
                return msg.ToString();
            }
        }

        public bool NoUI { get { return noUI; } }

        public bool HelpText { get { return helptext; } }

        public bool Info { get { return info; } }

        public bool ShowSettings { get { return showSettings; } }

        public string LocalizationOverride { get { return localizationOverride; } }

        public string StartupFile { get { return startupFile; } }
        public string SystemPath { get { return systemPath; } }
        public string WorkspacePath { get { return workspacePath; } }
        /// <summary>
        /// ToArray hands out a new array on each call, so callers cannot change the stored list
        /// through it.
        /// </summary>
        public string[] AdditionalLibPaths { get { return addLibPaths.ToArray(); } }

        public string[] AdditionalLibs { get { return addLibs.ToArray(); } }

        public bool NoSystemLibs { get { return noSystemLibs; } }
        public bool NoWorkspaceLibs { get { return noWorkspaceLibs; } }
        public ExitCriteria ExitCriteria { get { return exitCriteria; } }

        public string ExitFlagName { get { return exitFlagName; } }

        public bool LogError { get { return logError; } }

        public bool LogWarning { get { return logWarning; } }

        public bool LogInfo { get { return logInfo; } }

        public bool LogVerbose { get { return logVerbose; } }

        public bool UseMultiThreading { get { return multiThreading; } }

        public int ThreadCount { get { return threadCount; } }

        /// <summary>
        /// Returns the dictionary itself rather than a copy, so a caller's changes also show up in
        /// ToString.
        /// </summary>
        public Dictionary<string, string> SuperInputs { get { return superInput; } }
        #endregion

        /// <summary>
        /// Constructs a settings object by loading command line arguments
        /// </summary>
        public StartupSettings()
        {
            var settings = DefaultConfiguration.GetCommandLineArguments();


            // default lib path
            var codeBase = new Uri(Assembly.GetExecutingAssembly().CodeBase);
            // CodeBase is a URI, so Uri.LocalPath turns it into a file system path before the
            // directory is taken.
            systemPath = Path.GetDirectoryName(codeBase.LocalPath);
            var sp = Environment.GetEnvironmentVariable(ENV_VAR_SYSTEM_PATH);
            if (sp != null)
            {
                systemPath = sp;
            }

            // default resource location
            workspacePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SoltaNors");
            var rp = Environment.GetEnvironmentVariable(ENV_VAR_WORKSPACE_PATH);
            if (rp != null)
            {
                workspacePath = rp;
            }

            // parse commandline parameters
            if (settings.Length == 0)
                return;

            // Parse returns the index of the next unread token. The loop stops when a call makes
            // no progress or every token is used. For "-noui a.dyn", next becomes 1, then Parse(1)
            // returns 1 again, so the loop stops with next pointing at a.dyn.
            var next = 0;
            var lastNext = 0;
            do
            {
                lastNext = next;
                next = Parse(settings, next);
            } while (next > lastNext && next < settings.Length);

            // assume the parameter where parsing stopped is the filename
            if (next < settings.Length)
            {
                // Only this one token is taken, and nothing after it is parsed; in "a.dyn -noui"
                // the -noui is ignored. When the loop ran out of tokens, startupFile stays null.
                startupFile = settings[next];
                // Trim removes every quote, space, tab and newline character at both ends, so "'my
                // file.dyn'" becomes my file.dyn.
                startupFile = startupFile.Trim("'\" \t\n\r".ToCharArray());

                //special 'named' workspace
                if (startupFile.StartsWith("@"))
                {
                    // This uses workspacePath as it stands after parsing, so -wsp also moves named
                    // projects. For example "@demo" becomes "<workspace>/projects/demo".
                    startupFile = Path.Combine(workspacePath, "projects", startupFile.Substring(1));
                }
            }
        }

        /// <summary>
        /// Records the message without stopping; each case in Parse then chooses which index to
        /// return.
        /// </summary>
        private void Error(string msg)
        {
            errors.Add(msg);
        }

        /// <summary>
        /// Consumes the option at pos plus any values it needs and returns the index of the first
        /// unconsumed token. Returning pos unchanged means the token is not an option, which ends
        /// the constructor's loop. For a value option with no value left, pos has already moved to
        /// args.Length, so the returned index also ends the loop.
        /// </summary>
        private int Parse(string[] args, int pos)
        {
            switch (args[pos])
            {
                case "-noui":
                    noUI = true;
                    return pos + 1;
                case "--help":
                case "-h":
                case "-?":
                    helptext = true;
                    return pos + 1;
                case "-i":
                case "--info":
                    info = true;
                    return pos + 1;
                case "-ss":
                case "--showsettings":
                    showSettings = true;
                    return pos + 1;
                case "-l":
                case "--locale":
                    // The value is the following token. If there is none, pos now equals
                    // args.Length and the break below returns it, so parsing ends after the error
                    // is recorded.
                    pos++;
                    if (args.Length > pos)
                    {
                        localizationOverride = args[pos];
                        return pos + 1;
                    }
                    Error(Resources.ERR_locale_1);
                    break;
                case "-sp":
                case "--systempath":
                    pos++;
                    if (args.Length > pos)
                    {
                        systemPath = args[pos];
                        return pos + 1;
                    }
                    Error(Resources.ERR_systempath_1);
                    break;
                case "-wsp":
                case "--workspacepath":
                    pos++;
                    if (args.Length > pos)
                    {
                        workspacePath = args[pos];
                        return pos + 1;
                    }
                    Error(Resources.ERR_workspacepath_1);
                    break;
                case "-lp":
                case "--addlibpath":
                    pos++;
                    if (args.Length > pos)
                    {
                        addLibPaths.Add(args[pos]);
                        return pos + 1;
                    }
                    Error(Resources.ERR_addlibpath_1);
                    break;
                case "-lib":
                case "--addlib":
                    pos++;
                    if (args.Length > pos)
                    {
                        addLibs.Add(args[pos]);
                        return pos + 1;
                    }
                    Error(Resources.ERR_addlib_1);
                    break;
                case "-nosl":
                case "--nosystemlibs":
                    noSystemLibs = true;
                    return pos + 1;
                case "-nowsl":
                case "--noworkspacelibs":
                    noWorkspaceLibs = true;
                    return pos + 1;
                case "--noERROR":
                    logError = false;
                    return pos + 1;
                case "--noWARNING":
                    logWarning = false;
                    return pos + 1;
                case "--noINFO":
                    logInfo = false;
                    return pos + 1;
                case "--VERBOSE":
                    logVerbose = true;
                    return pos + 1;
                case "-noMT":
                case "--nomultithreading":
                    multiThreading = false;
                    return pos + 1;
                case "-tp":
                case "--threadpool":
                    pos++;
                    if (args.Length > pos)
                    {
                        try
                        {
                            // On a non-numeric value this returns the index of that value instead
                            // of skipping it, so the loop parses that token next. For "-tp abc",
                            // abc is not an option, so it ends up as the startup file.
                            threadCount = Int32.Parse(args[pos]);
                            return pos + 1;
                        }
                        catch (FormatException)
                        {
                            Error(Resources.ERR_threadpool_1);
                            return pos;
                        }
                    }
                    Error(Resources.ERR_threadpool_1);
                    break;
                case "-in":
                case "--input":
                    pos++;
                    // Two more tokens are required, a name and then a value; "-in width 10" stores
                    // width = 10.
                    if (args.Length > (pos + 1))
                    {
                        string name = TrimFirstQuote(args[pos]); pos++;
                        string val = TrimFirstQuote(args[pos]);
                        if (name.Length > 0)
                        {
                            // When the same name is given twice, only the first occurrence is
                            // accepted.
                            if (!superInput.ContainsKey(name))
                                superInput.Add(name, val);
                            return pos + 1;
                        }
                    }
                    // Reached when fewer than two tokens follow or the name trims to empty. With
                    // "-in '' 5" the name is empty, and the returned index is the one after 5, so
                    // both tokens are skipped.
                    Error(Resources.ERR_input_1u2);
                    return pos + 1;
                case "-eo":
                case "--exiton":
                    pos++;
                    if (args.Length > pos)
                    {
                        string criteria = args[pos];
                        try
                        {
                            // Enum.Parse here is case-sensitive and matches the ExitCriteria
                            // names, such as FLAG_VALID. An unknown name throws ArgumentException,
                            // which is caught below.
                            exitCriteria = (ExitCriteria)Enum.Parse(typeof(ExitCriteria), criteria);

                            // Flag criteria take a flag name as the next token: "-eo FLAG_NOT_SET
                            // done" sets exitFlagName to done.
                            if (exitCriteria == ExitCriteria.FLAG_VALID || exitCriteria == ExitCriteria.FLAG_INVALID || exitCriteria == ExitCriteria.FLAG_NOT_SET)
                            {
                                pos++;
                                if (args.Length > pos)
                                {
                                    exitFlagName = TrimFirstQuote(args[pos]);
                                    return pos + 1;
                                }
                                else
                                {
                                    // The criterion just parsed stays set; pos now equals
                                    // args.Length, so parsing ends.
                                    Error(Resources.ERR_exiton_2);
                                    return pos;
                                }
                            }
                            else
                                return pos + 1;
                        }
                        catch (ArgumentException)
                        {
                            // The bad criterion token is skipped, and parsing continues with the
                            // token after it.
                            Error(Resources.ERR_exiton_1);
                            return pos + 1;
                        }
                    }
                    Error(Resources.ERR_exiton_1);
                    break;
                default:
                    // Unknown dash tokens are reported and skipped. Any other token is left
                    // unconsumed, so the constructor treats it as the startup file.
                    if (args[pos].StartsWith("-"))
                    {
                        Error(Resources.ERR_default + " '" + args[pos] + "'.");
                        return pos + 1;
                    }
                    break;
            }

            return pos;
        }

        /// <summary>
        /// Strips surrounding whitespace, then strips quotes only when the same quote character is
        /// at both ends. Trim removes every repeated quote at each end, so ''a'' becomes a and a
        /// lone ' becomes empty, while a value with mismatched quotes keeps them.
        /// </summary>
        private static String TrimFirstQuote(String value)
        {
            value = value.Trim();

            // Eliminate first level quotes, if any
            if (value.StartsWith("'") && value.EndsWith("'"))
            {
                value = value.Trim("'".ToCharArray());
            }
            else if (value.StartsWith("\"") && value.EndsWith("\""))
            {
                value = value.Trim("\"".ToCharArray());
            }

            return value;
        }



        /// <summary>
        /// Builds one labelled line per setting, with labels taken from Resources. Negative flags
        /// are inverted so every line reads as a "use" value; for example, -noui makes the UI line
        /// print False.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(Resources.StartupSettings_ToString_ShowHelp + ": ");
            sb.Append(helptext);
            sb.AppendLine();

            sb.Append(Resources.StartupSettings_ToString_ShowInfo + ": ");
            sb.Append(info);
            sb.AppendLine();

            sb.Append(Resources.StartupSettings_ToString_ShowUI + ": ");
            sb.Append(!noUI);
            sb.AppendLine();

            sb.Append(Resources.StartupSettings_ToString_ShowMessages + ": ");
            // Lists only the enabled levels, so with --noINFO and otherwise default settings it
            // prints "ERROR, WARNING".
            List<string> msgs = new List<string>();
            if (logError) msgs.Add("ERROR");
            if (logWarning) msgs.Add("WARNING");
            if (logInfo) msgs.Add("INFO");
            if (logVerbose) msgs.Add("VERBOSE");
            sb.Append(string.Join(", ", msgs.ToArray()));
            sb.AppendLine();

            sb.Append(Resources.StartupSettings_ToString_UseMultiThreading + ": ");
            sb.Append(multiThreading);
            sb.AppendLine();

            sb.Append(Resources.StartupSettings_ToString_ThreadPool + ": ");
            sb.Append(threadCount);
            sb.AppendLine();

            sb.Append(Resources.StartupSettings_ToString_ExitOn + ": ");
            sb.Append(Enum.GetName(typeof(ExitCriteria), exitCriteria));
            sb.AppendLine();

            // The flag name line appears only for the criteria that read one, which matches the
            // check in Parse.
            if (exitCriteria == ExitCriteria.FLAG_VALID || exitCriteria == ExitCriteria.FLAG_INVALID || exitCriteria == ExitCriteria.FLAG_NOT_SET)
            {
                sb.Append(Resources.StartupSettings_ToString_ExitFlagName + ": ");
                sb.Append(exitFlagName);
                sb.AppendLine();
            }

            sb.Append(Resources.StartupSettings_ToString_BasePath + ": ");
            sb.Append(systemPath);
            sb.AppendLine();

            sb.Append(Resources.StartupSettings_ToString_WorkspacePath + ": ");
            sb.Append(workspacePath);
            sb.AppendLine();

            sb.Append(Resources.StartupSettings_ToString_ProgramFile + ": ");
            sb.Append(startupFile);
            sb.AppendLine();

            sb.Append(Resources.StartupSettings_ToString_UseSystemLibraries + ": ");
            sb.Append(!noSystemLibs);
            sb.AppendLine();

            sb.Append(Resources.StartupSettings_ToString_UseWorkspaceLibraries + ": ");
            sb.Append(!noWorkspaceLibs);
            sb.AppendLine();

            // Writes one line per additional path, in the order the options were given.
            foreach (var lib in addLibPaths)
            {
                sb.Append(Resources.StartupSettings_ToString_AdditionalLibPath + ": ");
                sb.Append(lib);
                sb.AppendLine();
            }

            foreach (var lib in addLibs)
            {
                sb.Append(Resources.StartupSettings_ToString_AdditionalLibrary + ": ");
                sb.Append(lib);
                sb.AppendLine();
            }

            foreach (var lib in superInput)
            {
                // The resource is used as a format string, with the input name and value as its
                // two arguments.
                sb.AppendLine(string.Format(Resources.StartupSettings_ToString_SuperInputValue, lib.Key, lib.Value));
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// -eo accepts these by their exact names. DEATH is the default and the only criterion that
    /// takes no flag name.
    /// </summary>
    enum ExitCriteria
    {
        DEATH, FLAG_NOT_SET, FLAG_INVALID, FLAG_VALID
    }
}
