/*
 * Shows a tree with two branches, one for the system module library folder and one for the user
 * library folder, listing subfolders and .dyn module files. Initialize has to be called after
 * construction: it reads both paths from the GUICore's configuration, builds the tree and starts
 * watching the user folder. Each .dyn file is read into a ModuleNodeDescriptor that is stored in
 * its node's Tag, and handlers use it for the description label, drag and drop and opening. File
 * system changes rebuild only the user branch, on the control's thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using SoltaNor.Ext.Shell;
using SoltaNor.Ext.Visual;
using SoltaNor.WinApp.Properties;

namespace SoltaNor.WinApp.Views {
    using TreeNodeDictionary = System.Collections.Generic.Dictionary<string, TreeNode>;

    internal partial class ModuleLibrary : UserControl {

        #region Private Fields
        private GUICore core;
        private FileSystemWatcher fswUser;

        /// <summary>
        /// Maps full paths of folders and .dyn files to their nodes; CreateDirNode and
        /// CreateFileNode fill it for both branches, and every user reload clears it and seeds it
        /// again with the user root.
        /// </summary>
        private readonly TreeNodeDictionary lookup = new TreeNodeDictionary();

        private TreeNode systemRoot, userRoot;
        #endregion

        #region Paths
        public string SystemLibraryPath { get; private set; }
        public string UserLibraryPath { get; private set; }
        #endregion

        #region Constructor
        public ModuleLibrary() {
            InitializeComponent();
            // The node constructors and the expand and collapse handlers refer to these images by
            // index, in this add order: 0 closed folder, 1 open folder, 2 module, 3 system root, 4
            // user root.
            imageList.Images.Add(Resources.img_Folder_closed);
            imageList.Images.Add(Resources.img_Folder_open);
            imageList.Images.Add(Resources.ico_DNModule);
            imageList.Images.Add(Resources.img_System2);
            imageList.Images.Add(Resources.img_User);
        }
        #endregion

        #region Public API
        /// <summary>
        /// Either path may be null or point to a missing folder; that branch then stays empty, and
        /// a missing user folder also means no watcher is started.
        /// </summary>
        public void Initialize(GUICore core) {
            this.core = core;
            this.SystemLibraryPath = core.Runtime.Configuration.SystemModuleLibraryPath;
            this.UserLibraryPath = core.Runtime.Configuration.WorkspaceModuleLibraryPath;

            this.LoadInitialTree();
            this.StartListening();
        }
        #endregion

        #region Events

        /// <summary>
        /// The two roots keep their own icons (3 and 4); other folders switch back to the closed
        /// folder image, index 0.
        /// </summary>
        private void TreeViewAfterCollapseHandler(object sender, TreeViewEventArgs e) {
            if (e.Node == systemRoot || e.Node == userRoot)
                return;
            e.Node.ImageIndex = 0;
            e.Node.SelectedImageIndex = 0;
        }

        private void TreeViewAfterExpandHandler(object sender, TreeViewEventArgs e) {
            if (e.Node == systemRoot || e.Node == userRoot)
                return;
            e.Node.ImageIndex = 1;
            e.Node.SelectedImageIndex = 1;
        }

        // Build the tree's structur when initializing the control
        private void LoadInitialTree() {
            // Clearing first lets the whole tree be rebuilt from scratch, with fresh root nodes.
            treeView.Nodes.Clear();

            systemRoot = new TreeNode(Resources.ModuleLibrary_SystemBranch, 3, 3) { Name = "sys" };
            userRoot = new TreeNode(Resources.ModuleLibrary_UserBranch, 4, 4) { Name = "user" };

            treeView.Nodes.AddRange(new[] { systemRoot, userRoot });

            if (SystemLibraryPath != null && Directory.Exists(SystemLibraryPath))
                LoadSystemLibrary();
            if (UserLibraryPath != null && Directory.Exists(UserLibraryPath))
                LoadUserLibrary();
        }

        private void LoadSystemLibrary() {
            this.ParseFolder(systemRoot, SystemLibraryPath);
        }

        private void LoadUserLibrary() {
            // A reload throws away the whole user branch and its lookup entries, then parses the
            // folder again, so nodes made before the reload are no longer in the tree.
            this.lookup.Clear();
            this.lookup[UserLibraryPath] = userRoot;

            userRoot.Nodes.Clear();
            this.ParseFolder(userRoot, UserLibraryPath);
        }

        // Recursively parse a folder and add its sub branches and .dyn files to the current TreeView
        private void ParseFolder(TreeNode tn, string path) {
            // Subfolders are added before files, and each group is sorted by full path, so a
            // folder "b" comes before a file "a.dyn" under the same parent. The recursion goes
            // through CreateDirNode.
            var aDirs = Directory.GetDirectories(path);
            foreach (var sDir in aDirs.OrderBy(d => d)) {
                this.CreateDirNode(tn, sDir);
            }

            // Only files with the .dyn extension in this folder itself become nodes; deeper files
            // are reached through the subfolder recursion.
            var aFiles = Directory.GetFiles(path, "*.dyn", System.IO.SearchOption.TopDirectoryOnly);
            foreach (var sFile in aFiles.OrderBy(f => f)) {
                this.CreateFileNode(tn, sFile);
            }
        }

        private void CreateDirNode(TreeNode parent, string fullPath) {
            var tn = new TreeNode(Path.GetFileName(fullPath), 0, 0);
            this.lookup[fullPath] = tn;
            parent.Nodes.Add(tn);

            this.ParseFolder(tn, fullPath);
        }

        private void CreateFileNode(TreeNode parent, string fullPath) {
            var desc = new ModuleNodeDescriptor(fullPath);

            var tn = new TreeNode(desc.Name, 2, 2);
            // For a module named "Adder" the tooltip reads "Adder", then a new line, then the
            // localized description label, ": " and the module's description.
            tn.ToolTipText = string.Format("{0}{1}{2}: {3}", desc.Name, Environment.NewLine, Resources.Description, desc.Description);
            tn.Tag = desc;

            this.lookup[fullPath] = tn;
            parent.Nodes.Add(tn);
        }

        // Reloads the user library whenever something changes in its folder
        private void StartListening() {
            if (this.UserLibraryPath == null || !Directory.Exists(this.UserLibraryPath))
                return;
            // A missing folder is not watched, since setting Path to a missing directory throws.
            fswUser = new FileSystemWatcher();
            fswUser.Path = this.UserLibraryPath;
            fswUser.IncludeSubdirectories = true;
            fswUser.Filter = "*";
            // Changed is not subscribed, so only create, rename and delete events lead to a
            // reload, and each one rebuilds the whole user branch.
            fswUser.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.DirectoryName;

            fswUser.Created += (this.FileSystemEventHandler);
            fswUser.Renamed += (this.FileSystemEventHandler);
            fswUser.Deleted += (this.FileSystemEventHandler);
            fswUser.EnableRaisingEvents = true;
        }

        private void FileSystemEventHandler(object sender, EventArgs e) {
            // The handler passes itself to InvokeAsync with the same sender and arguments; when
            // that returns true this call stops and the reload is left to the call made through
            // the helper.
            if (GuiThreadHelper.InvokeAsync(this, new EventHandler(this.FileSystemEventHandler), new object[] { sender, e }))
                return;
            this.LoadUserLibrary();
        }

        private void TreeViewItemDragHandler(object sender, ItemDragEventArgs e) {
            var tn = (TreeNode)e.Item;
            // Only module leaves carry a descriptor in Tag; folders and the two roots are not
            // draggable.
            if (tn == null || !(tn.Tag is ModuleNodeDescriptor))
                return;

            // dragging a module starts a drag and drop of a sub graph node
            var desc = (ModuleNodeDescriptor)tn.Tag;
            // The dragged factory builds an NSubGraph node from the module's file path, using the
            // runtime's node factory.
            var nodeFactory = new SubGraphNodeFactory(typeof(Core.Nodes.NSubGraph),
                                                      core.Runtime.NodeFactory,
                                                      desc.FullPath);
            this.DoDragDrop(DragAndDropHelper.StartDragAndDrop(nodeFactory), DragDropEffects.Move);
        }

        private void TreeViewDoubleClickHandler(object sender, EventArgs e) {
            if (treeView.SelectedNode == null)
                return;

            var desc = treeView.SelectedNode.Tag as ModuleNodeDescriptor;
            if (desc == null)
                return;

            // Opening goes through the GUICore, so a double-click on a folder or root does
            // nothing.
            core.Open(desc.FullPath);
        }

        private void TreeViewAfterSelectHandler(object sender, TreeViewEventArgs e) {
            var desc = e.Node.Tag as ModuleNodeDescriptor;
            // Selecting a folder or root clears the description label.
            this.lblDescription.Text = desc != null ? desc.Description : "";
        }
        private void tsbCollappsed_Click(object sender, EventArgs e) {
            treeView.ExpandAll();
        }
        private void tsbExpanded_Click(object sender, EventArgs e) {
            treeView.CollapseAll();
        }

        #endregion

        #region Structures
        /// <summary>
        /// Reads a .dyn file's project version, graph name and graph description without loading
        /// the whole graph.
        /// </summary>
        private class ModuleNodeDescriptor {
            public string FullPath { get; private set; }
            public string Name { get; private set; }
            public string Description { get; private set; }

            public float Version { get; private set; }


            public ModuleNodeDescriptor(string fullPath) {
                this.FullPath = fullPath;

                // The message gets the file name and is used whenever the project, graph or name
                // element cannot be found.
                string structurError = string.Format(Resources.ModuleNodeDescriptor_UnknownXmlStructur, Path.GetFileName(fullPath));
                try {
                    using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(fullPath)) {
                        // Read the version number of the .dyn file (project version)
                        if (!reader.ReadToFollowing("project", SoltaNor.Persistence.Xml.NS))
                            throw new Exception(structurError);
                        // Version attribute type is a float and U.S. culture is used to
                        // specify the decimal separator.
                        float value;
                        // Version stays 0 if the attribute is missing or cannot be parsed; "1.5"
                        // parses as 1.5 whatever the machine's culture is.
                        if (reader.MoveToAttribute("version") &&
                            reader.ReadAttributeValue() &&
                            float.TryParse(reader.Value,
                                  System.Globalization.NumberStyles.Float,
                                  System.Globalization.CultureInfo.InvariantCulture,
                                  out value)) {
                            this.Version = value;
                        }

                        // Go to the module name and description
                        if (!reader.ReadToFollowing("graph", SoltaNor.Persistence.Xml.NS) ||
                            !reader.ReadToFollowing("name", SoltaNor.Persistence.Xml.NS))
                            throw new Exception(structurError);
                        // The name is taken from the first name element that follows the graph
                        // element. If no description element follows, ReadElementString fails and
                        // the catch below takes over.
                        Name = reader.ReadElementString("name", SoltaNor.Persistence.Xml.NS).Trim();
                        reader.ReadToFollowing("description", SoltaNor.Persistence.Xml.NS);
                        Description = reader.ReadElementString("description", SoltaNor.Persistence.Xml.NS).Trim();
                    }
                } catch(Exception e) {
                    // A file that cannot be read still shows up, for example "Adder.dyn" as "Adder
                    // *", with the error message as its description.
                    Name = Path.GetFileNameWithoutExtension(fullPath) + " *";
                    Description = e.Message;
                }

                // A version other than the current storage format is added to the name, for
                // example " (ver. 1.5)". A file whose version was never read shows " (ver. 0.0)"
                // unless FORMAT_VERSION is 0.
                if (this.Version != SoltaNor.Core.XmlGraphStorage.FORMAT_VERSION)
                    Name += string.Format(" (ver. {0:0.0})", this.Version);
            }

        }
        #endregion
    }
}
