/*
 * Shows the ports of the selected node in a PropertyGrid through a NodePortWrapper. The wrapper is
 * rebuilt when a node is selected and when the current node gains or loses a child. Each wrapper's
 * PropertyChanged event triggers a refresh of the grid; a wrapper is unhooked and disposed when it
 * is replaced. While the grid has focus, these refreshes are skipped so they do not disturb an
 * edit in progress. Failures to build or refresh a wrapper are traced as warnings instead of being
 * thrown.
 */
using System;
using SoltaNor.Core;
using WeifenLuo.WinFormsUI.Docking;
using SoltaNor.Ext.Visual;
using System.Windows.Forms;

namespace SoltaNor.WinApp.Views
{
    /// <summary>
    /// The view to display the ports of the selected node
    /// </summary>
    internal class ViewPorts : AbstractNodeView
    {
        public const string ID = "View.Ports";

        public override string ViewId
        {
            get { return ID; }
        }

        private readonly PropertyGrid pg;

        /// <summary>
        /// True while the grid has input focus. It is set by pg_Enter, cleared by pg_Leave, and
        /// checked by NotifyPropertyChanged.
        /// </summary>
        private bool blockUpdate = false;

        /// <summary>
        /// Creates a new instance of the view
        /// </summary>
        /// <param name="core"></param>
        public ViewPorts(GUICore core)
            : base(core, ViewPorts.ID, ViewPosition.Right)
        {
            Text = Properties.Resources.Ports_Title;
            Icon = Properties.Resources.ico_Ports;
            Width = 256; Height = 264;

            pg = new PropertyGrid();
            pg.Dock = System.Windows.Forms.DockStyle.Fill;
            pg.PropertySort = PropertySort.CategorizedAlphabetical;
            pg.ToolbarVisible = false;
            pg.CommandsVisibleIfAvailable = false;
            pg.HelpVisible = false;
            pg.Enter += new EventHandler(pg_Enter);
            pg.Leave += new EventHandler(pg_Leave);
            Controls.Add(pg);
        }

        private INode currentNode;

        /// <summary>
        /// The setter moves the ChildAdded and ChildRemoved subscriptions from the old node to the
        /// new one, so only the current node triggers rebuilds. Assigning the same node returns
        /// early, which prevents a second subscription.
        /// </summary>
        private INode CurrentNode
        {
            get { return currentNode; }
            set
            {
                if (currentNode == value) return;
                if (currentNode != null)
                {
                    currentNode.ChildAdded -= CurrentNode_PortsChanged;
                    currentNode.ChildRemoved -= CurrentNode_PortsChanged;
                }
                currentNode = value;
                if (currentNode != null)
                {
                    currentNode.ChildAdded += CurrentNode_PortsChanged;
                    currentNode.ChildRemoved += CurrentNode_PortsChanged;
                }
            }
        }

        /// <summary>
        /// Builds the new wrapper before touching the old one, so if the constructor throws, the
        /// grid keeps its current wrapper and subscriptions.
        /// </summary>
        void CurrentNode_PortsChanged(object sender, EventArgs e)
        {
            try
            {
                var newObj = new PropertyWrapper.NodePortWrapper(CurrentNode);
                var oldObj = pg.SelectedObject as PropertyWrapper.NodePortWrapper;
                if (oldObj != null)
                {
                    oldObj.PropertyChanged -= NotifyPropertyChanged;
                    oldObj.Dispose();
                }
                newObj.PropertyChanged += NotifyPropertyChanged;
                pg.SelectedObject = newObj;
            }
            catch (Exception ex)
            {
                CoreTrace.Warning(731, Properties.Resources.ViewPorts_ShowNodePropertiesFailed, ex);
            }
        }

        private void pg_Leave(object sender, EventArgs e)
        {
            blockUpdate = false;
        }

        private void pg_Enter(object sender, EventArgs e)
        {
            blockUpdate = true;
        }

        protected override void NotifyNodeSelect(INode n)
        {
            // The old wrapper is unhooked before it is disposed, so it can no longer trigger
            // refreshes.
            var oldObj = pg.SelectedObject as PropertyWrapper.NodePortWrapper;
            if (oldObj != null)
            {
                oldObj.PropertyChanged -= NotifyPropertyChanged;
                oldObj.Dispose();
            }
            if (n != null)
            {
                try
                {
                    pg.SelectedObject = new PropertyWrapper.NodePortWrapper(n);
                }
                catch (Exception e)
                {
                    CoreTrace.Warning(731, Properties.Resources.ViewPorts_ShowNodePropertiesFailed, e);
                }
            }
            else if (pg.SelectedObject != null)
            {
                pg.SelectedObject = null;
            }
            // Node subscriptions follow the selection even when building the wrapper failed.
            CurrentNode = n;
            // Subscribes whatever wrapper the grid now holds. When the selection is null, or the
            // construction above threw, no new handler is added here.
            var newObj = pg.SelectedObject as PropertyWrapper.NodePortWrapper;
            if (newObj != null)
            {
                newObj.PropertyChanged += NotifyPropertyChanged;
            }
        }

        private void NotifyPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Skips the refresh while the user is working in the grid.
            if (blockUpdate || pg == null) return;
            pg.SaveInvoke(() =>
                {
                    // The selection may have been cleared before this delegate runs.
                    if (pg.SelectedObject == null) return;
                    try
                    {
                        // Reassigning SelectedObject to itself makes the PropertyGrid re-read
                        // every property value from the wrapper.
                        pg.SelectedObject = pg.SelectedObject;
                    }
                    catch (Exception ex)
                    {
                        CoreTrace.Warning(732, Properties.Resources.ViewPorts_ShowNodePortsFailed, ex);
                    }
                });
        }
    }
}
