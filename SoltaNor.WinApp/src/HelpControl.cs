/*
 * Shows the help folder in a user control. A table-of-contents tree is built from files on disk,
 * and the selected page opens in an embedded WebBrowser. The constructor gets a configuration,
 * either from the core or rebuilt from the startup settings. It then finds the culture folders
 * under the help path, picks a culture and fills the tree. Each tree node's Name holds the file
 * path it opens, so selecting a node just navigates to that path. Every lookup goes through
 * GetCultureSpecificPath, which falls back along the culture's parent chain down to the base
 * folder. Changing the language rebuilds the tree and reopens the current page in the new culture.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using SoltaNor.Core;
using SoltaNor.Persistence;
using SoltaNor.WinApp.Properties;
using Array = System.Array;

namespace SoltaNor.WinApp {
    internal class HelpControl : UserControl {
        /// <summary>
        /// Landing page of the help root and of each folder; folder nodes link to it, and file
        /// listing skips it.
        /// </summary>
        private const string ROOT_FILE = "index.html";

        private const string APP_FOLDER = "app";

        private const string CORE_FOLDER = "core";

        private const string NODES_FOLDER = "nodes";

        /// <summary>
        /// Page shown when a node's help page can't be found; it is looked up per culture like any
        /// other page.
        /// </summary>
        private const string DOCUMENT_NOT_FOUND = "not_found.htm";

        private readonly GUICore core;

        private readonly IConfiguration config;

        /// <summary>
        /// Cultures that have a folder directly under the help path; stays null until
        /// InitializeCulture runs.
        /// </summary>
        private HashSet<CultureInfo> availableCultures;

        private IContainer components;

        private Splitter splitter;

        private TreeView treeContent;

        private ImageList imgLst;

        private WebBrowser web;

        private ToolStrip toolStrip;

        private ToolStripButton tsbNavBack;

        private ToolStripButton tsbNavForward;

        private ToolStripComboBox tscmbLanguage;

        private ToolStripButton tsbRefresh;

        private ToolStripLabel tslTitle;

        private ToolStripButton tsbFind;

        private ToolStripButton tsbHome;

        private ToolStripButton tsbZoomIn;

        private ToolStripButton tsbZoomOut;

        private ToolStripLabel tslCulture;

        private ToolStripLabel tslLanguage;

        /// <summary>
        /// Starts as the UI culture, so a culture-setter call with this same culture returns early
        /// without building the tree.
        /// </summary>
        private CultureInfo currentCulture = Thread.CurrentThread.CurrentUICulture;

        /// <summary>
        /// Zoom factor where 1 means 100%; kept between 0.1 and 16 by the Zoom setter.
        /// </summary>
        private float zoom = 1f;

        /// <summary>
        /// Without an application context there is no configuration, so the constructor loads no
        /// help at all.
        /// </summary>
        private bool ProgramContextAvailable {
            get { return Program.AppContext != null; }
        }

        public CultureInfo CurrentCulture {
            get { return currentCulture; }
            set {
                if (value == null) {
                    throw new ArgumentNullException();
                }
                // A culture is ignored silently if it equals the current one or has no help
                // folder.
                if (Equals(currentCulture, value)) {
                    return;
                }
                if (!availableCultures.Contains(value)) {
                    return;
                }
                // The field is assigned before the combo box is updated, because selecting an item
                // raises SelectedIndexChanged, which calls this setter again; the Equals check
                // then ends that inner call at once.
                currentCulture = value;
                ShowCurrentLanguageInUI();
                // The tree is rebuilt before the page is switched, since both resolve paths
                // through the new culture.
                InitializeContentTree();
                TryShowPageInCurrentLanguage();
            }
        }

        private void ShowCurrentLanguageInUI() {
            foreach (Language lang in tscmbLanguage.Items) {
                if (currentCulture.Equals(lang.CultureInfo)) {
                    tscmbLanguage.SelectedItem = lang;
                    break;
                }
            }
        }

        public HelpControl() : this(null) {}

        public HelpControl(GUICore core) {
            this.core = core;
            if (ProgramContextAvailable) {
                if (core != null) {
                    // With a core, its runtime configuration is shared; otherwise one is built
                    // from the startup paths and its "runtime" settings group is restored from the
                    // settings file.
                    config = core.Runtime.Configuration;
                } else {
                    config = new DefaultConfiguration(Program.AppContext.StartupSettings.SystemPath, Program.AppContext.StartupSettings.WorkspacePath);
                    var settings = new SettingsManager(config.SettingsPath);
                    settings.RegisterGroup("runtime");
                    ((IStorable) config).OnRestore(settings.GetReader("runtime"));
                }
            }
            InitializeComponent();
            // Back and forward buttons follow the browser's own history state.
            web.CanGoBackChanged += (sender, args) => tsbNavBack.Enabled = web.CanGoBack;
            web.CanGoForwardChanged += (sender, args) => tsbNavForward.Enabled = web.CanGoForward;
            if (ProgramContextAvailable) {
                InitializeCulture();
                // Must run after InitializeCulture, because the culture setter checks
                // availableCultures.
                ChooseCurrentCulture();
                if (IsHelpAvailable) {
                    InitializeContentTree();
                    NavigateHome();
                }
            }
        }

        private bool IsHelpAvailable {
            // An empty relative path resolves to the culture folder itself, so this is true if any
            // folder in the culture's fallback chain exists, the base folder included.
            get { return GetCultureSpecificPath("", CurrentCulture) != null; }
        }

        private void ChooseCurrentCulture() {
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            // Walks up the parent chain, e.g. de-CH, de, then invariant; the invariant culture's
            // parent is itself, so the loop stops there. If even that has no folder, the setter
            // ignores it and the UI culture stays current.
            while (!availableCultures.Contains(culture) && !CultureInfo.InvariantCulture.Equals(culture)) {
                culture = culture.Parent;
            }
            CurrentCulture = culture;
        }

        private void NavigateHome() {
            try {
                // A failure here leaves the browser empty rather than breaking control
                // construction.
                Navigate(GetCultureSpecificPath(ROOT_FILE, CurrentCulture));
            }
            catch (Exception) {
                // ignored
            }
        }

        private string HelpBasePath {
            get { return config.HelpPath; }
        }

        private string AppFolder {
            get { return GetCultureSpecificPath(APP_FOLDER, CurrentCulture); }
        }

        private string CoreFolder {
            get { return GetCultureSpecificPath(CORE_FOLDER, CurrentCulture); }
        }

        private string NodesFolder {
            get { return GetCultureSpecificPath(NODES_FOLDER, CurrentCulture); }
        }

        private void InitializeCulture() {
            availableCultures = new HashSet<CultureInfo>();
            CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
            foreach (CultureInfo culture in cultures) {
                // The invariant culture has an empty name, so it maps to the help base folder
                // itself and is listed as "Default".
                if (Directory.Exists(Path.Combine(HelpBasePath, culture.Name))) {
                    availableCultures.Add(culture);
                    tscmbLanguage.Items.Add(new Language {CultureInfo = culture});
                }
            }
            tslLanguage.Enabled = true;
            tscmbLanguage.Enabled = true;
        }

        private string GetCultureSpecificPath(string relativePath, CultureInfo culture) {
            CultureInfo c = culture;
            do {
                // Example for "nodes" with de-CH: tries base\de-CH\nodes, then base\de\nodes, then
                // base\nodes, and returns null if none of them exists as a file or folder.
                string dir = (CultureInfo.InvariantCulture.Equals(c) ? HelpBasePath : Path.Combine(HelpBasePath, c.Name));
                string path = Path.Combine(dir, relativePath);
                if (File.Exists(path) || Directory.Exists(path)) {
                    return path;
                }
                // Null after the invariant step ends the loop; cultures whose parent chain skips a
                // level are still caught at the base folder.
                c = (CultureInfo.InvariantCulture.Equals(c) ? null : c.Parent);
            } while (c != null);
            return null;
        }

        private void InitializeContentTree() {
            treeContent.Nodes.Clear();
            // The key becomes the node's Name, which the AfterSelect handler navigates to; if
            // index.html is missing the key is null and Navigate shows its not-found page.
            treeContent.Nodes.Add(GetCultureSpecificPath(ROOT_FILE, CurrentCulture), Resources.HelpControl_InitializeContentTree_Commons, "help");
            string appFolder = AppFolder;
            string coreFolder = CoreFolder;
            string nodesFolder = NodesFolder;
            if (appFolder != null) {
                // Each category node opens its folder's index.html and gets "cat" icons for
                // subfolders and "page" icons for pages.
                TreeNode catApp = treeContent.Nodes.Add(Path.Combine(appFolder, ROOT_FILE), Resources.HelpControl_InitializeContentTree_ApplicationHelp, "cat", "cat_sel");
                ParseDirectory(new DirectoryInfo(appFolder), catApp, "cat", "page");
            }
            if (coreFolder != null) {
                TreeNode catCore = treeContent.Nodes.Add(Path.Combine(coreFolder, ROOT_FILE), Resources.HelpControl_InitializeContentTree_Concepts, "cat", "cat_sel");
                ParseDirectory(new DirectoryInfo(coreFolder), catCore, "cat", "page");
            }
            if (nodesFolder != null) {
                TreeNode catNodeLib = treeContent.Nodes.Add(Path.Combine(nodesFolder, ROOT_FILE), Resources.HelpControl_InitializeContentTree_NodeLibraryReference, "nref", "nref_sel");
                LoadNodesContent(catNodeLib, nodesFolder);
            }
        }

        private void ParseDirectory(DirectoryInfo dir, TreeNode parent, string dirImgKey, string fileImgKey) {
            if (!dir.Exists) {
                return;
            }
            DirectoryInfo[] subDir = dir.GetDirectories();
            foreach (DirectoryInfo d in subDir) {
                // Hidden folders, media, design and .svn (any case) are skipped, and so are names
                // starting with hide_ (case-sensitive).
                if ((d.Attributes & FileAttributes.Hidden) == 0 && !d.Name.Equals("media", StringComparison.InvariantCultureIgnoreCase) && !d.Name.Equals("design", StringComparison.InvariantCultureIgnoreCase) && !d.Name.Equals(".svn", StringComparison.InvariantCultureIgnoreCase) && !d.Name.StartsWith("hide_")) {
                    // Folder nodes point at the folder's index.html whether or not it exists.
                    TreeNode tn = parent.Nodes.Add(Path.Combine(d.FullName, ROOT_FILE), d.Name);
                    if (dirImgKey != null) {
                        tn.ImageKey = dirImgKey;
                        tn.SelectedImageKey = dirImgKey + "_sel";
                    }
                    // Subfolders are added and filled before this folder's own pages, so folders
                    // list first.
                    ParseDirectory(d, tn, dirImgKey, fileImgKey);
                }
            }
            // Pages go after all subfolder nodes of the same parent.
            ParseDirectoryForFiles(dir, parent, fileImgKey);
        }

        private void ParseDirectoryForFiles(DirectoryInfo dir, TreeNode parent, string imgKey) {
            if (!dir.Exists) {
                return;
            }
            // With a three-letter extension, GetFiles also matches longer extensions, so .html
            // files appear here too, index.html among them.
            FileInfo[] htmls = dir.GetFiles("*.htm");
            FileInfo[] xmls = dir.GetFiles("*.xml");
            // Pages are listed with .htm results first, then .xml, each in the order the file
            // system returns them.
            var files = new FileInfo[htmls.Length+xmls.Length];
            Array.Copy(htmls, files, htmls.Length);
            Array.Copy(xmls, 0, files, htmls.Length, xmls.Length);
            foreach (FileInfo fi in files) {
                // index.html is skipped because the parent node already opens it; the comparison
                // is case-sensitive.
                if (fi.Name.Equals(ROOT_FILE) || fi.Name.StartsWith("hide_")) {
                    continue;
                }
                TreeNode tn = parent.Nodes.Add(fi.FullName, GetFileTitle(fi));
                if (imgKey != null) {
                    tn.ImageKey = imgKey;
                    tn.SelectedImageKey = imgKey + "_sel";
                }
            }
        }

        /// <summary>
        /// A page's caption comes from the x-SoltaNors-Caption meta tag first, then from the
        /// head's &lt;title&gt;. Without either, the file name without extension is used, e.g.
        /// "intro.htm" becomes "intro".
        /// </summary>
        private string GetFileTitle(FileInfo fi) {
            try {
                using (FileStream fs = fi.OpenRead()) {
                    var settings = new XmlReaderSettings {DtdProcessing = DtdProcessing.Ignore};
                    using (XmlReader reader = XmlReader.Create(fs, settings)) {
                        // Elements are matched only in the XHTML namespace, so pages without that
                        // namespace fall through to the file name.
                        if (reader.ReadToFollowing("html", "http://www.w3.org/1999/xhtml") && reader.ReadToFollowing("head", "http://www.w3.org/1999/xhtml")) {
                            while (reader.ReadToFollowing("meta", "http://www.w3.org/1999/xhtml")) {
                                if (string.Equals("x-SoltaNors-Caption", reader.GetAttribute("name", ""))) {
                                    return reader.GetAttribute("content");
                                }
                            }
                        }
                    }
                    // The first reader has consumed the stream, so it is rewound for a second pass
                    // that looks for the title.
                    fs.Seek(0, SeekOrigin.Begin);
                    using (XmlReader reader = XmlReader.Create(fs, settings)) {
                        if (reader.ReadToFollowing("html", "http://www.w3.org/1999/xhtml") && reader.ReadToFollowing("head", "http://www.w3.org/1999/xhtml") && reader.ReadToFollowing("title", "http://www.w3.org/1999/xhtml")) {
                            return reader.ReadString();
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Pages that aren't well-formed XML throw here; the error is traced and the file
                // name is used instead.
                CoreTrace.Info(0, string.Format("Retrieving title from help file failed: {0}", ex.Message), fi, ex);
            }
            return Path.GetFileNameWithoutExtension(fi.Name);
        }

        private void LoadNodesContent(TreeNode parent, string nodesPath) {
            // One reader is reused for every library folder, and its Libraries are turned into
            // nodes only after all folders are read.
            var hcr = new HelpContentReader();
            string[] libPaths = Directory.GetDirectories(nodesPath, "*", SearchOption.TopDirectoryOnly);
            foreach (string libDir in libPaths) {
                try {
                    hcr.ReadLibraryContent(libDir);
                }
                catch (FileNotFoundException) {
                    // A library folder without its content file is reported and skipped, and the
                    // remaining folders are still read.
                    CoreTrace.Warning(726, Resources.HelpView_NodeReferenceNotFound + "\n" + Resources.Location + ": " + libDir);
                    continue;
                }
                // This warning is raised only when the control has a core.
                if (hcr.Error && core != null) {
                    CoreTrace.Warning(727, Resources.HelpView_NodeReferenceCouldNotBeLoaded);
                }
            }
            foreach (LibraryDescriptor lib in hcr.Libraries) {
                // Library, group and node files are relative to the library's directory.
                TreeNode tn = parent.Nodes.Add(Path.Combine(lib.Directory, lib.File), lib.Name, "nlib", "nlib_sel");
                LoadLibrary(tn, lib);
            }
        }

        private void LoadLibrary(TreeNode tn, LibraryDescriptor ld) {
            foreach (GroupDescriptor grp in ld.Groups) {
                TreeNode node = tn.Nodes.Add(Path.Combine(ld.Directory, grp.File), grp.Name, "ngroup", "ngroup_sel");
                LoadGroup(node, grp);
            }
        }

        private void LoadGroup(TreeNode tn, GroupDescriptor gd) {
            // Subgroups are added recursively before the group's own nodes, so nested groups list
            // above node entries.
            foreach (GroupDescriptor grp in gd.Groups) {
                TreeNode node = tn.Nodes.Add(Path.Combine(gd.Library.Directory, grp.File), grp.Name, "ngroup", "ngroup_sel");
                LoadGroup(node, grp);
            }
            foreach (NodeDescriptor nd in gd.Nodes) {
                tn.Nodes.Add(Path.Combine(gd.Library.Directory, nd.File), nd.Name, "node", "node_sel");
            }
        }

        private void treeContent_AfterSelect(object sender, TreeViewEventArgs e) {
            Navigate(e.Node.Name);
        }

        public void Navigate(string target) {
            if (File.Exists(target)) {
                // Local files are opened through a file URL built from the absolute path.
                web.Navigate("file://" + target);
            } else {
                // about:blank loads first so that DocumentText has a document to replace; the
                // generated page names the missing path. A null target also lands here, since
                // File.Exists returns false for null.
                web.Navigate("about:blank");
                web.DocumentText =
                    string.Format(
                        "<html><head>\n<title>{0}</title>\n</head><body>\n{0}:<br/>\n<pre>file://{1}</pre>\n</body></html>\n",
                        Resources.HelpControl_Navigate_HelpFileNotFound, target);
            }
        }

        private void UpdateCultureInfo() {
            if (web.Document == null) {
                tslCulture.Text = "";
                return;
            }
            HtmlElementCollection html = web.Document.GetElementsByTagName("html");
            if (html.Count == 0) {
                tslCulture.Text = "";
                return;
            }
            HtmlElement root = html[0];
            // Shows the page's own lang attribute in upper case, e.g. "de" becomes "DE".
            tslCulture.Text = root.GetAttribute("lang").ToUpperInvariant();
        }

        /// <summary>
        /// This method tries to determine the current file location given that the provided content is
        /// already written in the current language and show this page. This call does nothing, if there
        /// is no page shown at the moment (which notably is the case on the first invocation of this
        /// method after the initial UI construction) or the page shown is not a local file.
        /// </summary>
        private void TryShowPageInCurrentLanguage() {
            if (web.Document == null) {
                return;
            }
            Uri uri = web.Document.Url;
            if (uri != null && uri.Scheme == "file") {
                // Pages outside the help folder give null and stay as they are.
                string target = AdaptPathToCulture(uri.LocalPath, CurrentCulture);
                if (target != null) {
                    Navigate(target);
                }
            }
        }

        private string AdaptPathToCulture(string path, CultureInfo targetCulture) {
            // The check is case-sensitive, and the path must be below the base folder, not the
            // folder itself.
            if (path.StartsWith(HelpBasePath + Path.DirectorySeparatorChar)) {
                path = path.Substring(HelpBasePath.Length + 1);
                bool isCultureSpecific = false;
                int dirSep = path.IndexOf(Path.DirectorySeparatorChar);
                if (dirSep > 0) {
                    string folder = path.Substring(0, dirSep);
                    // Example: base C:\help and path C:\help\de\app\intro.htm give
                    // "de\app\intro.htm"; "de" names an available culture, so the rest
                    // "app\intro.htm" is resolved again for the target culture, falling back to
                    // the base folder.
                    isCultureSpecific = availableCultures.Any(culture => culture.Name.Equals(folder));
                }
                if (isCultureSpecific) {
                    // A first segment that is not a culture name, as in "app\intro.htm" from the
                    // base folder, is kept as part of the relative path.
                    path = path.Substring(dirSep + 1);
                }
                return GetCultureSpecificPath(path, targetCulture);
            }
            return null;
        }

        public void ReloadPage() {
            // Holding Shift forces a full reload instead of a normal refresh.
            web.Refresh(ModifierKeys == Keys.Shift ? WebBrowserRefreshOption.Completely : WebBrowserRefreshOption.Normal);
            // Zoom is an inline style on the body, which a reload replaces, so it is set again.
            ApplyZoom();
        }

        public void ShowNodeHelp(Type nodeType) {
            string path = GetCultureSpecificNodeHelpPath(nodeType);
            Navigate(path);
        }

        private string GetCultureSpecificNodeHelpPath(Type nodeType) {
            string relativeHelpPath = BuildRelativeNodeHelpPath(nodeType);
            // If neither the node page nor not_found.htm resolves, the base-folder path is used;
            // it can't be an existing file, since the invariant step would have found it, so
            // Navigate shows its not-found page.
            return GetCultureSpecificPath(relativeHelpPath, CurrentCulture) ?? GetCultureSpecificPath(DOCUMENT_NOT_FOUND, CurrentCulture) ?? Path.Combine(HelpBasePath, relativeHelpPath);
        }

        private static string BuildRelativeNodeHelpPath(Type nodeType) {
            // Example: type Mixer in namespace Foo.Audio of assembly Foo.Nodes gives
            // nodes\Foo.Nodes\Foo.Audio\Mixer.xml.
            string library = nodeType.Assembly.GetName().Name;
            string group = nodeType.Namespace;
            string nodeName = nodeType.Name;
            // Yields nodes/<assembly name>/<namespace>/<type name>.xml.
            return Path.Combine(NODES_FOLDER, library, group, nodeName + ".xml");
        }

        public float Zoom {
            get { return zoom; }
            set {
                // Example: 20 becomes 16 and 0 becomes 0.1.
                zoom = Math.Min(16.0f, Math.Max(0.1f, value));
                ApplyZoom();
            }
        }

        private void ApplyZoom() {
            if (web != null && web.Document != null && web.Document.Body != null) {
                // 1.25 becomes "zoom: 125%"; nothing happens until a document with a body is
                // loaded.
                web.Document.Body.Style = "zoom: " + Math.Round(zoom * 100) + "%";
            }
        }

        /// <summary>
        /// Combo box item for a help culture; the combo box is sorted by the ToString text.
        /// </summary>
        private class Language {
            public CultureInfo CultureInfo { get; set; }

            public override string ToString() {
                if (CultureInfo.InvariantCulture.Equals(CultureInfo)) {
                    return "Default";
                }
                return CultureInfo.EnglishName;
            }
        }

        private void web_Navigated(object sender, WebBrowserNavigatedEventArgs e) {
            tslTitle.Text = web.DocumentTitle;
            // Refresh, find and zoom stay disabled until a document exists.
            tsbRefresh.Enabled = web.Document != null;
            tsbFind.Enabled = web.Document != null;
            tsbZoomIn.Enabled = tsbZoomOut.Enabled = web.Document != null;
        }

        private void tsbNavBack_Click(object sender, EventArgs e) {
            web.GoBack();
        }

        private void tsbNavForward_Click(object sender, EventArgs e) {
            web.GoForward();
        }

        private void tsbRefresh_Click(object sender, EventArgs e) {
            ReloadPage();
        }

        private void tsbFind_Click(object sender, EventArgs e) {
            // The browser's own find bar opens with Ctrl+F.
            web.Focus();
            SendKeys.Send("^f");
        }

        private void tsbHome_Click(object sender, EventArgs e) {
            NavigateHome();
        }

        private void tsbZoomIn_Click(object sender, EventArgs e) {
            // Rounded to one decimal so repeated steps don't drift, e.g. 1.0 becomes 1.1.
            Zoom = (float) (Math.Round((Zoom + 0.1)*10)/10);
        }

        private void tsbZoomOut_Click(object sender, EventArgs e) {
            // At 0.1 this gives 0, which the Zoom setter raises back to 0.1.
            Zoom = (float) (Math.Round((Zoom - 0.1)*10)/10);
        }

        private void web_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) {
            // Each newly loaded document starts without the inline zoom, so it is applied again
            // here.
            ApplyZoom();
            UpdateCultureInfo();
        }

        private void tscmbLanguage_SelectedIndexChanged(object sender, EventArgs e) {
            CurrentCulture = ((Language) tscmbLanguage.SelectedItem).CultureInfo;
        }

        protected override void Dispose(bool disposing) {
            // The container holds the image list created in InitializeComponent.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Builds the layout; the image list keys here must match the icon keys used for tree
        /// nodes, and each selected icon is the same key with "_sel".
        /// </summary>
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            System.Windows.Forms.ToolStripSeparator tsSeparator1;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HelpControl));
            this.tslLanguage = new System.Windows.Forms.ToolStripLabel();
            this.splitter = new System.Windows.Forms.Splitter();
            this.treeContent = new System.Windows.Forms.TreeView();
            this.imgLst = new System.Windows.Forms.ImageList(this.components);
            this.web = new System.Windows.Forms.WebBrowser();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.tsbHome = new System.Windows.Forms.ToolStripButton();
            this.tsbNavBack = new System.Windows.Forms.ToolStripButton();
            this.tsbNavForward = new System.Windows.Forms.ToolStripButton();
            this.tsbZoomIn = new System.Windows.Forms.ToolStripButton();
            this.tsbZoomOut = new System.Windows.Forms.ToolStripButton();
            this.tscmbLanguage = new System.Windows.Forms.ToolStripComboBox();
            this.tslTitle = new System.Windows.Forms.ToolStripLabel();
            this.tsbFind = new System.Windows.Forms.ToolStripButton();
            this.tsbRefresh = new System.Windows.Forms.ToolStripButton();
            this.tslCulture = new System.Windows.Forms.ToolStripLabel();
            tsSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            System.Windows.Forms.ToolStripSeparator tsSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            System.Windows.Forms.ToolStripSeparator tsSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // tsSeparator1
            // 
            resources.ApplyResources(tsSeparator1, "tsSeparator1");
            tsSeparator1.Name = "tsSeparator1";
            // 
            // tsSeparator2
            // 
            resources.ApplyResources(tsSeparator2, "tsSeparator2");
            tsSeparator2.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            tsSeparator2.Name = "tsSeparator2";
            // 
            // tsSeparator3
            // 
            resources.ApplyResources(tsSeparator3, "tsSeparator3");
            tsSeparator3.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            tsSeparator3.Name = "tsSeparator3";
            // 
            // tslLanguage
            // 
            resources.ApplyResources(this.tslLanguage, "tslLanguage");
            this.tslLanguage.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tslLanguage.Name = "tslLanguage";
            // 
            // splitter
            // 
            resources.ApplyResources(this.splitter, "splitter");
            this.splitter.Name = "splitter";
            this.splitter.TabStop = false;
            // 
            // treeContent
            // 
            resources.ApplyResources(this.treeContent, "treeContent");
            this.treeContent.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.treeContent.ImageList = this.imgLst;
            this.treeContent.Name = "treeContent";
            this.treeContent.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeContent_AfterSelect);
            // 
            // imgLst
            // 
            this.imgLst.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgLst.ImageStream")));
            this.imgLst.TransparentColor = System.Drawing.Color.Transparent;
            this.imgLst.Images.SetKeyName(0, "help");
            this.imgLst.Images.SetKeyName(1, "page");
            this.imgLst.Images.SetKeyName(2, "page_sel");
            this.imgLst.Images.SetKeyName(3, "cat");
            this.imgLst.Images.SetKeyName(4, "cat_sel");
            this.imgLst.Images.SetKeyName(5, "nref");
            this.imgLst.Images.SetKeyName(6, "nref_sel");
            this.imgLst.Images.SetKeyName(7, "nlib");
            this.imgLst.Images.SetKeyName(8, "nlib_sel");
            this.imgLst.Images.SetKeyName(9, "ngroup");
            this.imgLst.Images.SetKeyName(10, "ngroup_sel");
            this.imgLst.Images.SetKeyName(11, "node");
            this.imgLst.Images.SetKeyName(12, "node_sel");
            // 
            // web
            // 
            resources.ApplyResources(this.web, "web");
            this.web.AllowWebBrowserDrop = false;
            this.web.Name = "web";
            this.web.ScriptErrorsSuppressed = true;
            this.web.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.web_DocumentCompleted);
            this.web.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.web_Navigated);
            // 
            // toolStrip
            // 
            resources.ApplyResources(this.toolStrip, "toolStrip");
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbHome,
            this.tsbNavBack,
            this.tsbNavForward,
            this.tsbZoomIn,
            this.tsbZoomOut,
            tsSeparator3,
            this.tscmbLanguage,
            tsSeparator1,
            this.tslTitle,
            this.tslLanguage,
            tsSeparator2,
            this.tsbFind,
            this.tsbRefresh,
            this.tslCulture});
            this.toolStrip.Name = "toolStrip";
            // 
            // tsbHome
            // 
            resources.ApplyResources(this.tsbHome, "tsbHome");
            this.tsbHome.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbHome.Image = global::SoltaNor.WinApp.Properties.Resources.img_Home;
            this.tsbHome.Name = "tsbHome";
            this.tsbHome.Click += new System.EventHandler(this.tsbHome_Click);
            // 
            // tsbNavBack
            // 
            resources.ApplyResources(this.tsbNavBack, "tsbNavBack");
            this.tsbNavBack.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbNavBack.Image = global::SoltaNor.WinApp.Properties.Resources.img_NavBack;
            this.tsbNavBack.Name = "tsbNavBack";
            this.tsbNavBack.Click += new System.EventHandler(this.tsbNavBack_Click);
            // 
            // tsbNavForward
            // 
            resources.ApplyResources(this.tsbNavForward, "tsbNavForward");
            this.tsbNavForward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbNavForward.Image = global::SoltaNor.WinApp.Properties.Resources.img_NavForward;
            this.tsbNavForward.Name = "tsbNavForward";
            this.tsbNavForward.Click += new System.EventHandler(this.tsbNavForward_Click);
            // 
            // tsbZoomIn
            // 
            resources.ApplyResources(this.tsbZoomIn, "tsbZoomIn");
            this.tsbZoomIn.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsbZoomIn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbZoomIn.Image = global::SoltaNor.WinApp.Properties.Resources.img_ZoomIn;
            this.tsbZoomIn.Name = "tsbZoomIn";
            this.tsbZoomIn.Click += new System.EventHandler(this.tsbZoomIn_Click);
            // 
            // tsbZoomOut
            // 
            resources.ApplyResources(this.tsbZoomOut, "tsbZoomOut");
            this.tsbZoomOut.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsbZoomOut.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbZoomOut.Image = global::SoltaNor.WinApp.Properties.Resources.img_ZoomOut;
            this.tsbZoomOut.Name = "tsbZoomOut";
            this.tsbZoomOut.Click += new System.EventHandler(this.tsbZoomOut_Click);
            // 
            // tscmbLanguage
            // 
            resources.ApplyResources(this.tscmbLanguage, "tscmbLanguage");
            this.tscmbLanguage.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tscmbLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tscmbLanguage.Name = "tscmbLanguage";
            this.tscmbLanguage.Sorted = true;
            this.tscmbLanguage.SelectedIndexChanged += new System.EventHandler(this.tscmbLanguage_SelectedIndexChanged);
            // 
            // tslTitle
            // 
            resources.ApplyResources(this.tslTitle, "tslTitle");
            this.tslTitle.Name = "tslTitle";
            // 
            // tsbFind
            // 
            resources.ApplyResources(this.tsbFind, "tsbFind");
            this.tsbFind.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsbFind.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbFind.Image = global::SoltaNor.WinApp.Properties.Resources.img_Find;
            this.tsbFind.Name = "tsbFind";
            this.tsbFind.Click += new System.EventHandler(this.tsbFind_Click);
            // 
            // tsbRefresh
            // 
            resources.ApplyResources(this.tsbRefresh, "tsbRefresh");
            this.tsbRefresh.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsbRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbRefresh.Image = global::SoltaNor.WinApp.Properties.Resources.img_Refresh;
            this.tsbRefresh.Name = "tsbRefresh";
            this.tsbRefresh.Click += new System.EventHandler(this.tsbRefresh_Click);
            // 
            // tslCulture
            // 
            resources.ApplyResources(this.tslCulture, "tslCulture");
            this.tslCulture.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tslCulture.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tslCulture.ForeColor = System.Drawing.SystemColors.Highlight;
            this.tslCulture.Name = "tslCulture";
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.splitter);
            this.Controls.Add(this.web);
            this.Controls.Add(this.treeContent);
            this.Controls.Add(this.toolStrip);
            this.Name = "HelpControl";
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
