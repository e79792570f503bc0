/*
 * Shows one graph as a dockable editor tab and carries its file name, caption, saving and keyboard
 * commands. The constructor builds the editor first, because the view takes the editor's control
 * when it is created. It then builds the view, because setting the caption writes to the view.
 * Saving goes through StoreGraph, which writes the graph as XML and on failure traces the error
 * and shows a message. Editor keystrokes become Actions handler calls, each getting a wrapper of
 * this document and the selection. Disposal sets a flag first so the view's closing handler does
 * not ask the core whether to close.
 */
namespace SoltaNor.WinApp
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using SoltaNor.Core;
    using SoltaNor.Ext.Visual;
    using SoltaNor.Ext.Gui;
    using SoltaNor.Model;
    using SoltaNor.WinApp.Properties;
    using SoltaNor.WinApp.Tools;

    public class Document : GraphDocument
    {
        private readonly GUICore core;
        private readonly DocumentView view;
        private string fileName;
        private bool subGraph;
        private bool isDisposing;

        public event EventHandler Selected;

        public Document(GUICore core, IGraph graph, PaintSettings ps) : base(graph)
        {
            this.core = core;
            // This must come before the view is built, since DocumentView reads EditorControl,
            // which is Editor.Control.
            Editor = new Editor(new EditorControl(), ps);
            ((ExtendedUserControl)Editor.Control).ExtPreviewKeyDown += EditorControlExtPreviewKeyDownHandler;

            graph.NameChanged += GraphGraphNameChangedHandler;

            // The view must exist before NotifyCaptionChanged below, which sets View.Text and
            // View.TabText.
            view = new DocumentView(this);
            view.Icon = Icon;
            view.Enter += ViewEnterHandler;
            view.VisibleChanged += ViewVisibleChangedHandler;
            view.FormClosing += ViewFormClosingHandler;

            NotifyCaptionChanged();
        }

        public override void Dispose()
        {
            // The flag makes ViewFormClosingHandler return at once, so the CloseView call below
            // cannot be cancelled by core.Close.
            isDisposing = true;
            Graph.NameChanged -= GraphGraphNameChangedHandler;
            CloseView();

            // The core's current document is cleared only if it still points to this document.
            if (core.CurrentDoc == this)
                core.CurrentDoc = null;

            base.Dispose();
        }

        public bool IsSubGraph
        {
            get { return subGraph; }
            internal set { subGraph = value; }
        }

        public GUICore Core
        {
            get { return core; }
        }

        internal DocumentView View
        {
            get { return view; }
        }

        public string Caption
        {
            // For example, Graph.Name "Mixer" and FileName "C:\p\mix.xml" give "Mixer [mix.xml]".
            // Without a file name the caption is the graph name alone.
            get { return FileName == null ? Graph.Name : Graph.Name + " [" + Path.GetFileName(FileName) + "]"; }
        }

        public string FileName
        {
            get { return fileName; }
            internal set
            {
                // The caption is refreshed only when the name really changes, including a change
                // to null.
                if (fileName != value)
                {
                    fileName = value;
                    NotifyCaptionChanged();
                }
            }
        }

        internal Control EditorControl
        {
            get { return Editor.Control; }
        }

        internal Icon Icon
        {
            get { return Resources.ico_DNProject; }
        }

        public void ShowView(IGuiHost host)
        {
            View.Show(host.DockPanel);
        }

        public void Select()
        {
            View.Focus();
        }

        public void CloseView()
        {
            View.Close();
        }

        public void Save()
        {
            // A document that was never saved goes to SaveAs with the default Project kind.
            // SaveAs's result is not used here.
            if (fileName != null)
                Save(fileName, false);
            else SaveAs();
        }

        public bool SaveAs(ProjectKind kind = ProjectKind.Project)
        {
            var o = new SaveFileDialog();

            string path;
            // The kind only picks the folder the dialog starts in. Any other kind leaves path
            // null.
            switch (kind)
            {
                case ProjectKind.Project:
                    path = Runtime.Configuration.ProjectsPath;
                    break;
                case ProjectKind.WorkspaceTemplate:
                    path = Runtime.Configuration.WorkspaceTemplateLibraryPath;
                    break;
                case ProjectKind.WorkspaceModule:
                    path = Runtime.Configuration.WorkspaceModuleLibraryPath;
                    break;
                case ProjectKind.SystemTemplate:
                    path = Runtime.Configuration.SystemTemplateLibraryPath;
                    break;
                case ProjectKind.SystemModule:
                    path = Runtime.Configuration.SystemModuleLibraryPath;
                    break;
                default:
                    path = null;
                    break;
            }

            // A missing or null folder falls back to the user's Personal folder.
            if (path != null && Directory.Exists(path))
                o.InitialDirectory = path;
            else o.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            o.Filter = Resources.SoltaNorProjectFileFilter;

            var result = o.ShowDialog();
            if (result == DialogResult.OK)
            {
                // Passing true makes the chosen file the document's file. This returns true only
                // when storing succeeds.
                return StoreGraph(o.FileName, true);
            }
            return false;
        }

        /// <summary>
        /// Pass false to write a copy without renaming the document. Storage errors are traced
        /// and shown to the user, and FileName changes only after Store succeeds.
        /// </summary>
        public void Save(string file, bool updateDocFileName)
        {
            // StoreGraph's true or false result is dropped here, so callers of Save cannot tell
            // whether it failed.
            StoreGraph(file, updateDocFileName);
        }

        private bool StoreGraph(string file, bool updateDocFileName)
        {
            // The storage object is bound to the target file and writes the whole graph with
            // Store.
            var gs = new XmlGraphStorage(Graph.Runtime, file);
            try
            {
                gs.Store(Graph);
                if (updateDocFileName)
                    FileName = file;
            }
            catch (Exception x)
            {
                CoreTrace.Warning(0x26e, Resources.Document_Save_Error, x);
                MessageBox.Show(Resources.Document_Save_Error + Environment.NewLine + x.Message, Caption,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                // After a failure FileName keeps its old value, and the caller gets false.
                return false;
            }
            return true;
        }

        public void UseAsTemplate()
        {
            // The graph is cut off from its storage and marked dirty, and FileName becomes null.
            // Because of that, the next Save goes through SaveAs instead of overwriting the
            // template's file.
            Graph.GraphStorage = null;
            Graph.Dirty = true;
            Graph.MakeNameUnique(false);
            FileName = null;
        }

        private void EditorControlExtPreviewKeyDownHandler(object sender, KeyEventArgs e)
        {
            if (SelectedNode != null)
            {
                if (e.Modifiers == Keys.Control)
                {
                    switch (e.KeyCode)
                    {
                        case Keys.I:
                            Core.NodeIsolate(SelectedNode);
                            break;
                        case Keys.D:
                            Core.NodeDuplicate(SelectedNode);
                            break;
                    }
                }

                if (e.Modifiers == Keys.Alt)
                {
                    switch (e.KeyCode)
                    {
                        case Keys.Return:
                            InvokeNodeHandler(Actions.NodePropertiesHandler, SelectedNode, SecondarySelectedNodes);
                            break;
                    }
                }

                if (e.Modifiers == Keys.None)
                {
                    switch (e.KeyCode)
                    {
                        case Keys.Left:
                            InvokeNodeHandler(Actions.NodeMoveLeftHandler, SelectedNode, SecondarySelectedNodes);
                            break;
                        case Keys.Right:
                            InvokeNodeHandler(Actions.NodeMoveRightHandler, SelectedNode, SecondarySelectedNodes);
                            break;
                        case Keys.Up:
                            InvokeNodeHandler(Actions.NodeMoveUpHandler, SelectedNode, SecondarySelectedNodes);
                            break;
                        case Keys.Down:
                            InvokeNodeHandler(Actions.NodeMoveDownHandler, SelectedNode, SecondarySelectedNodes);
                            break;
                        case Keys.Delete:
                            InvokeNodeHandler(Actions.NodeDeleteHandler, SelectedNode, SecondarySelectedNodes);
                            break;
                        case Keys.Escape:
                            SelectedNode = null;
                            break;
                    }
                }
            }
            else if (e.Modifiers == Keys.Alt)
            {
                switch (e.KeyCode)
                {
                    case Keys.Return:
                        InvokeDocHandler(Actions.GraphPropertiesHandler);
                        break;
                }
            }

            // Every key, matched or not, is marked handled and its key press is suppressed.
            e.Handled = true;
            e.SuppressKeyPress = true;
        }

        private void InvokeDocHandler(EventHandler h)
        {
            // The handler receives the document through the ActionSender wrapper as its sender.
            // The node, port and pin variants below work the same way, with their own wrapper.
            h(new Actions.ActionSender(new Actions.DocWrapper(this)), EventArgs.Empty);
        }

        private void InvokeNodeHandler(EventHandler h, INode n, IEnumerable<INode> secondary)
        {
            h(new Actions.ActionSender(new Actions.NodeWrapper(this, n, secondary)), EventArgs.Empty);
        }

        private void InvokePortHandler(EventHandler h, IPort p)
        {
            h(new Actions.ActionSender(new Actions.PortWrapper(this, p)), EventArgs.Empty);
        }

        private void InvokePinHandler(EventHandler h, Pin p)
        {
            h(new Actions.ActionSender(new Actions.PinWrapper(this, p)), EventArgs.Empty);
        }

        private void NotifyCaptionChanged()
        {
            // The floating window's title and the tab's text are both set to the same caption.
            View.Text = Caption;
            View.TabText = Caption;
            // The window title shows the current document's caption.
            if (core.CurrentDoc == this)
                core.CurrentDoc = this;
        }

        protected void OnSelection()
        {
            // The event is raised only when it has subscribers.
            if (Selected != null)
                Selected(this, EventArgs.Empty);
        }

        private void GraphGraphNameChangedHandler(object sender, EventArgs e)
        {
            NotifyCaptionChanged();
        }

        private void ViewEnterHandler(object sender, EventArgs e)
        {
            OnSelection();
        }

        /// <summary>
        /// A click on the document's tab or its view becoming the active one shows the view; the
        /// focus, and with it Enter, does not follow under Mono.
        /// </summary>
        private void ViewVisibleChangedHandler(object sender, EventArgs e)
        {
            // Only a change to visible counts as selection, so hiding the view raises nothing.
            if (view.Visible)
                OnSelection();
        }

        private void ViewFormClosingHandler(object sender, FormClosingEventArgs e)
        {
            if (isDisposing)
                return;
            // The core decides whether to close. A false from core.Close cancels closing and keeps
            // the tab open.
            e.Cancel = !core.Close(this);
        }
    }
}
