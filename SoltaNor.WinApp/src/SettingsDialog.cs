/*
 * Shows a settings window with a tree of runtime, configuration, message bus, thread manager and
 * paint nodes, plus a web interface node when one is available. Selecting a node puts the wrapper
 * object built for it into the property grid. Each node's Tag holds that wrapper, and
 * treeView_AfterSelect reads it on every selection. If the wrapper also implements
 * ICustomUIProvider, its control is docked into row 1 of tableRight below the grid.
 * currentCustomUI tracks that control so each new selection first removes the previous one.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using SoltaNor.Ext.Remoting;
using SoltaNor.WinApp.PropertyWrapper;
using SoltaNor.WinApp.Properties;

namespace SoltaNor.WinApp {
    /// <summary />
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Nothing to do about it ...")]
    internal class SettingsDialog : Form {

        private readonly GUICore core;
        /// <summary>
        /// The custom control now placed in tableRight, or null when none is shown; ShowCustomUI
        /// sets it and HideCustomUI clears it.
        /// </summary>
        private Control currentCustomUI;

        private IContainer components;
        private TreeView treeView;
        private Button btnClose;
        private TableLayoutPanel tableRight;
        private PropertyGrid propertyGrid;

        /// <summary />
        public SettingsDialog(GUICore core) {
            this.core = core;
            // The designer controls must exist before any nodes are added to treeView below.
            InitializeComponent();

            var nodeRuntime = new TreeNode(Resources.SettingsForm_Node_Runtime);
            // A node's Tag is the object the property grid edits when that node is selected; the
            // Config, MsgBus and ThreadManager nodes are children of this runtime node.
            nodeRuntime.Tag = new RuntimeWrapper(core.Runtime);

            var nodeConfig = new TreeNode(Resources.SettingsForm_Node_Config);
            nodeConfig.Tag = new ConfigurationWrapper(core.Runtime.Configuration);
            nodeRuntime.Nodes.Add(nodeConfig);

            var nodeBus = new TreeNode(Resources.SettingsForm_Node_MsgBus);
            nodeBus.Tag = new MsgBusWrapper(core.Runtime.MsgBus);
            nodeRuntime.Nodes.Add(nodeBus);

            var nodeThreadManager = new TreeNode(Resources.SettingsForm_Node_ThreadManager);
            nodeThreadManager.Tag = new ThreadManagerWrapper(core.Runtime.ThreadManager);
            nodeRuntime.Nodes.Add(nodeThreadManager);

            treeView.Nodes.Add(nodeRuntime);

            var nodePaint = new TreeNode(Resources.SettingsForm_Node_PaintSettings);
            nodePaint.Tag = new PSWrapper(core.PaintSettings);
            treeView.Nodes.Add(nodePaint);

            // The web interface node is added only when the server context already has an
            // instance, so that its configuration can be read here.
            if (NancyServerContext.IsInstanceInitialized) {
                var nodeWebPortal = new TreeNode(Resources.SettingsForm_Node_WebInterface);
                nodeWebPortal.Tag = new RemoteConfigurationWrapper(NancyServerContext.Instance.Configuration);
                treeView.Nodes.Add(nodeWebPortal);
            }
        }

        /// <summary>
        /// Docks the control to fill row 1 of tableRight, the row under the property grid at row 0,
        /// and remembers it for HideCustomUI.
        /// </summary>
        private void ShowCustomUI(Control ui) {
            ui.Dock = DockStyle.Fill;
            tableRight.Controls.Add(ui);
            tableRight.SetRow(ui, 1);
            currentCustomUI = ui;
        }

        private void HideCustomUI() {
            if (currentCustomUI == null) return;
            tableRight.Controls.Remove(currentCustomUI);
            currentCustomUI = null;
        }

        private void treeView_AfterSelect(object sender, TreeViewEventArgs e) {
            var node = e.Node;

            // Removing the previous control first keeps at most one custom control in the table
            // across selections.
            HideCustomUI();

            if (node.Tag != null) {
                propertyGrid.SelectedObject = node.Tag;
                var uiProvider = node.Tag as ICustomUIProvider;
                if (uiProvider != null) {
                    // A wrapper that implements ICustomUIProvider may still return null, in which
                    // case only the grid is shown and a warning box appears.
                    var customUI = uiProvider.GetControl(core);
                    if (customUI != null) {
                        ShowCustomUI(customUI);
                    } else {
                        MessageBox.Show(this, "This configuration node supposed to provide a custom user interface, but it does not.", "Loading Configuration Node...", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            } else {
                // A node without a Tag clears the grid and drops any control still at index 1 of
                // the table, the position after the grid.
                propertyGrid.SelectedObject = null;
                if (tableRight.Controls.Count > 1) tableRight.Controls.RemoveAt(1);
            }
        }

        private void btnClose_Click(object sender, EventArgs e) {
            this.Close();
        }

        /// <summary />
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            var resources = new ComponentResourceManager(typeof(SettingsDialog));
            this.treeView = new TreeView();
            this.btnClose = new Button();
            this.tableRight = new TableLayoutPanel();
            this.propertyGrid = new PropertyGrid();
            this.tableRight.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeView
            // 
            resources.ApplyResources(this.treeView, "treeView");
            this.treeView.HideSelection = false;
            this.treeView.Name = "treeView";
            this.treeView.AfterSelect += new TreeViewEventHandler(this.treeView_AfterSelect);
            // 
            // btnClose
            // 
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.Name = "btnClose";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            // 
            // tableRight
            // 
            resources.ApplyResources(this.tableRight, "tableRight");
            this.tableRight.Controls.Add(this.propertyGrid, 0, 0);
            this.tableRight.Name = "tableRight";
            // 
            // propertyGrid
            // 
            resources.ApplyResources(this.propertyGrid, "propertyGrid");
            this.propertyGrid.Name = "propertyGrid";
            // 
            // SettingsDialog
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tableRight);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.treeView);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsDialog";
            this.SizeGripStyle = SizeGripStyle.Show;
            this.tableRight.ResumeLayout(false);
            this.ResumeLayout(false);
        }

    }
}
