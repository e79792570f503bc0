/*
 * Left-docked view that lists the runtime's node types in a tree grouped by group path. The user
 * can drag a type into a document, get or generate its help from a context menu, and hover it to
 * inform other views. CreateTreeView builds the tree once, at construction, from the node
 * factory's group map. GetNodeForGroup creates nested folder nodes on demand. Type entries carry
 * their Type in Tag, while folder nodes have a null Tag. Hovering raises NodeTypeHover, which the
 * info view consumes, and help actions go through the help view found by its ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.WinApp.Properties;

namespace SoltaNor.WinApp.Views
{
    internal class ViewNodeLibrary : AbstractAppView
    {
        public const string ID = "View.NodeLibrary";

        public override string ViewId { get { return ID; } }

		private readonly TreeView treeView;

        /// <summary>
        /// Raised with the hovered node's Type, or with null when the pointer is over a folder or
        /// leaves the tree.
        /// </summary>
        public event EventHandler<NodeTypeHoverEventArgs> NodeTypeHover;

        public ViewNodeLibrary(GUICore core)
            : base(core, ID, ViewPosition.Left)
        {
            Text = Resources.NodeLibrary_Title;
            Icon = Resources.ico_NodeLib;

			treeView = CreateTreeView();
            Controls.Add(treeView);
            Controls.Add(CreateToolStrip());

            // The tree is built fully expanded; this handler collapses it whenever the Shown event
            // fires.
            Shown += ViewNodeLibraryShownHandler;
        }

        private void ViewNodeLibraryShownHandler(object sender, EventArgs e)
        {
            treeView.CollapseAll();
        }
		
		private ToolStrip CreateToolStrip() 
		{
			// The button with the collapsed image expands every node, and the button with the
			// expanded image collapses every node.
			var result = new ToolStrip() { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.Top };
			var btn = new ToolStripButton { Image = Resources.img_Collapsed };
			btn.Click += tsbCollapsed_Click;
			result.Items.Add(btn);
			btn = new ToolStripButton { Image = Resources.img_Expanded };
			btn.Click += tsbExpanded_Click;
			result.Items.Add(btn);
			return result;
		}

		private void tsbCollapsed_Click(object sender, EventArgs e) 
		{
			treeView.ExpandAll();
		}

		private void tsbExpanded_Click(object sender, EventArgs e)
		{
			treeView.CollapseAll();
		}

        /// <summary>
        /// Returns the folder node for a group path, creating it and any missing ancestor folders;
        /// the cache is keyed by the full path string. Example: for A, B and C joined by the
        /// separator, the parent path A-separator-B is resolved recursively, which in turn creates
        /// A as a top-level node, and C is then inserted under B. Empty segments are dropped when
        /// splitting.
        /// </summary>
        private static TreeNode GetNodeForGroup(IDictionary<string,TreeNode> cache, TreeView tv, string g)
        {
            TreeNode res;
            if (cache.TryGetValue(g, out res)) return res;
            var gp = g.Split(new[] { Resources.NodeLibrary_PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
            // A single segment is a root folder, appended at the end of the tree's top level.
            if (gp.Length == 1)
            {
                res = new TreeNode(gp[0], 0, 0);
                tv.Nodes.Add(res);
                cache[g] = res;
                return res;
            }
            var parent = string.Join(Resources.NodeLibrary_PathSeparator, gp.Take(gp.Length - 1));
            var parentNode = GetNodeForGroup(cache, tv, parent);
            res = new TreeNode(gp[gp.Length - 1], 0, 0);
            // The insertion index skips the leading children whose Tag is null. A new folder
            // therefore lands after the existing folders but before any node-type entries already
            // under the parent.
            int i = 0;
            while(parentNode.Nodes.Count > i && parentNode.Nodes[i].Tag == null)
                i++;
            parentNode.Nodes.Insert(i, res);
            cache[g] = res;
            return res;
        }

        private TreeView CreateTreeView()
        {
            var result = new TreeView { BorderStyle = BorderStyle.None };
            // Image indices used throughout: 0 is a closed folder, 1 an open folder, 2 a node
            // type.
            var imageList = new ImageList();
            imageList.ImageSize = new Size(16, 16);
            imageList.ColorDepth = ColorDepth.Depth32Bit;
            imageList.Images.Add(Resources.img_Folder_closed);
            imageList.Images.Add(Resources.img_Folder_open);
            imageList.Images.Add(Resources.img_Node);
            result.ImageList = imageList;
            // Expand and collapse swap the folder icon; only folders have children, so node-type
            // icons stay at index 2.
            result.AfterExpand += (sender, args) =>
            {
                args.Node.ImageIndex = 1;
                args.Node.SelectedImageIndex = 1;
            };
            result.AfterCollapse += (sender, args) =>
            {
                args.Node.ImageIndex = 0;
                args.Node.SelectedImageIndex = 0;
            };
            var groups = core.Runtime.NodeFactory.NodeIDsByGroup;
            // Groups are processed in sorted key order, and types within a group keep the
            // factory's order.
            var nodeGroups = groups.Select(kvp => kvp.Key).OrderBy(k => k).ToList();
            var cache = new Dictionary<string, TreeNode>();
            foreach (var nodeGroup in nodeGroups)
            {
                var typeList = groups[nodeGroup];
                var nodes = new List<TreeNode>();
                foreach (var type in typeList)
                {
                    var nodeInfo = NodeInfoAttribute.FromNode(type);
                    // Shows the NodeInfoAttribute caption when there is one, otherwise the type's
                    // full name.
                    TreeNode node = null == nodeInfo ? new TreeNode(type.FullName, 2, 2)
                        : new TreeNode(nodeInfo.Caption, 2, 2);
                    node.Tag = type;
                    nodes.Add(node);
                }
                // Type entries are appended at the end of the folder; subfolders created later are
                // inserted ahead of them by GetNodeForGroup.
                var parentNode = GetNodeForGroup(cache, result, nodeGroup);
                parentNode.Nodes.AddRange(nodes.ToArray());
            }
            result.Dock = DockStyle.Fill;
            result.ItemDrag += (sender, e) =>
            {
                var stv = sender as TreeView;
                var tn = (TreeNode) e.Item;
                if (tn != null)
                {
                    // Only node-type entries start a drag. The payload is a DefaultNodeFactory for
                    // that type, wrapped by DragAndDropHelper and offered as a move.
                    if (tn.Tag is Type)
                    {
                        var nf = new DefaultNodeFactory((Type) tn.Tag, core.Runtime.NodeFactory);
                        stv.DoDragDrop(DragAndDropHelper.StartDragAndDrop(nf), DragDropEffects.Move);
                    }
                }
            };
            result.MouseClick += (sender, e) =>
            {
                if (e.Button == MouseButtons.Right)
                    ShowNodeContextMenu((TreeView)sender, e.Location);
            };

            result.NodeMouseHover += (sender, e) =>
                {
                    if (NodeTypeHover != null)
                        NodeTypeHover(this, new NodeTypeHoverEventArgs(e.Node != null ? e.Node.Tag as Type : null));
                };
            result.MouseLeave += (sender, args) =>
                {
                    if (NodeTypeHover != null)
                        NodeTypeHover(this, new NodeTypeHoverEventArgs(null));
                };

            result.ExpandAll();
            return result;
        }

        void ShowNodeContextMenu(TreeView stv, Point clickLocation)
        {
            // Right-clicks that miss a node or hit a folder open no menu.
            var tn = stv.GetNodeAt(clickLocation);
            if (tn == null || !(tn.Tag is Type)) return;

            var cms = new ContextMenuStrip();
            var menuItem = new ToolStripMenuItem(Resources.ViewNodeLib_Help, Resources.img_Help);
            // Each handler captures tn, so the menu acts on the node under the click rather than
            // on the selection.
            menuItem.Click += (param0, param1) =>
                {
                    // Assumes the help view is registered; its help control is created on first use.
                    var help = (ViewHelp)core.GetView(ViewHelp.ID);
                    help.HelpView.ShowNodeHelp((Type)tn.Tag);
                    if (!help.Visible) help.Show(core.GuiHost.DockPanel);
                };
            cms.Items.Add(menuItem);
            menuItem = new ToolStripMenuItem(Resources.ViewNodeLib_GenerateHelpFile);
            menuItem.Click += (param0, param1) => GenerateHelpFile((Type)tn.Tag);
            cms.Items.Add(menuItem);
            menuItem = new ToolStripMenuItem(Resources.ViewNodeLib_EditHelpFile);
            menuItem.Click += (param0, param1) =>
                                  {
                                      var infoForm = new NodeTypeInfoForm(core);
                                      infoForm.ShowFor((Type) tn.Tag);
                                  };
            cms.Items.Add(menuItem);
            cms.Show(stv, clickLocation);
        }

        void GenerateHelpFile(Type nodeType)
        {
            // Yes writes to the path the generator derives from the core, then shows the result in
            // the help view. No lets the user pick a file, defaulting to the type's full name plus
            // .xml. Cancel does nothing.
            var result = MessageBox.Show(Resources.ViewNodeLib_HelpFileGeneration_MsgBox,
                                         Resources.ViewNodeLib_GenerateHelpFile,
                                         MessageBoxButtons.YesNoCancel,
                                         MessageBoxIcon.Question);
            var gen = new NodeHelpFileGenerator(nodeType);
            if (result == DialogResult.No)
            {
                var sfd = new SaveFileDialog { Title = Resources.ViewNodeLib_GenerateHelpFile, Filter = Resources.ViewNodeLib_HelpFileFilter, OverwritePrompt = true, FileName = nodeType.FullName + ".xml" };
                var r2 = sfd.ShowDialog();
                if (r2 == DialogResult.OK)
                {
                    gen.WriteFile(sfd.FileName);
                }
            }
            else if (result == DialogResult.Yes)
            {
                var outpath = gen.GenerateHelpFilePath(core);
                // A null path means no help location could be found, so nothing is written.
                if (null == outpath)
                {
                    MessageBox.Show(Resources.ViewNodeLib_HelpPathNotFound, Resources.ViewNodeLib_HelpFileWriteError, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                var dir = System.IO.Path.GetDirectoryName(outpath);
                if (!System.IO.Directory.Exists(dir))
                {
                    // Only an IOException from creating the directory is reported, and the method
                    // then returns without writing.
                    try
                    {
                        System.IO.Directory.CreateDirectory(dir);
                    }
                    catch(System.IO.IOException)
                    {
                        MessageBox.Show(Resources.ViewNodeLibrary_GenerateHelpFile_CreatingDirectoryFailed + "\n\n" + dir, Resources.ViewNodeLibrary_GenerateHelpFile_CreateDirectory, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return;
                    }
                }
                // An existing file is overwritten only after the user confirms with OK.
                if (System.IO.File.Exists(outpath))
                {
                    var r2 = MessageBox.Show(string.Format(Resources.ViewNodeLib_HelpFileGeneration_Overwrite, outpath), Resources.ViewNodeLib_GenerateHelpFile, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                    if (r2 == DialogResult.OK)
                    {
                        gen.WriteFile(outpath);
                    }
                }
                else
                {
                    gen.WriteFile(outpath);
                }
                                
                // Show Generated Documentation in HelpView
                var help = (ViewHelp)core.GetView(ViewHelp.ID);
                // Runs even when the overwrite was declined, showing whatever help exists for the
                // type.
                help.HelpView.ShowNodeHelp(nodeType);
                if (!help.Visible) help.Show(core.GuiHost.DockPanel);
            }
        }
    }

    /// <summary>
    /// Carries the hovered node type, or null when no type is hovered.
    /// </summary>
    internal class NodeTypeHoverEventArgs: EventArgs
    {
        private readonly Type nodeType;

        public NodeTypeHoverEventArgs(Type nodeType)
        {
            this.nodeType = nodeType;
        }

        public Type NodeType
        {
            get { return nodeType; }
        }
    }
}
