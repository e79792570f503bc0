using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace SoltaNor.WinApp
{
    /// <summary>
    /// Hosts the SoltaNor editor inside a form of another program. Put the control on a form,
    /// set the paths and call Start once the form is shown: the control boots the application in
    /// its hosted mode (APControl) and shows the views and a new document in its own dock panel.
    /// Closing the form ends the application.
    /// </summary>
    public class DNApplicationControl : UserControl, IGuiHost
    {
        private readonly Label lblBoot;
        private readonly MdiContainerPanel mdiContainer;
        private readonly DockPanel dockPanel;
        private ApplicationContext appContext;
        private GUICore core;

        /// <summary>
        /// Raised when the application asks to exit (the shell's exit command); the host decides
        /// whether to close its form.
        /// </summary>
        public event EventHandler ExitRequest;

        public DNApplicationControl()
        {
            lblBoot = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
            mdiContainer = new MdiContainerPanel { Dock = DockStyle.Fill, Visible = false };
            dockPanel = new DockPanel { Dock = DockStyle.Fill, Theme = new VS2005Theme() };
            mdiContainer.Controls.Add(dockPanel);
            Controls.Add(mdiContainer);
            Controls.Add(lblBoot);
        }

        public string SystemPath { get; set; }

        public string WorkspacePath { get; set; }

        public bool NoSystemLibs { get; set; }

        public bool NoWorkspaceLibs { get; set; }

        public bool Log { get; set; }

        public bool UseShell { get; set; }

        public bool LoadServer { get; set; }

        public bool RunServer { get; set; }

        public IList<string> AdditionalLibs { get; } = new List<string>();

        public IList<string> AdditionalLibPaths { get; } = new List<string>();

        /// <summary>
        /// The editor core once Start has finished; null before.
        /// </summary>
        public GUICore Core
        {
            get { return core; }
        }

        public DockPanel DockPanel
        {
            get { return dockPanel; }
        }

        /// <summary>
        /// Boots the application with the host's message loop; the control must already be on a
        /// form, which becomes the application's main form.
        /// </summary>
        public void Start()
        {
            var ss = new StartupSettings(SystemPath ?? Application.StartupPath, WorkspacePath, NoSystemLibs, NoWorkspaceLibs,
                Log, UseShell, LoadServer, RunServer, AdditionalLibs, AdditionalLibPaths);
            appContext = new ApplicationContext(ss, this);
            appContext.RunApplication();
        }

        public void BootMessage(string message)
        {
            lblBoot.Text = message;
            lblBoot.Refresh();
        }

        internal void InitializeGui(APControl part)
        {
            core = part.Core;
            core.GuiHost = this;
            core.RestoreViewStates();
            core.NewDocument();
            ParentForm.FormClosing += (s, e) => core.StoreViewStates();
        }

        public void OnExitRequest()
        {
            if (ExitRequest != null)
                ExitRequest(this, EventArgs.Empty);
        }

        public void FinishInitialization()
        {
            lblBoot.Visible = false;
            mdiContainer.Visible = true;
        }
    }
}
