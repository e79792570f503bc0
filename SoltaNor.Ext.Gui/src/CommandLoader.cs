/*
 * Discovers GUI extension commands from the *.gui.xml files in the gui folder under the configured
 * system path, validates each file against an embedded schema, and turns every valid Command
 * element into a ContextCommand whose context type comes from its context attribute. Actions and
 * conditions are wired either to a public static CLR method found by reflection or to a script
 * file or library function run through the shell processor. Initialize must run first: it fills
 * the command list, sorts it by caption and then loads every script library the commands
 * referenced. Callers then query commands and groups by context type.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using SoltaNor.Core;
using SoltaNor.Ext.Gui.Properties;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Globalization;

namespace SoltaNor.Ext.Gui
{
    public class CommandLoader<TAppCore>
    {
        /// <summary>
        /// Commands built by Initialize, kept sorted by caption once loading finishes.
        /// </summary>
        private readonly List<CommandBase> commands = new List<CommandBase>();
        /// <summary>
        /// Script libraries referenced by function-based handlers, each path once; loaded only
        /// after all files are parsed.
        /// </summary>
        private readonly List<string> libPaths = new List<string>();
        private string searchPath;
        private IConfiguration configuration;
        private IShellProcessor<TAppCore> shellProcessor;

        private static XmlSchemaSet Schemas { get; set; }

        private static IXmlNamespaceResolver NsResolver { get; set; }

        /// <summary>
        /// Runs once per closed generic type, since each CommandLoader&lt;TAppCore&gt; has its own
        /// static fields: compiles the embedded schema and maps the gui prefix that every XPath
        /// query below relies on.
        /// </summary>
        static CommandLoader()
        {
            var schemaReader = new StringReader(Resources.SchemaScriptCommand);
            Schemas = new XmlSchemaSet();
            Schemas.Add(XmlSchema.Read(schemaReader, null));
            Schemas.Compile();
            var nt = new NameTable();
            var nsManager = new XmlNamespaceManager(nt);
            nsManager.AddNamespace("gui", "http://soltanors.torriren.de/GuiExtension");
            NsResolver = nsManager;
        }

        private static XPathNavigator SelectSingle(XPathNavigator nav, string xpath)
        {
            return nav.SelectSingleNode(xpath, NsResolver);
        }

        /// <summary>
        /// Returns the trimmed text of the first match, or null when nothing matches, so callers
        /// can tell a missing attribute from an empty one.
        /// </summary>
        private static string SelectSingleString(XPathNavigator nav, string xpath)
        {
            var node = SelectSingle(nav, xpath);
            if (node == null) return null;
            return node.Value.Trim();
        }

        private static bool Exists(XPathNavigator nav, string xpath)
        {
            var node = SelectSingle(nav, xpath);
            return node != null;
        }

        /// <summary>
        /// Yields matches lazily as the caller iterates.
        /// </summary>
        private static IEnumerable<XPathNavigator> Select(XPathNavigator nav, string xpath)
        {
            var it = nav.Select(xpath, NsResolver);
            while (it.MoveNext()) yield return it.Current;
        }

        /// <summary>
        /// config must not be null; processor may be null, in which case script handlers are not
        /// built and commands whose action needs a script are dropped. A missing gui folder ends
        /// discovery with no commands.
        /// </summary>
        public void Initialize(IConfiguration config, IShellProcessor<TAppCore> processor)
        {
            if (config == null) throw new ArgumentNullException("config");
            this.configuration = config;
            this.shellProcessor = processor;
            searchPath = Path.Combine(config.SystemPath, "gui");

            CoreTrace.Verbose(100101, Resources.CommandLoader_StartExtensionDiscovery, searchPath);
            if (!Directory.Exists(searchPath))
            {
                CoreTrace.Verbose(100102, Resources.CommandLoader_NoExtensionsDiscovered);
                return;
            }

            foreach (var file in Directory.GetFiles(searchPath, "*.gui.xml"))
            {
                LoadGuiExtensionFile(file);
            }

            // Orders by caption using the current UI culture; a null caption sorts before any
            // text. GetContextCommands returns commands in this order.
            commands.Sort(
                (CommandBase c1, CommandBase c2) => 
                string.Compare(
                    c1.Caption, c2.Caption, CultureInfo.CurrentUICulture, CompareOptions.None));

            CoreTrace.VerboseF(100103, Resources.CommandLoader_ExtensionsDiscovered,
                commands.Count);

            // Libraries are loaded only after every file is parsed, because building a handler
            // only records the library path. The list stays empty when processor is null, since
            // BuildScriptHandler returns before adding to it.
            if (libPaths.Count > 0)
            {
                foreach (var lib in libPaths)
                {
                    processor.LoadLibrary(lib);
                }
                CoreTrace.VerboseF(100104, Resources.CommandLoader_ScriptLibrariesForExtensionsLoaded,
                    libPaths.Count);
            }
        }

        /// <summary>
        /// Builds the XPathDocument through a validating reader, which reads the whole file, so
        /// every validation event has fired before the flag is checked. Any schema error drops the
        /// whole file; malformed XML throws an XmlException that is not caught here.
        /// </summary>
        private void LoadGuiExtensionFile(string file)
        {
            var validationError = false;
            var reader = new StreamReader(file);
            var readerSettings = new XmlReaderSettings
            {
                CloseInput = true,
                Schemas = Schemas,
                ValidationType = ValidationType.Schema,
                ValidationFlags = XmlSchemaValidationFlags.AllowXmlAttributes
            };
            readerSettings.ValidationEventHandler += (o, e) => ValidationHandler(e, ref validationError);
            var xReader = XmlReader.Create(reader, readerSettings);
            var document = new XPathDocument(xReader);
            var nav = document.CreateNavigator();
            if (validationError) return;

            // Matches Command elements at any depth.
            foreach (var cmdNav in Select(nav, "//gui:Command"))
            {
                LoadCommand(cmdNav);
            }
        }

        /// <summary>
        /// The context attribute must equal one of six type names exactly; any other or missing
        /// value skips the command without a trace.
        /// </summary>
        private void LoadCommand(XPathNavigator cmdNav)
        {
            var context = SelectSingleString(cmdNav, "@context");
            CommandBase cmd = null;
            switch (context)
            {
                case "SoltaNor.Core.IRuntime": cmd = BuildCommand<IRuntime>(cmdNav); break;
                case "SoltaNor.Core.IGraph": cmd = BuildCommand<IGraph>(cmdNav); break;
                case "SoltaNor.Core.INode": cmd = BuildCommand<INode>(cmdNav); break;
                case "SoltaNor.Core.IPort": cmd = BuildCommand<IPort>(cmdNav); break;
                case "SoltaNor.Core.InPort": cmd = BuildCommand<InPort>(cmdNav); break;
                case "SoltaNor.Core.OutPort": cmd = BuildCommand<OutPort>(cmdNav); break;
            }
            if (cmd != null) commands.Add(cmd);
        }

        /// <summary>
        /// A command is kept only if its action handler builds. A missing or failed condition
        /// leaves Enabled to ConditionDefault, which is true unless the condition's default
        /// attribute says otherwise. Example: a working action plus a Condition with
        /// default="false" whose CLR type is not found yields a command that is always disabled.
        /// </summary>
        private ContextCommand<TAppCore, T> BuildCommand<T>(XPathNavigator cmdNav)
        {
            var cmd = new ContextCommand<TAppCore, T>();

            cmd.Caption = SelectSingleString(cmdNav, "@caption");
            cmd.Group = SelectSingleString(cmdNav, "@group");
            cmd.Description = SelectSingleString(cmdNav, "gui:Description");
            cmd.Icon = GetIcon(SelectSingleString(cmdNav, "gui:IconFile"));

            var condNav = SelectSingle(cmdNav, "gui:Condition");
            if (condNav != null)
            {
                var defaultNav = SelectSingle(condNav, "@default");
                if (defaultNav != null) cmd.ConditionDefault = defaultNav.ValueAsBoolean;
                cmd.SetCondition(BuildConditionHandler<T>(condNav));
            }

            var actionNav = SelectSingle(cmdNav, "gui:Action");
            var actionHandler = actionNav != null ? BuildActionHandler<T>(actionNav) : null;
            if (actionHandler == null) return null;
            cmd.SetAction(actionHandler);
            return cmd;
        }

        private ConditionHandler<TAppCore, T> BuildConditionHandler<T>(XPathNavigator condNav)
        {
            // Clr is checked before Script, so an element with both uses the CLR handler. The cast
            // holds because condition=true makes the builders return a ConditionHandler, and a
            // null result stays null.
            if (Exists(condNav, "gui:Clr")) return (ConditionHandler<TAppCore, T>)BuildClrHandler<T>(condNav, true);
            if (Exists(condNav, "gui:Script")) return (ConditionHandler<TAppCore, T>)BuildScriptHandler<T>(condNav, true);
            return null;
        }

        private ActionHandler<TAppCore, T> BuildActionHandler<T>(XPathNavigator actionNav)
        {
            if (Exists(actionNav, "gui:Clr")) return (ActionHandler<TAppCore, T>)BuildClrHandler<T>(actionNav, false);
            if (Exists(actionNav, "gui:Script")) return (ActionHandler<TAppCore, T>)BuildScriptHandler<T>(actionNav, false);
            return null;
        }

        /// <summary>
        /// A File element wins over a Function element. Relative file and library paths resolve
        /// against the configured scripts path. A file handler passes the script path as the
        /// command; a function handler passes the function name and relies on its library being
        /// loaded later by Initialize.
        /// </summary>
        private Delegate BuildScriptHandler<T>(XPathNavigator nav, bool condition)
        {
            if (shellProcessor == null) return null;
            if (Exists(nav, "gui:Script/gui:File"))
            {
                var file = SelectSingleString(nav, "gui:Script/gui:File");
                if (!Path.IsPathRooted(file)) file = Path.Combine(configuration.ScriptsPath, file);
                // Existence is checked once at load time; the delegate captures the path and uses
                // it on every call.
                if (File.Exists(file))
                {
                    if (condition)
                    {
                        ConditionHandler<TAppCore, T> evalFunc = (appCore, ctx, res) => this.shellProcessor.CheckCondition<T>(file, appCore, ctx, res);
                        return evalFunc;
                    }
                    else
                    {
                        ActionHandler<TAppCore, T> execFunc = (appCore, ctx) => this.shellProcessor.Execute<T>(file, appCore, ctx);
                        return execFunc;
                    }
                }
                CoreTrace.WarningF(100105, Resources.CommandLoader_ExtensionsScriptNotFound, file);
                return null;
            }
            else if (Exists(nav, "gui:Script/gui:Function"))
            {
                var lib = SelectSingleString(nav, "gui:Script/gui:Library");
                if (lib != null)
                {
                    if (!Path.IsPathRooted(lib)) lib = Path.Combine(configuration.ScriptsPath, lib);
                    // Adds each library path once, compared as exact strings.
                    if (!libPaths.Contains(lib)) libPaths.Add(lib);
                }

                var function = SelectSingleString(nav, "gui:Script/gui:Function");
                if (!string.IsNullOrEmpty(function))
                {
                    if (condition)
                    {
                        ConditionHandler<TAppCore, T> evalFunc = (appCore, ctx, res) => this.shellProcessor.CheckCondition<T>(function, appCore, ctx, res);
                        return evalFunc;
                    }
                    else
                    {
                        ActionHandler<TAppCore, T> execFunc = (appCore, ctx) => shellProcessor.Execute(function, appCore, ctx);
                        return execFunc;
                    }
                }
                CoreTrace.Warning(100106, Resources.CommandLoader_EmptyFunctionDescriptionInExtension);
                return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Type.GetType needs an assembly-qualified name unless the type lives in this assembly or
        /// mscorlib. The method must be public static with exactly the delegate's parameter types;
        /// its return value is discarded, and exceptions it throws reach the caller wrapped in
        /// TargetInvocationException.
        /// </summary>
        private static Delegate BuildClrHandler<T>(XPathNavigator nav, bool condition)
        {
            var typeName = SelectSingleString(nav, "gui:Clr/gui:Type");
            var methodName = SelectSingleString(nav, "gui:Clr/gui:StaticMethod");
            if (typeName != null && methodName != null)
            {
                var type = Type.GetType(typeName);
                if (type != null)
                {
                    MethodInfo mi;
                    if (condition)
                    {
                        mi = type.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public, null, 
                            new Type[] { typeof(TAppCore), typeof(T), typeof(ConditionResult) }, null);
                        if (mi != null)
                        {
                            ConditionHandler<TAppCore, T> evalFunc =
                                (TAppCore appCore, T ctx, ConditionResult res) =>
                                    mi.Invoke(null, new object[] { appCore, ctx, res });
                            return evalFunc;
                        }
                    }
                    else
                    {
                        mi = type.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public, null,
                            new Type[] { typeof(TAppCore), typeof(T) }, null);
                        if (mi != null)
                        {
                            ActionHandler<TAppCore, T> execFunc =
                                (TAppCore appCore, T ctx) =>
                                    mi.Invoke(null, new object[] { appCore, ctx });
                            return execFunc;
                        }
                    }

                    CoreTrace.WarningF(100107, Resources.CommandLoader_StaticMethodForExtensionNotFound, methodName);
                    return null;
                }
                CoreTrace.WarningF(100108, Resources.CommandLoader_TypeForExtensionNotFound, typeName);
                return null;
            }
            CoreTrace.Warning(100109, Resources.CommandLoader_EmptyMethodDescriptonInExtension);
            return null;
        }

        private Icon GetIcon(string iconFile)
        {
            if (iconFile == null) return null;
            // Relative icon paths resolve against the gui folder, not the scripts path. Any load
            // failure is logged and yields no icon rather than dropping the command.
            if (!Path.IsPathRooted(iconFile)) iconFile = Path.Combine(searchPath, iconFile);
            try
            {
                return new Icon(iconFile);
            }
            catch (Exception ex)
            {
                CoreTrace.Warning(100110, 
                    string.Format(Resources.CommandLoader_ErrorWhileLoadingExtensionIcon, iconFile), ex);
                return null;
            }
        }

        /// <summary>
        /// Only Error severity marks the file invalid; warnings are logged and the file is still
        /// loaded.
        /// </summary>
        private static void ValidationHandler(ValidationEventArgs e, ref bool errorFlag)
        {
            if (e.Severity == XmlSeverityType.Error)
            {
                CoreTrace.Error(100111, string.Format(Resources.CommandLoader_ExtensionValidationError, 
                    e.Message), e.Exception);
                errorFlag = true;
            }
            else
            {
                CoreTrace.Warning(100112, string.Format(Resources.CommandLoader_ExtensionValidationWarning,
                    e.Message), e.Exception);
            }
        }

        /// <summary>
        /// Exact generic match: a command built for InPort is not returned when asking for IPort.
        /// Group is compared by equality, so null asks for ungrouped commands.
        /// </summary>
        public IEnumerable<ContextCommand<TAppCore, TContext>> GetContextCommands<TContext>(string group)
        {
            foreach (var cmd in commands)
            {
                if (cmd is ContextCommand<TAppCore, TContext> && cmd.Group == group)
                {
                    yield return (ContextCommand<TAppCore, TContext>)cmd;
                }
            }
        }

        /// <summary>
        /// Returns distinct group names for that context, including null if some command has no
        /// group, sorted in current-culture order with null first.
        /// </summary>
        public IEnumerable<string> GetContextCommandGroups<TContext>()
        {
            var groups = new List<string>();
            foreach (var cmd in commands)
            {
                if (cmd is ContextCommand<TAppCore, TContext> && !groups.Contains(cmd.Group))
                {
                    groups.Add(cmd.Group);
                }
            }
            groups.Sort();
            return groups;
        }

    }
}
