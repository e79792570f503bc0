using System;
using System.Collections.Generic;
using System.Linq;
using SoltaNor.Core;
using System.Xml.Serialization;
using System.IO;
using System.Collections;
using System.Management.Automation;
using System.Windows.Forms;

namespace SoltaNor.Ext.Shell
{
    /// <summary>
    /// Provides a set of helper methods to work with data provided by the shell service.
    /// </summary>
    public static class ShellTools
    {
        /// <summary>
        /// Retrieves the single object of a specific type from the stream or null if no such object exists in this stream.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="stream">The input stream.</param>
        /// <returns>The single object of a specific type from the stream or null if no such object exists in this stream.</returns>
        public static T RetrieveSingleObject<T>(IEnumerable stream) where T : class
        {
            // A null stream yields null rather than throwing; so does a stream with no matching
            // item.
            if (stream == null) return null;
            foreach (object item in stream)
            {
                // Returns the first match, so with several matching items the later ones are
                // ignored; shell output often wraps values in PSObject, hence the second check on
                // the base object.
                if (item is T) return (T)item;
                if (item is PSObject)
                {
                    PSObject psObject = (PSObject)item;
                    if (psObject.BaseObject is T) return (T)psObject.BaseObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Retrieves all objects of a specific type from the stream.
        /// </summary>
        /// <typeparam name="T">The type of the objects.</typeparam>
        /// <param name="stream">The input stream.</param>
        /// <returns>An enumeration of all objects of a specific type from the stream.</returns>
        public static IEnumerable<T> RetrieveObjects<T>(IEnumerable stream)
        {
            // Iterator method: the null check and all filtering only run when the caller starts
            // enumerating.
            if (stream == null) yield break;
            foreach (object item in stream)
            {
                // Items that are neither T nor a PSObject wrapping a T are skipped silently.
                if (item is T) yield return (T)item;
                else if (item is PSObject)
                {
                    PSObject psObject = (PSObject)item;
                    if (psObject.BaseObject is T)
                        yield return (T)psObject.BaseObject;
                }
            }
        }

        /// <summary>
        /// Gets all available commands of a specific type.
        /// </summary>
        /// <typeparam name="T">The type of the command.</typeparam>
        /// <returns>An enumeration of command information objects.</returns>
        /// <exception cref="System.InvalidOperationException"><see cref="ShellRegistry.Shell"/> is not set to an <see cref="IShellRuntime"/> instance.</exception>
        public static IEnumerable<T> GetCommands<T>() where T : CommandInfo
        {
            // Because this is an iterator, this check and the exception only happen on the first
            // MoveNext, not at the call.
            if (ShellRegistry.Shell == null)
                throw new InvalidOperationException(Properties.Resources.ShellTools_GetCommands_NoShellRuntimeRegistered);
            de.torriren.shell.CommandInfo ci = new de.torriren.shell.CommandInfo(
                "Get-Command",
                null,
                new de.torriren.shell.Argument("CommandType", GetTypeIdentifier<T>())
                );
            // Keeps the command listing off the host output; results are read from ci.Results
            // instead.
            ci.OutputToHost = false;
            ShellRegistry.Shell.InvokeSync(ci);
            // Any error discards all results and yields an empty sequence rather than a partial
            // list.
            if (ci.Errors != null && ci.Errors.Count > 0) yield break;
            foreach (PSObject result in ci.Results)
            {
                // Each result is cast from its base object, so a result that is not a T throws
                // InvalidCastException during enumeration.
                yield return (T)result.BaseObject;
            }
        }

        /// <summary>
        /// Gets all available commands of a specific type in an asynchronous manner.
        /// </summary>
        /// <typeparam name="T">The type of the command.</typeparam>
        /// <param name="syncContext">A synchronisation context object.
        /// The callback gets processed within the thread context of this object.</param>
        /// <param name="callback">A callback function, that receives the an enumeration of command information objects.</param>
        /// <exception cref="System.InvalidOperationException"><see cref="ShellRegistry.Shell"/> is not set to an <see cref="IShellRuntime"/> instance.</exception>
        public static void GetCommandsAsync<T>(Control syncContext, Action<IEnumerable<T>> callback)
            where T : CommandInfo
        {
            // Unlike GetCommands, this check throws at the call because this method is not an
            // iterator.
            if (ShellRegistry.Shell == null)
                throw new InvalidOperationException(Properties.Resources.ShellTools_GetCommands_NoShellRuntimeRegistered);
            de.torriren.shell.CommandInfo ci = new de.torriren.shell.CommandInfo(
                "Get-Command",
                null,
                new de.torriren.shell.Argument("CommandType", GetTypeIdentifier<T>())
                );
            ci.OutputToHost = false;
            // The callback is dispatched on the thread of this control, so a UI callback can touch
            // the control directly.
            ci.CallbackSyncContext = syncContext;
            ci.Callback = delegate(de.torriren.shell.CommandInfo innerCi)
            {
                // The sequence passed to the callback is lazy; the error check and casts run when
                // the callback enumerates it.
                callback(ResultEnumerator<T>(innerCi));
            };
            ShellRegistry.Shell.InvokeAsync(ci);
        }

        private static IEnumerable<T> ResultEnumerator<T>(de.torriren.shell.CommandInfo ci)
        {
            if (ci.Errors != null && ci.Errors.Count > 0) yield break;
            foreach (PSObject result in ci.Results)
            {
                yield return (T)result.BaseObject;
            }
        }

        /// <summary>
        /// Maps the requested CommandInfo type to the CommandType value passed to Get-Command; an
        /// exact type match is needed, so subclasses not listed throw NotSupportedException.
        /// </summary>
        private static string GetTypeIdentifier<T>()
        {
            string typeIdentifier;
            if (typeof(T) == typeof(CmdletInfo)) typeIdentifier = "Cmdlet";
            else if (typeof(T) == typeof(FunctionInfo)) typeIdentifier = "Function";
            else if (typeof(T) == typeof(ExternalScriptInfo)) typeIdentifier = "ExternalScript";
            else if (typeof(T) == typeof(ScriptInfo)) typeIdentifier = "Script";
            else if (typeof(T) == typeof(FilterInfo)) typeIdentifier = "Filter";
            else if (typeof(T) == typeof(AliasInfo)) typeIdentifier = "Alias";
            else if (typeof(T) == typeof(CommandInfo)) typeIdentifier = "all";
            else if (typeof(T) == typeof(ApplicationInfo)) typeIdentifier = "Application";
            else throw new NotSupportedException();
            return typeIdentifier;
        }

        /// <summary>
        /// Gets the command info for a given identifier.
        /// </summary>
        /// <param name="commandIdentifier">A command identifier.</param>
        /// <returns>The command information object for the given command identifier.</returns>
        /// <exception cref="System.InvalidOperationException"><see cref="ShellRegistry.Shell"/> is not set to an <see cref="IShellRuntime"/> instance.</exception>
        public static CommandInfo GetCommandInfo(string commandIdentifier)
        {
            if (ShellRegistry.Shell == null)
                throw new InvalidOperationException(Properties.Resources.ShellTools_GetCommands_NoShellRuntimeRegistered);
            de.torriren.shell.CommandInfo ci = new de.torriren.shell.CommandInfo(
                "Get-Command",
                null,
                new de.torriren.shell.Argument("Name", commandIdentifier)
                );
            ci.OutputToHost = false;
            ShellRegistry.Shell.InvokeSync(ci);
            // Only the first command with this name is used; null if none was found.
            CommandInfo result = RetrieveSingleObject<CommandInfo>(ci.Results);
            // Aliases are followed recursively until a non-alias command is reached; an alias
            // chain that loops back on itself would recurse without end.
            if (result is AliasInfo)
            {
                AliasInfo ai = (AliasInfo)result;
                return GetCommandInfo(ai.Definition);
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Gets the command identifier for a given command info object.
        /// Commands are internally identified by their name. External scripts are identified by their path.
        /// </summary>
        /// <param name="ci">A command info object.</param>
        /// <returns>The command identifier for the specified command info object.</returns>
        public static string GetCommandIdentifier(CommandInfo ci)
        {
            // External scripts use the full path because their name alone may not identify them.
            if (ci is ExternalScriptInfo)
                return ((ExternalScriptInfo)ci).Path;
            else
                return ci.Name;
        }

        /// <summary>
        /// Gets the default parameter set of the given command info object.
        /// If no default is given explicitly, the first parameter set in the collection is used.
        /// </summary>
        /// <param name="ci">A command info object.</param>
        /// <returns>The default parameter set for the given command info object.</returns>
        public static CommandParameterSetInfo GetParameterSet(CommandInfo ci)
        {
            System.Collections.ObjectModel.ReadOnlyCollection<CommandParameterSetInfo> parameterSets = ci.ParameterSets;
            CommandParameterSetInfo parameterSet = null;
            foreach (CommandParameterSetInfo p in parameterSets)
            {
                // The first set marked as default wins if several are.
                if (p.IsDefault)
                {
                    parameterSet = p;
                    break;
                }
            }
            // Falls back to the first set; a command with no parameter sets yields null.
            if (parameterSet == null && parameterSets.Count > 0)
            {
                parameterSet = parameterSets[0];
            }
            return parameterSet;
        }
    }
}
