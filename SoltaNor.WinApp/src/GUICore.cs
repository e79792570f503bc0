/*
 * Acts as the application's central GUI object: it owns a type-keyed asset registry, the dockable
 * views, the editor tools and the list of open documents. The constructor fills the assets first,
 * then registers itself with Actions and ContextMenuFactory, then creates the views and tools, so
 * a shell view appears only when a GraphicalShell asset was supplied. Each document added
 * subscribes its Disposing and Selected events here, and selecting a document moves the editor
 * event handlers (properties, help, sub-graph) from the previous current document to the new one
 * and raises CurrentDocument. GuiHost is assigned after construction and must be set before view
 * layouts are stored or restored, because those methods dereference GuiHost.DockPanel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using de.torriren.shell;

using WeifenLuo.WinFormsUI.Docking;
using SoltaNor.Core;
using SoltaNor.Ext.Gui;
using SoltaNor.Ext.Visual;
using SoltaNor.Model;
using SoltaNor.Persistence;
using SoltaNor.WinApp.PropertyWrapper;
using SoltaNor.WinApp.Properties;
using SoltaNor.WinApp.Tools;
using SoltaNor.WinApp.Views;

namespace SoltaNor.WinApp
{
    /// <summary>
    /// Implements IAssetContainer through the assets dictionary, so collaborators can look up
    /// services by type without depending on GUICore directly.
    /// </summary>
    public class GUICore : IDisposable, IAssetContainer
    {
        /// <summary>
        /// Assigned through the internal setter of GuiHost after construction rather than passed to
        /// the constructor.
        /// </summary>
        private IGuiHost guiHost;

        private readonly IRuntime runtime;
        private readonly GraphListener graphListener;
        private readonly ViewPortManager viewPortManager;
        /// <summary>
        /// Keyed by each view's own ViewId; a second view with the same id makes Dictionary.Add
        /// throw during construction.
        /// </summary>
        private readonly Dictionary<string, ViewDescriptor> views;
        private readonly List<IEditorTool> tools;
        /// <summary>
        /// Entries are added by AddDocument and removed again when a document raises Disposing.
        /// </summary>
        private readonly List<Document> documents;
        /// <summary>
        /// Current document, and the only document whose editor events (properties, help,
        /// sub-graph) are wired to handlers here.
        /// </summary>
        private Document lastDoc;
        private readonly TemplateLibrary templateLibrary;
        private readonly PropertyDialog propDialog;

        private readonly PaintSettings paintSettings;

        private readonly IPropertyStorage propertyStorage;

        /// <summary>
        /// Holds at most one object per type, keyed by the type argument used at registration
        /// rather than the object's runtime type, so RegisterAsset&lt;IDisposable&gt;(x) can be
        /// found only through GetAsset&lt;IDisposable&gt;().
        /// </summary>
        private readonly Dictionary<Type, object> assets;
        public IDictionary<Type, object> Assets { get { return assets; } }
        public bool HasAsset<T>()
        {
            return assets.ContainsKey(typeof(T));
        }
        /// <summary>
        /// Dictionary.Add throws ArgumentException when an asset of the same type is already
        /// registered.
        /// </summary>
        public void RegisterAsset<T>(T asset)
        {
            assets.Add(typeof(T), asset);
        }
        /// <summary>
        /// Throws KeyNotFoundException when no asset of this type exists; InitGuiExtensions checks
        /// HasAsset before calling it for that reason.
        /// </summary>
        public T GetAsset<T>()
        {
            return (T)assets[typeof(T)];
        }

        /// <summary>
        /// Raised on every selection, including re-selection of the same document and selection of
        /// null.
        /// </summary>
        public event EventHandler CurrentDocument;

        public GUICore(IRuntime runtime, IPropertyStorage ps,
                       IEnumerable<KeyValuePair<Type, object>> initialAssets)
        {
            this.runtime = runtime;
            this.propertyStorage = ps;
            assets = new Dictionary<Type, object>();
            // The initial assets are copied before any view is created, so the HasAsset check in
            // InitViews can already see them; duplicate keys throw here.
            foreach (var a in initialAssets)
            {
                assets.Add(a.Key, a.Value);
            }

            // These are static hooks, so creating a second GUICore redirects them to the newer
            // instance.
            Actions.AssetContainer = this;

            Actions.TargetCore = this;
            views = new Dictionary<string, ViewDescriptor>();
            documents = new List<Document>();
            tools = new List<IEditorTool>();
            templateLibrary = new TemplateLibrary(this);
            viewPortManager = new ViewPortManager(this);
            graphListener = new GraphListener(this);
            propDialog = new PropertyDialog();
            paintSettings = new PaintSettings();
            ContextMenuFactory.RegisterGuiCore(this);
            InitEnvironment();
            InitViews();
            InitTools();
        }

        private void InitEnvironment()
        {
        }

        /// <summary>
        /// Registers each view with a caption, shortcut key and sort index. If constructing the
        /// help view throws, only an error box is shown and no "View.Help" entry exists, so
        /// GetView("View.Help") then returns null.
        /// </summary>
        private void InitViews()
        {
            InitView(new ViewLog(this), Resources.ViewLog_CaptionWithMnemonic,
                     Keys.F8, 50);
            InitView(new ViewNodeLibrary(this),Resources.ViewNodeLibrary_CaptionWithMnemonic,
                     Keys.F3, 10);
            InitView(new ViewInfo(this), Resources.ViewInfo_CaptionWithMnemonic,
                     Keys.F2, 1);
            InitView(new ViewModuleLib(this), Resources.ViewModuleLib_CaptionWithMnemonic,
                     Keys.F3 | Keys.Shift, 11);
            InitView(new ViewPorts(this), Resources.ViewPorts_CaptionWithMnemonic,
                     Keys.F4, 12);
            InitView(new ViewNodeControlPanel(this), Resources.ViewNodeControlPanel_CaptionWithMnemonic,
                     Keys.F5, 13);
            InitView(new ViewPerformance(this), Resources.ViewPerformance_CaptionWithMnemonic,
                     Keys.F9, 51);
            InitView(new ViewCockpit(this), Resources.ViewCockpit_CaptionWithMnemonic,
                     Keys.F6, 20);
            InitView(new ViewObjectLibrary(this), Resources.ViewObjectLibrary_CaptionWithMnemonic,
                     Keys.F7, 30);
            if (HasAsset<de.torriren.shell.GraphicalShell>())
            {
                InitView(new ViewShell(this), Resources.ViewShell_CaptionWithMnemonic,
                     Keys.F10, 100);
                // F3 alone, Shift+F3 and Ctrl+F3 are three separate shortcuts, for node library,
                // module library and soft nodes.
                InitView(new ViewSoftNodes(this), Resources.ViewSoftNodes_CaptionWithMnemonic,
                         Keys.F3 | Keys.Control, 31);
            }
            try
            {
                // Uses the descriptor without caption, shortcut or sort index.
                InitView(new ViewHelp(this));
            }
            catch (Exception ex)
            {
                MessageBox.Show(Resources.GUICore_InitViews_ErrorCreatingHelpView +
                                "\n\n" + ex,
                                Resources.GUICore_InitViews,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The ids used by RestoreViewStates, such as "View.NodeLibrary", must match the ViewId
        /// each view reports, since that is the dictionary key.
        /// </summary>
        private void InitView(AbstractView view, string caption, Keys shortcut,
                             int sortIndex)
        {
            string id = view.ViewId;
            views.Add(id, new ViewDescriptor(view, caption, shortcut, sortIndex));
        }

        private void InitView(AbstractView view)
        {
            string id = view.ViewId;
            views.Add(id, new ViewDescriptor(view));
        }

        private void InitTools()
        {
            tools.Add(new ToolDefault());
            tools.Add(new ToolLayout());
            tools.Add(new ToolSpacer());
        }

        /// <summary>
        /// Until this runs, the CommandLoader property returns null. Without a GraphicalShell asset
        /// the loader is initialized with a null shell processor.
        /// </summary>
        internal void InitGuiExtensions()
        {
            commandLoader = new CommandLoader<GUICore>();
            IShellProcessor<GUICore> shellProcessor = null;
            if (HasAsset<GraphicalShell>())
            {
                shellProcessor = new ShellProcessor(GetAsset<GraphicalShell>());
            }
            commandLoader.Initialize(Runtime.Configuration, shellProcessor);
        }

        /// <summary>
        /// Routes command-loader commands to the graphical shell, passing this GUICore as argument
        /// "appCore" and the context under a name derived from its static type.
        /// </summary>
        private class ShellProcessor : IShellProcessor<GUICore>
        {
            private GraphicalShell shell;

            public ShellProcessor(GraphicalShell shell)
            {
                this.shell = shell;
            }

            /// <summary>
            /// Queued with InvokeAsync, so Execute returns without waiting for the command.
            /// </summary>
            public void Execute<TContext>(string command, GUICore appCore,
                                          TContext context)
            {
                var cmdInfo = new CommandInfo(command, null,
                                              new Argument("appCore", appCore),
                                              new Argument(BuildContextArgumentName(typeof(TContext)), context));
                cmdInfo.WriteDecorations = false;
                cmdInfo.LocalScope = true;
                shell.InvokeAsync(cmdInfo);
            }

            /// <summary>
            /// Runs synchronously with InvokeSync, so the command has finished working with result
            /// by the time this returns and the caller reads it.
            /// </summary>
            public void CheckCondition<TContext>(string command, GUICore appCore,
                                                 TContext context, ConditionResult result)
            {
                var cmdInfo = new CommandInfo(command, null,
                                              new Argument("appCore", appCore),
                                              new Argument(BuildContextArgumentName(typeof(TContext)), context),
                                              new Argument("result", result));
                cmdInfo.WriteDecorations = false;
                cmdInfo.LocalScope = true;
                shell.InvokeSync(cmdInfo);
            }

            /// <summary>
            /// Compares the compile-time type argument exactly: with TContext = InPort the name is
            /// "port", but with TContext = StreamNode it is "context", because StreamNode is not
            /// exactly INode.
            /// </summary>
            private static string BuildContextArgumentName(Type argType)
            {
                if (argType == typeof(IRuntime)) return "runtime";
                if (argType == typeof(IGraph)) return "graph";
                if (argType == typeof(INode)) return "node";
                if (argType == typeof(IPort)) return "port";
                if (argType == typeof(InPort)) return "port";
                if (argType == typeof(OutPort)) return "port";
                return "context";
            }

            /// <summary>
            /// The library path itself is the command text, run synchronously.
            /// </summary>
            public void LoadLibrary(string libPath)
            {
                var cmdInfo = new CommandInfo(libPath);
                cmdInfo.WriteDecorations = false;
                cmdInfo.LocalScope = true;
                shell.InvokeSync(cmdInfo);
            }

        }

        public CommandLoader<GUICore> CommandLoader
        {
            get
            {
                return commandLoader;
            }
        }
        private CommandLoader<GUICore> commandLoader;


        #region Public methods

        public IGuiHost GuiHost
        {
            get { return guiHost; }
            internal set { guiHost = value; }
        }

        public PaintSettings PaintSettings { get { return paintSettings; } }

        public IPropertyStorage PropertyStorage
        {
            get { return propertyStorage; }
        }

        /// <summary>
        /// Lists the *.dynstyle files in the "styles" folder under the system path; returns a new
        /// empty array when the folder is missing or listing fails, logging warning 623 in the
        /// latter case.
        /// </summary>
        public string[] SystemStyleFiles
        {
            get
            {
                var stylesDir = Path.Combine(Runtime.Configuration.SystemPath, "styles");
                if (!Directory.Exists(stylesDir)) return new string[0];
                try
                {
                    return Directory.GetFiles(stylesDir, "*.dynstyle");
                }
                catch (Exception ex)
                {
                    CoreTrace.Warning(623, string.Format(Resources.GUICore_SystemStyleFiles_BrowsingFilesFailed,
                        stylesDir), ex);
                    return new string[0];
                }
            }
        }

        public TemplateLibrary TemplateLibrary { get { return templateLibrary; } }

        /// <summary>
        /// Callback for DockPanel.LoadFromXml: it matches the persisted string against the full
        /// type name of each registered view and returns null when none matches.
        /// </summary>
        private IDockContent GetContentFromPersistString(string persistString)
        {
            return views.Select(kvp => kvp.Value.View).FirstOrDefault(view => view.GetType().ToString() == persistString);
        }

        /// <summary>
        /// A null settings path yields null, which turns StoreViewStates into a no-op and makes
        /// RestoreViewStates fall back to the default layout.
        /// </summary>
        private string GetDockPanelConfigFile()
        {
            if (Runtime.Configuration.SettingsPath == null) return null;
            return Path.Combine(Runtime.Configuration.SettingsPath, "dockpanel.xml");
        }

        /// <summary>
        /// A failure to save is only logged as warning 748 and does not interrupt the caller.
        /// </summary>
        public void StoreViewStates()
        {
            string layoutFile = GetDockPanelConfigFile();
            if (layoutFile == null) return;
            try
            {
                GuiHost.DockPanel.SaveAsXml(layoutFile);
            }
            catch (Exception ex)
            {
                CoreTrace.Warning(748, Resources.GUICore_StoreViewStates_StoringWindowLayoutFailed, ex);
            }
        }

        /// <summary>
        /// Without a saved layout file this builds a default arrangement inside
        /// SuspendLayout/ResumeLayout.
        /// </summary>
        public void RestoreViewStates()
        {
            string layoutFile = GetDockPanelConfigFile();
            if (layoutFile != null && File.Exists(layoutFile))
            {
                GuiHost.DockPanel.LoadFromXml(layoutFile, GetContentFromPersistString);
            }
            else
            {
                GuiHost.DockPanel.SuspendLayout();
                var nodeView = GetView("View.NodeLibrary");
                var infoView = GetView("View.Info");
                var portView = GetView("View.Ports");
                var controlPanelView = GetView("View.NodeControlPanel");
                nodeView.Show(GuiHost.DockPanel);
                infoView.Show(GuiHost.DockPanel);
                // The info view must already be shown so that its Pane exists. Ports splits off
                // below it with proportion 0.75, and the control panel then splits off below ports
                // with 0.5, which is why the order of these Show calls matters.
                portView.Show(infoView.Pane, DockAlignment.Bottom, 0.75);
                controlPanelView.Show(portView.Pane, DockAlignment.Bottom, 0.5);
                GuiHost.DockPanel.ResumeLayout();
            }
        }

        /// <summary>
        /// Handlers are attached before the document is listed and shown. The document receives a
        /// snapshot of the current tools, because Tools returns a copy, so tools added later do not
        /// reach existing documents.
        /// </summary>
        private void AddDocument(Document doc)
        {
            doc.Disposing += Document_Disposing;
            doc.Selected += doc_Selected;

            documents.Add(doc);
            doc.Editor.RegisterTools(Tools);
            doc.ShowView(GuiHost);
        }


        /// <summary>
        /// Removes the specified document from the current environment.
        /// </summary>
        /// <param name="doc">document to be removed from the environment</param>
        private void RemoveDocument(Document doc)
        {
            // The selection is cleared while the Selected and Disposing handlers are still
            // attached.
            doc.SelectNothing();
            documents.Remove(doc);
            doc.Selected -= doc_Selected;
            doc.Disposing -= Document_Disposing;
        }

        /// <summary>
        /// Any disposal of a document, for example the one in Close, removes it from the list
        /// through this handler.
        /// </summary>
        private void Document_Disposing(object sender, EventArgs e)
        {
            RemoveDocument((Document)sender);
        }

        /// <summary>
        /// The document is repainted after the dialog call returns, whether or not a dialog was
        /// shown.
        /// </summary>
        private void CurrentDoc_DocumentProperties(object sender, EditorDocumentEventArgs e)
        {
            if (e.Document is Document)
            {
                ShowPropertyDialog(new DocumentWrapper((Document)e.Document));
            }
            e.Document.Repaint(false);
        }

        /// <summary>
        /// A StreamNode gets its own wrapper; every other node gets the generic NodeWrapper.
        /// </summary>
        private void CurrentDoc_NodeProperties(object sender, EditorNodeEventArgs e)
        {
            if (e.Node is StreamNode)
            {
                ShowPropertyDialog(new StreamNodeWrapper(e.Node as StreamNode));
            }
            else
            {
                ShowPropertyDialog(new NodeWrapper(e.Node));
            }
            NodeVisualization.GetFrom(e.Node).RepaintNode();
        }

        /// <summary>
        /// A port that is neither InPort nor OutPort gets no dialog, but its owning node is still
        /// repainted.
        /// </summary>
        private void CurrentDoc_PortProperties(object sender, EditorPortEventArgs e)
        {
            if (e.Port is InPort)
            {
                ShowPropertyDialog(new InPortWrapper((InPort)e.Port));
            }
            else if (e.Port is OutPort)
            {
                ShowPropertyDialog(new OutPortWrapper((OutPort)e.Port));
            }
            NodeVisualization.GetFrom(e.Port.Node).RepaintNode();
        }

        /// <summary>
        /// Shows help for the node's runtime type, and docks the help view only if it is not
        /// visible yet.
        /// </summary>
        private void CurrentDoc_NodeHelp(object sender, EditorNodeEventArgs e)
        {
            var view = (ViewHelp)GetView("View.Help");
            view.HelpView.ShowNodeHelp(e.Node.GetType());
            if (!view.Visible)
            {
                view.Show(GuiHost.DockPanel);
            }
        }

        /// <summary>
        /// Reuses an open document for the same graph instance if one exists; otherwise it makes
        /// sure the sub-graph carries a GraphVisualization extension, reusing one that is already
        /// attached, and opens a new document marked IsSubGraph so that Close disposes only that
        /// document and not the graph.
        /// </summary>
        private void CurrentDoc_ShowSubGraph(object sender, SubGraphEventArgs e)
        {
            IGraph subG = e.Node.SubGraph;
            Document subDoc = GetDocumentByGraph(subG);

            if (subDoc != null)
            {
                // document already contained
                // activate document
                if (CurrentDoc != subDoc)
                {
                    CurrentDoc = subDoc;
                }
                return;
            }
            // document has to be created
            GraphVisualization gv;
            if (subG.IsExtensionSupported("DNVisual:VisualGraph"))
            {
                gv = (GraphVisualization)subG.GetExtension("DNVisual:VisualGraph");
            }
            else
            {
                gv = new GraphVisualization(paintSettings);
                subG.AttachExtension(gv);
            }
            subDoc = new Document(this, subG, paintSettings);
            // AddDocument subscribes the handlers and registers the tools.
            subDoc.IsSubGraph = true;
            AddDocument(subDoc);
        }

        /// <summary>
        /// (Gets) View to identifier
        /// </summary>
        /// <param name="id">identifier</param>
        /// <returns>view, null if no view found</returns>
        public AbstractView GetView(string id)
        {
            if (!views.ContainsKey(id))
                return null;
            return views[id].View;
        }

        public ViewDescriptor GetViewDescriptor(string id)
        {
            if (!views.ContainsKey(id))
                return null;
            return views[id];
        }

        /// <summary>
        /// Live view of the dictionary values, not a copy.
        /// </summary>
        public IEnumerable<ViewDescriptor> ViewDescriptors { get { return views.Values; } }

        public IRuntime Runtime { get { return runtime; } }

        internal ViewPortManager ViewPortManager { get { return viewPortManager; } }


        /// <summary>
        /// (Gets) Document by his assigned IGraph object
        /// </summary>
        /// <param name="graph">the assigned IGraph</param>
        /// <returns>the founded document, null if no document found</returns>
        public Document GetDocumentByGraph(IGraph graph)
        {
            // Linear scan that returns the first document whose graph is the same instance; == on
            // the interface type is reference equality.
            foreach (var doc in documents)
            {
                if (doc.Graph == graph)
                    return doc;
            }
            return null;
        }

        /// <summary>
        /// Shows the property dialog for the given object
        /// </summary>
        public void ShowPropertyDialog(object obj)
        {
            propDialog.ShowFor(GuiHost, obj);
        }
        #endregion

        #region "Interface Properties"
        /// <summary>
        /// Returns a new array on each call.
        /// </summary>
        public IEditorTool[] Tools
        {
            get
            {
                return tools.ToArray();
            }
        }
        #endregion

        #region "Document Management"

        /// <summary>
        /// Handlers are removed from the previous document before they are added to the new one, so
        /// a document never has them twice, even when the same document is selected again. A null
        /// sender leaves no document wired.
        /// </summary>
        private void doc_Selected(object sender, EventArgs e)
        {
            if (lastDoc != null)
            {
                lastDoc.GraphProperties -= CurrentDoc_DocumentProperties;
                lastDoc.NodeHelp -= CurrentDoc_NodeHelp;
                lastDoc.NodeProperties -= CurrentDoc_NodeProperties;
                lastDoc.PortProperties -= CurrentDoc_PortProperties;
                lastDoc.ShowSubGraph -= CurrentDoc_ShowSubGraph;
            }
            lastDoc = (Document)sender;
            if (lastDoc != null)
            {
                lastDoc.GraphProperties += CurrentDoc_DocumentProperties;
                lastDoc.NodeHelp += CurrentDoc_NodeHelp;
                lastDoc.NodeProperties += CurrentDoc_NodeProperties;
                lastDoc.PortProperties += CurrentDoc_PortProperties;
                lastDoc.ShowSubGraph += CurrentDoc_ShowSubGraph;
            }
            if (CurrentDocument != null)
            {
                CurrentDocument(this, EventArgs.Empty);
            }
        }

        public Document[] Documents
        {
            get
            {
                return documents.ToArray();
            }
        }

        public Document CurrentDoc
        {
            get { return lastDoc; }
            // Only rewires the handlers and raises CurrentDocument; nothing here changes which
            // document window is shown.
            set { doc_Selected(value, EventArgs.Empty); }
        }

        /// <summary>
        /// The graph becomes a child of the runtime before it receives its visualization. Dirty is
        /// cleared only after setup, so an untouched new document does not prompt for saving in
        /// Close.
        /// </summary>
        public Document NewDocument()
        {
            IGraph g = new Graph();
            runtime.Children.Add(g);
            g.AttachExtension(new GraphVisualization(paintSettings));
            var doc = new Document(this, g, paintSettings);
            AddDocument(doc);
            g.Dirty = false;

            return doc;
        }

        /// <summary>
        /// Starts in the projects path, or in the user's personal folder when none is configured;
        /// returns null when the dialog is cancelled.
        /// </summary>
        public Document Open()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            if (Runtime.Configuration.ProjectsPath != null)
            {
                ofd.InitialDirectory = Runtime.Configuration.ProjectsPath;
            }
            else
            {
                ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            ofd.Filter = Resources.SoltaNorProjectFileFilter;
            var dlgResult = ofd.ShowDialog();
            if (dlgResult == DialogResult.OK)
            {
                return Open(ofd.FileName);
            }
            return null;
        }

        /// <summary>
        /// Returns null after logging error 722 when the graph cannot be restored. If exactly one
        /// document is open and its graph is clean and has no children, that placeholder is closed
        /// after the new document is added, so opening a file right after start replaces the blank
        /// document.
        /// </summary>
        public Document Open(string file)
        {
            var storage = new XmlGraphStorage(runtime, file);
            IGraph g = storage.Restore(new GraphVisualization(paintSettings));
            if (g == null)
            {
                CoreTrace.Error(722, Resources.GUICore_OpenGraphFailed);
                return null;
            }
            var doc = new Document(this, g, paintSettings);
            doc.FileName = file;
            Document docToClose = null;
            if (documents.Count == 1)
            {
                var existingDoc = documents[0];
                if (!existingDoc.Graph.Dirty && existingDoc.Graph.Children.Count == 0)
                {
                    docToClose = existingDoc;
                }
            }
            AddDocument(doc);
            g.Dirty = false;
            if (docToClose != null)
            {
                Close(docToClose);
            }
            // Nodes are activated only after the document is added and the placeholder is closed.
            doc.Graph.ActivateNodes();
            return doc;
        }

        public bool Close(Document doc)
        {
            return Close(doc, true);
        }

        /// <summary>
        /// Returns false only when the user chooses Cancel; a null document also returns true. Yes
        /// saves before closing and No discards the changes. For a top-level document, repainting
        /// is switched off and the graph is disposed before the document; a sub-graph document
        /// disposes only itself, because its graph belongs to the parent node.
        /// </summary>
        public bool Close(Document doc, bool interactive)
        {
            if (doc != null)
            {
                if (!doc.IsSubGraph)
                {
                    if (interactive && doc.Graph.Dirty)
                    {
                        var result = MessageBox.Show(
                            Resources.GUICore_Close_SaveGraphChangesQuestion,
                            Resources.GUICore_Close_Caption,
                            MessageBoxButtons.YesNoCancel,
                            MessageBoxIcon.Question);
                        if (result == DialogResult.Cancel)
                        {
                            return false;
                        }
                        else if (result == DialogResult.Yes)
                        {
                            doc.Save();
                        }
                    }
                    doc.AutoRepaint = false;
                    doc.Graph.Dispose();
                    doc.Dispose();
                }
                else
                {
                    doc.Dispose();
                }
            }
            return true;
        }
        #endregion

        #region "IDisposable Support"

        /// <summary>
        /// Disposes only the assets that implement IDisposable, including those passed to the
        /// constructor; documents and views are not disposed here.
        /// </summary>
        public void Dispose()
        {
            foreach (var asset in assets.Values)
            {
                if (asset is IDisposable)
                {
                    ((IDisposable)asset).Dispose();
                }
            }
        }
        #endregion
    }
}
