/*
 * Edits one NCommand node through a WinForms user control. The user types a PowerShell command
 * name, or picks one from a popup menu listing all commands of one type, and Connect resolves that
 * name and stores the result on the node. Setting CommandNode or connecting refreshes the fields
 * from the node. The enabled checkbox writes straight back to the node. The parameter button opens
 * a shared dialog on the node's parameters and then rebuilds its ports. Actions that need the
 * shell first check that ShellRegistry.Shell is set.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using SoltaNor.Ext.Shell;
using SoltaNor.Lib.Shell.Properties;

using de.torriren.shell;

using SMA = System.Management.Automation;

namespace SoltaNor.Lib.Shell
{
    public class NCommandControl : UserControl
    {
        private NCommand commandNode;
        /// <summary>
        /// Setting the node refreshes the fields at once. A null node, or one without command info,
        /// clears them and disables the checkbox and the parameter button.
        /// </summary>
        public NCommand CommandNode
        {
            get
            {
                return commandNode;
            }
            set
            {
                commandNode = value;
                UpdateGuiControls();
            }
        }

        public NCommandControl()
        {
            InitializeComponent();
        }

        private void btnCmdlet_Click(object sender, EventArgs e)
        {
            ContextHelp("Cmdlet");
        }

        private void btnFunction_Click(object sender, EventArgs e)
        {
            ContextHelp("Function");
        }

        private void btnScript_Click(object sender, EventArgs e)
        {
            ContextHelp("ExternalScript");
        }

        /// <summary>
        /// Runs Get-Command with the given CommandType without writing to the host. The callback
        /// goes through Control.Invoke, so the menu is built and shown on this control's UI thread.
        /// </summary>
        private void ContextHelp(string commandType)
        {
            if (!CheckPSRuntime()) return;
            CommandInfo ci = new CommandInfo("Get-Command", null, new Argument("CommandType", commandType));
            ci.OutputToHost = false;
            ci.Callback = delegate(CommandInfo c) { Invoke(new Action<CommandInfo>(ContextHelp_Callback), c); };
            ShellRegistry.Shell.InvokeAsync(ci);
        }

        /// <summary>
        /// Each result is cast to a PSObject wrapping an SMA CommandInfo, which the menu item keeps
        /// in Tag. The menu opens just below the name box. An empty result still shows an empty
        /// menu.
        /// </summary>
        private void ContextHelp_Callback(CommandInfo ci)
        {
            ContextMenuStrip contextMenu = new ContextMenuStrip();
            foreach (object o in ci.Results)
            {
                SMA.PSObject obj = (SMA.PSObject)o;
                SMA.CommandInfo cmdInfo = (SMA.CommandInfo)obj.BaseObject;
                ToolStripMenuItem item = new ToolStripMenuItem(cmdInfo.Name, null, ToolStripMenuItem_Cmdlet_Click);
                item.Tag = cmdInfo;
                contextMenu.Items.Add(item);
            }
            contextMenu.Show(txtCommandName, 0, txtCommandName.Height);
        }

        private void ToolStripMenuItem_Cmdlet_Click(object sender, EventArgs ea)
        {
            // Picking an item only fills the name box; the node changes only when Connect is
            // clicked.
            SMA.CommandInfo cmdInfo = (sender as ToolStripMenuItem).Tag as SMA.CommandInfo;
            txtCommandName.Text = cmdInfo != null ? cmdInfo.Name : "";
        }

        private bool CheckPSRuntime()
        {
            if (ShellRegistry.Shell == null)
            {
                MessageBox.Show(this, Resources.NCommandControl_NoPowerShellRuntime,
                    Resources.NCommandControl_NoPowerShellRuntime_Caption,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;

            }
            return true;
        }

        /// <summary>
        /// Resolves the typed text through ShellTools and stores the result on the node, so
        /// CommandNode must not be null here.
        /// </summary>
        private void btnConnect_Click(object sender, EventArgs e)
        {
            if (!CheckPSRuntime()) return;
            SMA.CommandInfo cmdInfo = ShellTools.GetCommandInfo(txtCommandName.Text);
            CommandNode.CommandInfo = cmdInfo;
            UpdateGuiControls();
        }

        private void UpdateGuiControls()
        {
            SMA.CommandInfo cmdInfo = CommandNode != null ? CommandNode.CommandInfo : null;
            if (cmdInfo == null)
            {
                txtCommandName.Text = "";
                txtName.Text = "";
                txtTyp.Text = "";
                chkEnabled.Enabled = false;
                btnParameterProps.Enabled = false;
            }
            else
            {
                // The name box is rewritten with ShellTools' identifier for the command, while
                // txtName shows its plain Name.
                txtCommandName.Text = ShellTools.GetCommandIdentifier(cmdInfo);
                txtName.Text = cmdInfo.Name;
                txtTyp.Text = cmdInfo.CommandType.ToString();
                // If this changes the check state, CheckedChanged fires and writes the same value
                // back to the node.
                chkEnabled.Checked = CommandNode.Enabled;
                chkEnabled.Enabled = true;
                btnParameterProps.Enabled = true;
            }
        }

        private void chkEnabled_CheckedChanged(object sender, EventArgs e)
        {
            // Only reachable with a command connected, since the box is disabled otherwise.
            CommandNode.Enabled = chkEnabled.Checked;
        }

        /// <summary>
        /// Static, so one dialog is created on first use and shared by every NCommandControl.
        /// </summary>
        private static CommandParameterConfigDialog paramPropDialog;
        
        private void btnParameterProps_Click(object sender, EventArgs e)
        {
            if (paramPropDialog == null)
            {
                paramPropDialog = new CommandParameterConfigDialog();
            }
            paramPropDialog.ShowDialog(this, CommandNode.Parameters);
            // Ports are rebuilt after the dialog closes whatever its result, since ShowDialog's
            // return value is ignored.
            CommandNode.UpdatePorts();
        }

        private IContainer components;
        private TextBox txtCommandName;
        private Button btnScript;
        private Button btnFunction;
        private Button btnCmdlet;
        private Button btnConnect;
        private GroupBox grpCommandInfo;
        private TextBox txtName;
        private TextBox txtTyp;
        private Button btnParameterProps;
        private CheckBox chkEnabled;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The three labels are locals, so they can be reached only through their parents' Controls
        /// collections.
        /// </summary>
        private void InitializeComponent()
        {
            Label lblCommandName;
            ComponentResourceManager resources = new ComponentResourceManager(typeof(NCommandControl));
            this.txtCommandName = new TextBox();
            this.btnScript = new Button();
            this.btnFunction = new Button();
            this.btnCmdlet = new Button();
            this.btnConnect = new Button();
            this.grpCommandInfo = new GroupBox();
            this.txtTyp = new TextBox();
            this.txtName = new TextBox();
            this.btnParameterProps = new Button();
            this.chkEnabled = new CheckBox();
            lblCommandName = new Label();
            Label lblName = new Label();
            Label lblTyp = new Label();
            this.grpCommandInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblCommandName
            // 
            resources.ApplyResources(lblCommandName, "lblCommandName");
            lblCommandName.Name = "lblCommandName";
            // 
            // lblName
            // 
            resources.ApplyResources(lblName, "lblName");
            lblName.Name = "lblName";
            // 
            // lblTyp
            // 
            resources.ApplyResources(lblTyp, "lblTyp");
            lblTyp.Name = "lblTyp";
            // 
            // txtCommandName
            // 
            resources.ApplyResources(this.txtCommandName, "txtCommandName");
            this.txtCommandName.Name = "txtCommandName";
            // 
            // btnScript
            // 
            resources.ApplyResources(this.btnScript, "btnScript");
            this.btnScript.Image = Resources.img_Script;
            this.btnScript.Name = "btnScript";
            this.btnScript.UseVisualStyleBackColor = true;
            this.btnScript.Click += new EventHandler(this.btnScript_Click);
            // 
            // btnFunction
            // 
            resources.ApplyResources(this.btnFunction, "btnFunction");
            this.btnFunction.Image = Resources.img_Function;
            this.btnFunction.Name = "btnFunction";
            this.btnFunction.UseVisualStyleBackColor = true;
            this.btnFunction.Click += new EventHandler(this.btnFunction_Click);
            // 
            // btnCmdlet
            // 
            resources.ApplyResources(this.btnCmdlet, "btnCmdlet");
            this.btnCmdlet.Image = Resources.img_Commandlet;
            this.btnCmdlet.Name = "btnCmdlet";
            this.btnCmdlet.UseVisualStyleBackColor = true;
            this.btnCmdlet.Click += new EventHandler(this.btnCmdlet_Click);
            // 
            // btnConnect
            // 
            resources.ApplyResources(this.btnConnect, "btnConnect");
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new EventHandler(this.btnConnect_Click);
            // 
            // grpCommandInfo
            // 
            resources.ApplyResources(this.grpCommandInfo, "grpCommandInfo");
            this.grpCommandInfo.Controls.Add(this.txtTyp);
            this.grpCommandInfo.Controls.Add(lblTyp);
            this.grpCommandInfo.Controls.Add(this.txtName);
            this.grpCommandInfo.Controls.Add(lblName);
            this.grpCommandInfo.Name = "grpCommandInfo";
            this.grpCommandInfo.TabStop = false;
            // 
            // txtTyp
            // 
            resources.ApplyResources(this.txtTyp, "txtTyp");
            this.txtTyp.Name = "txtTyp";
            this.txtTyp.ReadOnly = true;
            // 
            // txtName
            // 
            resources.ApplyResources(this.txtName, "txtName");
            this.txtName.Name = "txtName";
            this.txtName.ReadOnly = true;
            // 
            // btnParameterProps
            // 
            resources.ApplyResources(this.btnParameterProps, "btnParameterProps");
            this.btnParameterProps.Name = "btnParameterProps";
            this.btnParameterProps.UseVisualStyleBackColor = true;
            this.btnParameterProps.Click += new EventHandler(this.btnParameterProps_Click);
            // 
            // chkEnabled
            // 
            resources.ApplyResources(this.chkEnabled, "chkEnabled");
            this.chkEnabled.Name = "chkEnabled";
            this.chkEnabled.UseVisualStyleBackColor = true;
            this.chkEnabled.CheckedChanged += new EventHandler(this.chkEnabled_CheckedChanged);
            // 
            // NCommandControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.chkEnabled);
            this.Controls.Add(this.btnParameterProps);
            this.Controls.Add(this.grpCommandInfo);
            this.Controls.Add(this.btnConnect);
            this.Controls.Add(this.btnCmdlet);
            this.Controls.Add(this.btnFunction);
            this.Controls.Add(this.btnScript);
            this.Controls.Add(lblCommandName);
            this.Controls.Add(this.txtCommandName);
            this.MinimumSize = new Size(218, 165);
            this.Name = "NCommandControl";
            this.grpCommandInfo.ResumeLayout(false);
            this.grpCommandInfo.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
