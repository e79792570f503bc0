/*
 * Wraps one PowerShell command as a graph node that runs it when triggered and passes its results
 * on to later nodes. Setting CommandInfo rebuilds the Parameter list from the command's parameter
 * set and then syncs one InPort per visible parameter, so the ports always follow the command and
 * each parameter's IsVisible flag. Work reads the token set, builds named arguments from the
 * parameter ports and pipes the input port's value into the command. It invokes the command
 * synchronously through the registered shell and publishes the results to the output port and
 * trigger. OnStore and OnRestore persist the command identifier and per-parameter flags; restore
 * rebuilds the parameters before overlaying the stored flags.
 */
namespace SoltaNor.Lib.Shell
{
    using System;
    using System.Management.Automation;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    using SoltaNor.Core;
    using SoltaNor.Ext.Shell;
    using SoltaNor.Ext.Visual;
    using SoltaNor.Persistence;
    using System.ComponentModel;

    [ResourceNodeInfo("PowerShell")]
    public class NCommand : VisualNode
    {
        /// <summary>
        /// Creates a new instance of the <see cref="SoltaNor.Lib.Shell.NCommand"/> class as a factory method.
        /// This method can be used to create new instances programmatically.
        /// </summary>
        /// <param name="descriptor">The descriptor for a cmdlet.</param>
        /// <returns>Instance of NCommand class.</returns>
        public static NCommand Creator(PSNodeDescriptor descriptor)
        {
            // Goes through the descriptor constructor, so the command lookup and port creation
            // done there apply here as well.
            return new NCommand(descriptor);
        }

        /// <summary>
        /// This variable stores the CommandInfo.
        /// </summary>
        private CommandInfo commandInfo;

        /// <summary>
        /// This variable stores the actual ControlPanelExtension assigned to the current node.
        /// </summary>
        private NCommandControl control;

        /// <summary>
        /// This variable stores the trigger input ports.
        /// </summary>
        private readonly TriggerInPort triggerIP;

        /// <summary>
        /// This variable stores the trigger output ports.
        /// </summary>
        private readonly TriggerOutPort triggerOP;

        /// <summary>
        /// This variable stores the input ports.
        /// </summary>
        private readonly InPort inputIP;

        /// <summary>
        /// This variable stores the output ports.
        /// </summary>
        private readonly OutPort outputOP;

        /// <summary>
        /// Work returns at once while this is false; it is persisted under the "Enabled" key.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SoltaNor.Lib.Shell.NCommand"/> class.
        /// This contructor is mandantory to resolve on the fly instance. Arguments in this constructor are not available
        /// </summary>
        public NCommand() : base(true, true)
        {
            Enabled = true;

            triggerIP = new TriggerInPort(this);
            triggerOP = new TriggerOutPort(this);
            inputIP = new InPort(this, "input", typeof(object));
            // Piped input is optional, so the command can run without anything connected to this
            // port.
            inputIP.IsMandatory = false;
            // Carries the command's result objects once Work has invoked it without errors.
            outputOP = new OutPort(this, "output", typeof(IEnumerable<PSObject>));
            AttachExtension(new InPortPersistenceExt());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SoltaNor.Lib.Shell.NCommand"/> class.
        /// </summary>
        /// <param name="descriptor">The descriptor for a cmdlet.</param>
        public NCommand(PSNodeDescriptor descriptor)
            : this()
        {
            // Without a registered shell no command is resolved; the node then has no parameter
            // ports, shows the empty caption, and Work does nothing.
            if (ShellRegistry.Shell != null)
            {
                // Assigning through the property rather than the field runs UpdateParameters and
                // UpdatePorts, so parameter ports exist as soon as construction ends.
                CommandInfo = ShellTools.GetCommandInfo(descriptor.Identifier);
            }
        }

        /// <summary>
        /// Custamize the existing ControlPanel.
        /// </summary>
        protected override void InitControlPanel(NodeControlPanelExtension ctrlPanelExt)
        {
            // The control is created once and reused each time the panel is initialised.
            if (control == null)
            {
                control = new NCommandControl();
                control.Dock = DockStyle.Fill;
                control.CommandNode = this;
            }
            ctrlPanelExt.Control = control;
        }

        /// <summary>
        /// Returns a reference to the actual ICO.
        /// </summary>
        private static readonly Image ICO = new System.Drawing.Icon(de.torriren.shell.Properties.Resources.ApplicationCoreShell, 16, 16).ToBitmap();

        protected override void InitVisualization(NodeVisualization nVis)
        {
            base.InitVisualization(nVis);
            nVis.ShowName = false;
            nVis.ClientHeight = 32;
            nVis.ClientWidth = 64;
            // Trigger ports sit on top with order 0 and 2, pipeline input on the bottom at -1, and
            // output on the left.
            triggerIP.AttachExtension(new PortVisualization(PortOrientation.TOP, 0));
            triggerOP.AttachExtension(new PortVisualization(PortOrientation.TOP, 2));
            inputIP.AttachExtension(new PortVisualization(PortOrientation.BOTTOM, -1));
            outputOP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            foreach (var parameter in parameters)
            {
                // Only ports without a visualization yet get one, so ports already laid out keep
                // their placement.
                if (parameter.InPort != null && !parameter.InPort.IsExtensionSupported("DNVisual:VisualPort"))
                {
                    var pI = parameter.ParameterInfo;
                    var pos = pI.Position < 0 ? int.MaxValue : pI.Position;
                    parameter.InPort.AttachExtension(new PortVisualization(PortOrientation.BOTTOM, 10 + pos));
                }
            }
        }

        protected override void OnAttachExtension(SoltaNor.Model.IExtension<INode> extension, bool successful)
        {
            base.OnAttachExtension(extension, successful);
            // A failed attach leaves the visualization untouched.
            if (!successful) return;
            var nv = extension as NodeVisualization;
            if (nv != null && nv.GraphVisualization != null)
            {
                var gv = nv.GraphVisualization;
                // Width is sized for the caption plus margins (a 100 px caption gives 128), ports
                // are arranged against it, and the client width is then taken from the arranged
                // rectangle less 14.
                nv.ClientWidth = 10 + NodeVisualization.MeasureString(BuildCaption(), gv.PaintProperties.GetFont(ThemeFont.NodeTitle)).Width + 18;
                nv.ArrangePorts();
                nv.ClientWidth = nv.Rectangle.Width - 14;
            }
        }

        protected override void PaintCustomArea(Graphics g, RectangleF area, IPaintProperties pp)
        {
            var image = GetSymbolImage();
            if (image != null)
            {
                // The 16x16 symbol sits 3 px in and 8 px down; the caption starts 24 px in to
                // leave room for it.
                g.DrawImage(image, area.Left + 3, area.Top + 8, 16, 16);
            }
            var caption = BuildCaption();

            var format = new StringFormat(StringFormatFlags.NoWrap);
            format.Alignment = StringAlignment.Near;
            format.LineAlignment = StringAlignment.Center;
            // Long command names are cut with an ellipsis instead of wrapping, because NoWrap is
            // set.
            format.Trimming = StringTrimming.EllipsisCharacter;
            var caRec = new RectangleF(area.Left + 24, area.Top, area.Width - 24, area.Height);

            g.DrawString(caption, pp.GetFont(ThemeFont.NodeTitle), pp.GetBrush(ThemeColor.NodeForeground), caRec, format);
        }

        private Image GetSymbolImage()
        {
            // Checks run cmdlet, script, function in that order; any other command kind falls back
            // to the shared ICO bitmap.
            if (CommandInfo == null)
                return null;
            if (CommandInfo is CmdletInfo)
                return Properties.Resources.img_Commandlet;
            if (CommandInfo is ExternalScriptInfo)
                return Properties.Resources.img_Script;
            if (CommandInfo is FunctionInfo)
                return Properties.Resources.img_Function;

            return ICO;
        }

        private string BuildCaption()
        {
            // With no command resolved, the caption is a resource text rather than a name.
            if (commandInfo == null)
                return Properties.Resources.NCommand_BuildCaption_Empty;
            return commandInfo.Name;
        }

        [System.ComponentModel.DefaultProperty("Name")]
        public class Parameter : IStorable
        {
            /// <summary>
            /// Parameters named here start as non-triggers, so a new token on them alone does not
            /// make Work run the command.
            /// </summary>
            private static readonly List<string> noTriggerList = new List<string>(
                new string[] { "AsSecureString", "ComputerName", "Confirm", "Credential",
                "Debug", "Delimiter", "ErrorAction", "ErrorVariable", "Exclude", "Filter",
                "Force", "Include", "OutBuffer", "OutVariable", "PassThru", "Recurse",
                "Verbose", "WarningAction", "WarningVariable", "WhatIf"
                });

            /// <summary>
            /// Parameters named here start hidden, so UpdatePorts creates no InPort for them unless
            /// IsVisible is later set.
            /// </summary>
            private static readonly List<string> hiddenList = new List<string>(
                new string[] {
                "Debug", "Confirm", "ErrorAction", "ErrorVariable", "OutBuffer", "OutVariable",
                "Verbose", "WarningAction", "WarningVariable", "WhatIf"
            });

            [Browsable(false)]
            public CommandParameterInfo ParameterInfo { get; private set; }

            [Browsable(false)]
            public InPort InPort { get; set; }

            public bool IsTrigger { get; set; }

            public bool IsVisible { get; set; }

            public bool IsMandatory { get; private set; }

            public String Name
            {
                get { return ParameterInfo.Name; }
            }

            /// <summary>
            /// True when a hidden parameter still owns a port; UpdatePorts then disconnects and
            /// disposes it.
            /// </summary>
            internal bool MustRemoveInPort
            {
                get { return !IsVisible && InPort != null; }
            }

            /// <summary>
            /// True when a visible parameter has no port yet; UpdatePorts then creates one.
            /// </summary>
            internal bool MustCreateInPort
            {
                get { return IsVisible && InPort == null; }
            }

            public Parameter(CommandParameterInfo parameterInfo)
            {
                ParameterInfo = parameterInfo;
                // These are defaults only; OnRestore can override all three from stored
                // properties.
                IsTrigger = !noTriggerList.Contains(parameterInfo.Name);
                IsVisible = !hiddenList.Contains(parameterInfo.Name);
                IsMandatory = parameterInfo.IsMandatory;
            }

            public void OnStore(IPropertyWriter pw)
            {
                // Keys are prefixed by the parameter name, e.g. "Path_IsTrigger"; store and
                // restore must use identical key texts, or stored flags are silently replaced by
                // defaults.
                pw.WriteProperty(Name + "_IsTrigger", IsTrigger);
                pw.WriteProperty(Name + "_IsVisible", IsVisible);
                pw.WriteProperty(Name + "_IsMadatory", IsMandatory);
            }

            public void OnRestore(IPropertyReader pr)
            {
                // The current value is the fallback, so a missing key keeps the default set by the
                // constructor.
                IsTrigger = pr.ReadPropertyAsBoolean(Name + "_IsTrigger", IsTrigger);
                IsVisible = pr.ReadPropertyAsBoolean(Name + "_IsVisible", IsVisible);
                // The port's own IsMandatory comes from ParameterInfo in UpdatePorts, not from
                // this restored flag.
                IsMandatory = pr.ReadPropertyAsBoolean(Name + "_IsMadatory", IsMandatory);
            }
        }

        /// <summary>
        /// Owned by the node and rebuilt whenever the command changes; each entry may own one
        /// InPort.
        /// </summary>
        private readonly List<Parameter> parameters = new List<Parameter>();

        /// <summary>
        /// Returns the actual CommandInfo.
        /// </summary>
        internal CommandInfo CommandInfo
        {
            get
            {
                return commandInfo;
            }
            set
            {
                // The field is set first because UpdateParameters reads CommandInfo; ports are
                // synced only after the parameter list is rebuilt.
                commandInfo = value;
                UpdateParameters();
                UpdatePorts();
            }
        }

        /// <summary>
        /// Exposes the live list; changing IsVisible on an entry takes effect only after
        /// UpdatePorts is called.
        /// </summary>
        public List<Parameter> Parameters { get { return parameters; } }

        private void UpdateParameters()
        {
            // Old ports are disposed before the list is dropped, so switching commands leaves no
            // stale ports on the node.
            ClearParameters();
            if (CommandInfo == null)
                return;

            // Only the parameter set that ShellTools picks is used; a null set leaves the node
            // with no parameter ports.
            var defaultParameterSet = ShellTools.GetParameterSet(CommandInfo);
            if (defaultParameterSet == null)
                return;

            foreach (var parameter in defaultParameterSet.Parameters)
            {
                var param = new Parameter(parameter);
                parameters.Add(param);
            }
        }

        /// <summary>
        /// Updates the existing ports, according to the actual CommandInfo.
        /// </summary>
        public void UpdatePorts()
        {
            foreach (var param in parameters)
            {
                if (param.MustRemoveInPort)
                {
                    // Disconnect, remove from Children, dispose, then null the reference so
                    // MustCreateInPort can recreate it later.
                    param.InPort.Disconnect();
                    Children.Remove(param.InPort);
                    param.InPort.Dispose();
                    param.InPort = null;
                }

                if (param.MustCreateInPort)
                {
                    var pI = param.ParameterInfo;
                    // The port is named after the parameter, and Work passes that port name as the
                    // argument name.
                    var newInPort = new InPort(this, pI.Name, pI.ParameterType, typeof(PSObject))
                        {
                            IsMandatory = pI.IsMandatory
                        };

                    param.InPort = newInPort;
                }
            }

            RefreshPortVisualizations();
        }

        private void ClearParameters()
        {
            foreach (var parameter in parameters)
            {
                if (parameter.InPort != null)
                {
                    parameter.InPort.Disconnect();
                    Children.Remove(parameter.InPort);
                    parameter.InPort.Dispose();
                }
            }
            parameters.Clear();
        }

        private void RefreshPortVisualizations()
        {
            // Outside a visual graph nothing is laid out here; InitVisualization attaches port
            // visuals once the node is shown.
            if (Parent == null || !Parent.IsExtensionSupported("DNVisual:VisualGraph"))
                return;

            var cV = NodeVisualization;
            var gV = cV.GraphVisualization;
            foreach (var parameter in parameters)
            {
                if (parameter.InPort != null && !parameter.InPort.IsExtensionSupported("DNVisual:VisualPort"))
                {
                    var pI = parameter.ParameterInfo;
                    var pos = pI.Position < 0 ? int.MaxValue : pI.Position;
                    parameter.InPort.AttachExtension(new PortVisualization(PortOrientation.BOTTOM, pos));
                }
            }

            // Same caption-then-ports sizing as in OnAttachExtension, repeated because ports may
            // have been added or removed.
            cV.ClientWidth = 10 + NodeVisualization.MeasureString(BuildCaption(), gV.PaintProperties.GetFont(ThemeFont.NodeTitle)).Width + 18;
            cV.ArrangePorts();
            cV.ClientWidth = cV.Rectangle.Width - 14;
            SafeRepaintNode();
        }

        /// <summary>
        /// Work method of NCommand implementation.
        /// </summary>
        public override void Work(TokenSet ts)
        {
            // A disabled node, an unresolved command or a missing shell produces no output and
            // fires no trigger.
            if (!Enabled || CommandInfo == null || ShellRegistry.Shell == null)
                return;

            // The set starts valid and only a mandatory port carrying an invalid token changes it.
            var state = TokenState.Valid;
            var argList = new List<de.torriren.shell.Argument>();

            // shouldRun is true when the trigger port allows working or the pipeline input carries a
            // new token; a trigger parameter with a new token can also set it below. Without any
            // of these the node returns before invoking anything.
            var shouldRun = (triggerIP.IsWorkingAllowed || inputIP.IsCurrentTokenNew);

            foreach (var parameter in parameters)
            {
                if (parameter.InPort == null) 
                    continue;
                var port = parameter.InPort;
                if (parameter.IsTrigger && port.IsCurrentTokenNew)
                    shouldRun = true;
                var token = ts[port];
                // Once set to Invalid, nothing later in this loop sets it back, so a single
                // invalid mandatory input blocks the run.
                if (port.IsMandatory && token.State == TokenState.Invalid)
                    state = TokenState.Invalid;
                else if (token.State == TokenState.Valid && state > TokenState.Valid)
                    state = TokenState.Valid;
                // Tokens above Invalid become named arguments; an invalid token on an optional
                // port is simply left out of the call.
                if (token.State > TokenState.Invalid)
                    argList.Add(new de.torriren.shell.Argument(port.Name, token.Value));
            }
            // Without a trigger or a new token, the node neither runs the command nor fires its
            // trigger output.
            if (!shouldRun) return;

            // An invalid set skips the invocation and fires neither trigger.
            if (state > TokenState.Invalid)
            {
                var inP = ts[inputIP].Value;
                // Null means no pipeline input, an enumerable is piped as it is, and any single
                // object is wrapped in a one-element array.
                var inPipe = (inP == null ? null
                    : (inP is System.Collections.IEnumerable ? (System.Collections.IEnumerable)inP : new object[] { inP }));
                var ci = new de.torriren.shell.CommandInfo(ShellTools.GetCommandIdentifier(CommandInfo), 
                    inPipe, 
                    argList.ToArray())
                {
                    OutputToHost = false
                };
                // Work blocks until the command finishes.
                ShellRegistry.Shell.InvokeSync(ci);
                // When errors occur each one is traced and the output port keeps its old token,
                // but the trigger below still fires.
                if (ci.Errors != null && ci.Errors.Count > 0)
                {
                    foreach (var e in ci.Errors)
                        TraceError(0, String.Format(Properties.Resources.NCommand_Work_CommandExecutionError, CommandInfo.Name), e);
                }
                else
                {
                    // Results are tagged with the stream and index of the incoming token set.
                    outputOP.UpdateToken(ci.Results, state, ts.StreamOfSet, ts.IndexOfSet);
                }

                //we want to pass the default trigger through only if we successfully ran, or it will just keep firing
                if (state == TokenState.Valid)
                    triggerOP.TriggerValid(ts.StreamOfSet, ts.IndexOfSet);
                else triggerOP.TriggerInvalid(ts.StreamOfSet, ts.IndexOfSet);
            }
        }

        /// <summary>
        /// Persist OP parameters and additionaly the associated commandInfo.
        /// </summary>
        public override void OnStore(IPropertyWriter pw)
        {
            // With no command, only the base properties and Enabled are written.
            if (commandInfo != null)
            {
                // Only the identifier is stored; OnRestore resolves it again through ShellTools.
                pw.WriteProperty("command", ShellTools.GetCommandIdentifier(CommandInfo));

                foreach (var parameter in parameters)
                {
                    parameter.OnStore(pw);
                }
            }
            base.OnStore(pw);
            pw.WriteProperty("Enabled", Enabled);
        }

        /// <summary>
        /// Restore OP parameters and associated commandInfo.
        /// </summary>
        public override void OnRestore(IPropertyReader pr)
        {
            if (pr.ContainsProperty("command"))
            {
                string command = pr.ReadPropertyAsString("command", null);
                if (command != null)
                {
                    // The field is set directly so the setter's UpdatePorts does not run before
                    // the stored flags are applied.
                    commandInfo = ShellTools.GetCommandInfo(command);
                    UpdateParameters();
                    // Parameters are first rebuilt with defaults, then their stored flags are
                    // overlaid, and only then are ports synced to the restored visibility.
                    foreach (var parameter in parameters)
                    {
                        parameter.OnRestore(pr);
                    }
                    UpdatePorts();
                }

            }
            // Base properties are restored after the command, so parameter ports already exist
            // when the base reads its data.
            base.OnRestore(pr);
            // A node saved without an Enabled property restores as enabled, as the
            // constructor enables new nodes.
            Enabled = pr.ReadPropertyAsBoolean("Enabled", true);
        }
    }
}
