// Stand-in for the maker's PowerShell host library de.torriren.shell, which was not shipped.
// No PowerShell engine runs under Mono, so this is a plain stand-in that lets the project's
// code run: PSInstallation tells that no engine is installed, every command given to a shell
// ends with an error saying so, and the shell control shows the text written to the shell.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Management.Automation;
using System.Reflection;
using System.Windows.Forms;

namespace de.torriren.shell
{
    public static class PSInstallation
    {
        /// <summary>False: no PowerShell engine is present on this machine.</summary>
        public static bool IsPowerShellInstalled
        {
            get { return false; }
        }
    }

    public class Argument
    {
        public Argument(string name, object value) { }
    }

    public class ExitEventArgs : EventArgs
    {
    }

    /// <summary>A command for a shell, with its arguments, pipeline input and results.</summary>
    public class CommandInfo
    {
        public CommandInfo(string command) : this(command, null) { }

        public CommandInfo(string command, IEnumerable input, params Argument[] arguments)
        {
            Command = command;
            OutputToHost = true;
        }

        public string Command { get; }
        public bool OutputToHost { get; set; }
        public bool WriteDecorations { get; set; }
        public bool LocalScope { get; set; }
        public bool RetrieveOutput { get; set; }
        public string Output { get; internal set; }
        public List<Exception> Errors { get; } = new List<Exception>();
        public Collection<PSObject> Results { get; } = new Collection<PSObject>();
        public Action<CommandInfo> Callback { get; set; }
        public Control CallbackSyncContext { get; set; }
    }

    public class BaseShell
    {
        /// <summary>Runs the command: without an engine it ends with an error.</summary>
        public virtual void InvokeSync(CommandInfo ci)
        {
            ci.Errors.Add(new NotSupportedException("No PowerShell engine is present: '" + ci.Command + "' was not run."));
            if (ci.OutputToHost)
                WriteLine(ci.Errors[ci.Errors.Count - 1].Message);
        }

        public virtual void InvokeAsync(CommandInfo ci)
        {
            InvokeSync(ci);
            if (ci.Callback == null) return;
            if (ci.CallbackSyncContext != null && ci.CallbackSyncContext.IsHandleCreated)
                ci.CallbackSyncContext.BeginInvoke(ci.Callback, ci);
            else
                ci.Callback(ci);
        }

        public virtual void WriteLine(string text) { }
    }

    public class GraphicalShell : BaseShell
    {
        private GraphicalShellControl control;

        public event EventHandler<ExitEventArgs> Exit;

        public GraphicalShellControl GraphicalShellControl
        {
            get { return control; }
            set { control = value; }
        }

        /// <summary>Would load the engine with the providers and cmdlets of the assembly.</summary>
        public void StartShell(Assembly assembly)
        {
            WriteLine("No PowerShell engine is present; the shell does not run.");
        }

        public void SetVariable(string name, object value) { }

        public void MoveBufferWindowPosition(int x, int y) { }

        public override void WriteLine(string text)
        {
            if (control != null)
                control.AppendLine(text);
        }
    }

    /// <summary>Shows the text written to its shell.</summary>
    public class GraphicalShellControl : TextBox
    {
        public GraphicalShellControl()
        {
            Multiline = true;
            ReadOnly = true;
            ScrollBars = ScrollBars.Vertical;
            Font = new Font(FontFamily.GenericMonospace, 9f);
        }

        public void UseShell(GraphicalShell shell)
        {
            shell.GraphicalShellControl = this;
        }

        internal void AppendLine(string text)
        {
            if (InvokeRequired)
                BeginInvoke(new Action<string>(AppendLine), text);
            else
                AppendText(text + Environment.NewLine);
        }
    }
}

namespace de.torriren.shell.Properties
{
    public static class Resources
    {
        public static Icon ApplicationCoreShell
        {
            get { return new Icon(typeof(Resources).Assembly.GetManifestResourceStream("de.torriren.shell.ApplicationCoreShell.ico")); }
        }
    }
}
