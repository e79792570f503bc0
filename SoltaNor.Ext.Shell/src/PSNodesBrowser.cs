/*
 * A WinForms user control that lists PowerShell script files, functions and cmdlets in one grouped
 * list view and raises PSNodeDrag when an entry is dragged. All three kinds share the psNodes
 * list; each Update* method removes only entries of its own kind before re-adding them, and
 * UpdateList then rebuilds every list item from the whole list. Script files are read
 * synchronously from rootPath. Functions and cmdlets load through ShellTools' async callbacks, and
 * only when ShellRegistry.Shell is set. A file watcher on rootPath refreshes the script entries
 * whenever a .ps1 file changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Management.Automation;
using System.Windows.Forms;
using SoltaNor.Ext.Shell.Properties;

namespace SoltaNor.Ext.Shell
{
    public class PSNodesBrowser : UserControl
    {
        /// <summary>
        /// Mixed list of all node kinds; removing by Typ before refilling keeps the other kinds
        /// intact across partial refreshes.
        /// </summary>
        private readonly List<PSNodeDescriptor> psNodes = new List<PSNodeDescriptor>();
        private readonly string rootPath;

        public PSNodesBrowser(string rootPath)
        {
            this.InitializeComponent();
            this.rootPath = rootPath;
            // InitializeComponent creates the watcher without a path, so it only observes the
            // directory once this assignment runs.
            this.rootPathWatcher.Path = rootPath;
        }


        public event EventHandler<PSNodeDragEventArgs> PSNodeDrag;

        /// <summary>
        /// The list view is passed as the drag source; with no subscribers nothing is raised.
        /// </summary>
        protected void OnScriptNodeDrag(PSNodeDescriptor descriptor)
        {
            if (this.PSNodeDrag != null)
            {
                this.PSNodeDrag(this, new PSNodeDragEventArgs(descriptor, this.listView));
            }
        }


        /// <summary>
        /// Scripts load first and synchronously, then functions, then cmdlets through chained
        /// callbacks, and the list is redrawn once at the end. If ShellRegistry.Shell is null,
        /// UpdateFunctions returns without calling its callback, so no redraw follows.
        /// </summary>
        public void UpdateNodeList()
        {
            this.UpdateScriptFiles();
            this.UpdateFunctions(() => this.UpdateCommandlets(this.UpdateList));
        }


        /// <summary>
        /// Wired to Changed, Created and Deleted; the whole directory is rescanned rather than
        /// applying the single reported change.
        /// </summary>
        private void rootPathWatcher_All(object sender, FileSystemEventArgs e)
        {
            this.UpdateScriptFiles();
            this.UpdateList();
        }


        private void rootPathWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            this.UpdateScriptFiles();
            this.UpdateList();
        }


        /// <summary>
        /// An unknown type yields null, so the item is added without a group.
        /// </summary>
        private ListViewGroup GetNodeGroup(PSNodeTyp typ)
        {
            switch (typ)
            {
                case PSNodeTyp.Commandlet:
                    return this.listView.Groups["lvgCommandlets"];
                case PSNodeTyp.Function:
                    return this.listView.Groups["lvgFunctions"];
                case PSNodeTyp.ExternalScript:
                    return this.listView.Groups["lvgExternalScripts"];
            }

            return null;
        }


        /// <summary>
        /// These captions fill the item's second column.
        /// </summary>
        private static string GetNodeGroupCaption(PSNodeTyp typ)
        {
            switch (typ)
            {
                case PSNodeTyp.Commandlet:
                    return "Commandlet";
                case PSNodeTyp.Function:
                    return "Funktion";
                case PSNodeTyp.ExternalScript:
                    return "Scriptdatei";
            }

            return "Unbekannt";
        }


        private void listView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Tag holds the descriptor that UpdateList attached to each item.
            var lvi = (ListViewItem) e.Item;
            var descriptor = (PSNodeDescriptor) lvi.Tag;
            this.OnScriptNodeDrag(descriptor);
        }


        private void btnOpenNodesDir_Click(object sender, EventArgs e)
        {
            // The directory path itself is passed to Process.Start.
            Process.Start(this.rootPath);
        }


        private void btnUpdateCommandlets_Click(object sender, EventArgs e)
        {
            this.UpdateCommandlets(this.UpdateList);
        }


        private void btnUpdateFunctions_Click(object sender, EventArgs e)
        {
            this.UpdateFunctions(this.UpdateList);
        }


        private void UpdateScriptFiles()
        {
            this.psNodes.RemoveAll(d => d.Typ == PSNodeTyp.ExternalScript);
            // Only the top level of rootPath is searched; the file name without extension is
            // shown, and the full path becomes the identifier.
            string[] pathList = Directory.GetFiles(this.rootPath, "*.ps1");
            foreach (string path in pathList)
            {
                string name = Path.GetFileNameWithoutExtension(path);
                this.psNodes.Add(new PSNodeDescriptor(name, path, PSNodeTyp.ExternalScript));
            }
        }


        private void UpdateCommandlets(MethodInvoker callback)
        {
            if (ShellRegistry.Shell == null)
            {
                return;
            }

            // The result passed in e is not read here; the cmdlets are fetched again through
            // ShellTools.GetCommands.
            ShellTools.GetCommandsAsync<CmdletInfo>(this, e =>
                {
                    this.psNodes.RemoveAll(d => d.Typ == PSNodeTyp.Commandlet);
                    foreach (CmdletInfo cmdlet in ShellTools.GetCommands<CmdletInfo>())
                    {
                        this.psNodes.Add(new PSNodeDescriptor(cmdlet.Name, ShellTools.GetCommandIdentifier(cmdlet), PSNodeTyp.Commandlet));
                    }
                    // The callback is optional, so a null one just ends the refresh.
                    if (callback != null)
                    {
                        callback();
                    }
                });
        }


        private void UpdateFunctions(MethodInvoker callback)
        {
            if (ShellRegistry.Shell == null)
            {
                return;
            }

            ShellTools.GetCommandsAsync<FunctionInfo>(this, e =>
            {
                this.psNodes.RemoveAll(d => d.Typ == PSNodeTyp.Function);
                foreach (FunctionInfo function in e)
                {
                    this.psNodes.Add(new PSNodeDescriptor(function.Name, ShellTools.GetCommandIdentifier(function), PSNodeTyp.Function));
                }
                if (callback != null)
                {
                    callback();
                }
            });
        }


        private void UpdateList()
        {
            this.UpdateList(null);
        }


        private delegate bool Selector(PSNodeDescriptor descr);


        /// <summary>
        /// Items are built only when filter is null; for any other value the view is cleared and
        /// left empty.
        /// </summary>
        private void UpdateList(string filter)
        {
            var liList = new List<ListViewItem>();
            foreach (PSNodeDescriptor node in this.psNodes)
            {
                if (filter == null)
                {
                    var li = new ListViewItem(new[] { node.Name, GetNodeGroupCaption(node.Typ) })
                    {
                        // The enum name matches the key names set on imageList, which picks the
                        // icon for each kind.
                        ImageKey = Enum.GetName(typeof(PSNodeTyp), node.Typ), 
                        Group = this.GetNodeGroup(node.Typ), 
                        Tag = node
                    };
                    liList.Add(li);
                }
            }
            // The items are collected first and then swapped in with a single AddRange.
            this.listView.Items.Clear();
            this.listView.Items.AddRange(liList.ToArray());
        }


        /// <summary>
        /// components owns the image list, so disposing it releases the icons too.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            this.components = new Container();
            var resources = new ComponentResourceManager(typeof(PSNodesBrowser));
            this.rootPathWatcher = new FileSystemWatcher();
            this.listView = new ListView();
            this.colName = new ColumnHeader();
            this.colTyp = new ColumnHeader();
            this.imageList = new ImageList(this.components);
            this.panelTop = new Panel();
            this.btnOpenNodesDir = new Button();
            this.btnUpdateCommandlets = new Button();
            this.btnUpdateFunctions = new Button();
            ((ISupportInitialize)(this.rootPathWatcher)).BeginInit();
            this.panelTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // rootPathWatcher
            // 
            this.rootPathWatcher.EnableRaisingEvents = true;
            this.rootPathWatcher.Filter = "*.ps1";
            this.rootPathWatcher.SynchronizingObject = this;
            this.rootPathWatcher.Changed += this.rootPathWatcher_All;
            this.rootPathWatcher.Created += this.rootPathWatcher_All;
            this.rootPathWatcher.Deleted += this.rootPathWatcher_All;
            this.rootPathWatcher.Renamed += this.rootPathWatcher_Renamed;
            // 
            // listView
            // 
            this.listView.BorderStyle = BorderStyle.None;
            this.listView.Columns.AddRange(new[] { this.colName, this.colTyp });
            resources.ApplyResources(this.listView, "listView");
            this.listView.Groups.AddRange(new[]
                {
                    ((ListViewGroup)(resources.GetObject("listView.Groups"))),
                    ((ListViewGroup)(resources.GetObject("listView.Groups1"))),
                    ((ListViewGroup)(resources.GetObject("listView.Groups2")))
                });
            this.listView.HoverSelection = true;
            this.listView.MultiSelect = false;
            this.listView.Name = "listView";
            this.listView.SmallImageList = this.imageList;
            this.listView.Sorting = SortOrder.Ascending;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = View.Details;
            this.listView.ItemDrag += this.listView_ItemDrag;
            // 
            // colName
            // 
            resources.ApplyResources(this.colName, "colName");
            // 
            // colTyp
            // 
            resources.ApplyResources(this.colTyp, "colTyp");
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "Commandlet");
            this.imageList.Images.SetKeyName(1, "Function");
            this.imageList.Images.SetKeyName(2, "ExternalScript");
            // 
            // panelTop
            // 
            this.panelTop.Controls.Add(this.btnOpenNodesDir);
            this.panelTop.Controls.Add(this.btnUpdateCommandlets);
            this.panelTop.Controls.Add(this.btnUpdateFunctions);
            resources.ApplyResources(this.panelTop, "panelTop");
            this.panelTop.Name = "panelTop";
            // 
            // btnOpenNodesDir
            // 
            resources.ApplyResources(this.btnOpenNodesDir, "btnOpenNodesDir");
            this.btnOpenNodesDir.Image = Resources.OpenNodesDir;
            this.btnOpenNodesDir.Name = "btnOpenNodesDir";
            this.btnOpenNodesDir.UseVisualStyleBackColor = true;
            this.btnOpenNodesDir.Click += this.btnOpenNodesDir_Click;
            // 
            // btnUpdateCommandlets
            // 
            resources.ApplyResources(this.btnUpdateCommandlets, "btnUpdateCommandlets");
            this.btnUpdateCommandlets.Image = Resources.UpdateCommandlet;
            this.btnUpdateCommandlets.Name = "btnUpdateCommandlets";
            this.btnUpdateCommandlets.UseVisualStyleBackColor = true;
            this.btnUpdateCommandlets.Click += this.btnUpdateCommandlets_Click;
            // 
            // btnUpdateFunctions
            // 
            resources.ApplyResources(this.btnUpdateFunctions, "btnUpdateFunctions");
            this.btnUpdateFunctions.Image = Resources.UpdateFunction;
            this.btnUpdateFunctions.Name = "btnUpdateFunctions";
            this.btnUpdateFunctions.UseVisualStyleBackColor = true;
            this.btnUpdateFunctions.Click += this.btnUpdateFunctions_Click;
            // 
            // PSNodesBrowser
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.listView);
            this.Controls.Add(this.panelTop);
            this.Name = "PSNodesBrowser";
            ((ISupportInitialize)(this.rootPathWatcher)).EndInit();
            this.panelTop.ResumeLayout(false);
            this.ResumeLayout(false);

        }


        private IContainer components;

        /// <summary>
        /// Filters on *.ps1, the same pattern UpdateScriptFiles uses. SynchronizingObject is this
        /// control, so its handlers run on the UI thread.
        /// </summary>
        private FileSystemWatcher rootPathWatcher;

        private ListView listView;

        private ImageList imageList;

        private Panel panelTop;

        private Button btnUpdateFunctions;

        private Button btnUpdateCommandlets;

        private ColumnHeader colName;

        private ColumnHeader colTyp;

        private Button btnOpenNodesDir;
    }
}
