using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.Ext.Remoting;
using SoltaNor.WinApp.Properties;
using SoltaNor.WinApp.Tools;
using WeifenLuo.WinFormsUI.Docking;

namespace SoltaNor.WinApp
{
    /// <summary>
    /// Main window of the editor: menus and tool bar for the documents, the editing actions, the
    /// views, the styles and the web server, around the DockPanel that holds views and documents.
    /// </summary>
    public class MainForm : Form, IGuiHost
    {
        private readonly GUICore core;
        private readonly DockPanel dockPanel;
        private readonly MenuStrip menu = new MenuStrip();
        private readonly ToolStrip toolBar = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
        private readonly ToolStripMenuItem viewMenu = new ToolStripMenuItem("&View");
        private readonly ToolStripMenuItem stylesMenu = new ToolStripMenuItem("&Styles", Resources.img_Styles);
        private ToolStripItem[] documentItems;
        private ToolStripMenuItem startServerItem, stopServerItem, openWebItem;

        public MainForm(GUICore core)
        {
            this.core = core;
            core.GuiHost = this;

            Text = "SoltaNor";
#if DEBUG
            Text += " [" + Resources.MainForm_DEBUG + "]";
#endif
            Icon = Resources.ico_SoltaNors;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(
                core.PropertyStorage.ReadPropertyAsInt32("MainForm_X", 50),
                core.PropertyStorage.ReadPropertyAsInt32("MainForm_Y", 50));
            ClientSize = new Size(
                core.PropertyStorage.ReadPropertyAsInt32("MainForm_Width", 1000),
                core.PropertyStorage.ReadPropertyAsInt32("MainForm_Height", 700));
            WindowState = core.PropertyStorage.ReadPropertyAsEnum<FormWindowState>("MainForm_WindowState", FormWindowState.Normal);

            dockPanel = new DockPanel { Dock = DockStyle.Fill, Theme = new VS2005Theme() };

            BuildMenus();
            Controls.Add(dockPanel);
            Controls.Add(toolBar);
            Controls.Add(menu);
            MainMenuStrip = menu;

            core.CurrentDocument += (s, e) => UpdateGui();
            // The document whose tab is active is the core's current document.
            dockPanel.ActiveDocumentChanged += (s, e) =>
            {
                var view = dockPanel.ActiveDocument as DocumentView;
                if (view != null && core.CurrentDoc != view.Document)
                    core.CurrentDoc = view.Document;
            };
            Load += MainFormLoad;
            FormClosing += MainFormFormClosing;
        }

        public DockPanel DockPanel
        {
            get { return dockPanel; }
        }

        /// <summary>
        /// A graph file opened when the window is loaded.
        /// </summary>
        public string StartupFile { get; set; }

        private void BuildMenus()
        {
            var fileMenu = new ToolStripMenuItem("&File");
            var newItem = Item("&New", Resources.img_NewDocument, Keys.Control | Keys.N, (s, e) => core.NewDocument());
            var openItem = Item("&Open...", Resources.img_Open, Keys.Control | Keys.O, (s, e) => core.Open());
            // The template menu lists the system and workspace templates each time the File menu opens.
            var fromTemplateItem = new ToolStripMenuItem("New from &template");
            fileMenu.DropDownOpening += (s, e) => core.TemplateLibrary.PopulateMenu(fromTemplateItem.DropDownItems);
            var saveItem = Item("&Save", Resources.img_Save, Keys.Control | Keys.S, (s, e) => core.CurrentDoc.Save());
            var saveAsItem = Item("Save &as...", null, Keys.None, (s, e) => core.CurrentDoc.SaveAs());
            var saveAsTemplateItem = new ToolStripMenuItem("Save as &template");
            saveAsTemplateItem.DropDownItems.Add(Item(Resources.WorkspaceTemplate + "...", Resources.img_OpenUser, Keys.None, (s, e) => core.CurrentDoc.SaveAs(ProjectKind.WorkspaceTemplate)));
            saveAsTemplateItem.DropDownItems.Add(Item(Resources.SystemTemplate + "...", Resources.img_OpenSystem, Keys.None, (s, e) => core.CurrentDoc.SaveAs(ProjectKind.SystemTemplate)));
            var useAsTemplateItem = Item("&Use as template", null, Keys.None, (s, e) => core.CurrentDoc.UseAsTemplate());
            var exportItem = Item("&Export as image...", Resources.img_ExportAsImage, Keys.None, (s, e) => new ExportAsImageForm().ShowDialog(this, core.CurrentDoc));
            var closeItem = Item("&Close", Resources.img_Close, Keys.Control | Keys.F4, (s, e) => core.Close(core.CurrentDoc));
            fileMenu.DropDownItems.AddRange(new ToolStripItem[] {
                newItem, fromTemplateItem, openItem, new ToolStripSeparator(), saveItem, saveAsItem, saveAsTemplateItem, useAsTemplateItem,
                new ToolStripSeparator(), exportItem, new ToolStripSeparator(), closeItem, new ToolStripSeparator(),
                Item("E&xit", null, Keys.Alt | Keys.F4, (s, e) => Close()) });

            var editMenu = new ToolStripMenuItem("&Edit");
            var cutItem = Item("Cu&t", Resources.img_Cut, Keys.Control | Keys.X, OnNodes(Actions.NodeCutHandler));
            var copyItem = Item("&Copy", Resources.img_Copy, Keys.Control | Keys.C, OnNodes(Actions.NodeCopyHandler));
            var pasteItem = Item("&Paste", Resources.img_Paste, Keys.Control | Keys.V, OnDocument(Actions.NodePasteHandler));
            var selectAllItem = Item("Select &all", null, Keys.Control | Keys.A, OnDocument(Actions.GraphSelectAllHandler));
            var alignItems = new[] {
                Item("Align &left", Resources.img_AlignLeft, Keys.None, OnNodes(Actions.NodeAlignLeft)),
                Item("Align &right", Resources.img_AlignRight, Keys.None, OnNodes(Actions.NodeAlignRight)),
                Item("Align &top", Resources.img_AlignTop, Keys.None, OnNodes(Actions.NodeAlignTop)),
                Item("Align &bottom", Resources.img_AlignBottom, Keys.None, OnNodes(Actions.NodeAlignBottom)),
                Item("Center &horizontally", Resources.img_AlignCenteredHorizontal, Keys.None, OnNodes(Actions.NodeAlignCenteredHorizontal)),
                Item("Center &vertically", Resources.img_AlignCenteredVertical, Keys.None, OnNodes(Actions.NodeAlignCenteredVertical)) };
            var alignMenu = new ToolStripMenuItem("A&lign");
            alignMenu.DropDownItems.AddRange(alignItems);
            var isolateItem = Item(Resources.NodeMenu_Isolate, null, Keys.None, OnNodes(Actions.NodeIsolateHandler));
            var groupItem = Item("&Group to sub-graph...", Resources.img_GroupToSubGraph, Keys.None, OnNodes(Actions.NodeGroupToSubGraphHandler));
            var propertiesItem = Item(Resources.Menu_Properties, Resources.img_Properties, Keys.None, PropertiesClick);
            editMenu.DropDownItems.AddRange(new ToolStripItem[] {
                cutItem, copyItem, pasteItem, new ToolStripSeparator(), selectAllItem, new ToolStripSeparator(),
                alignMenu, isolateItem, groupItem, new ToolStripSeparator(), propertiesItem });

            // One item per view with a menu entry, ordered by their sort index.
            foreach (var vd in core.ViewDescriptors.Where(v => v.WithAutoUI).OrderBy(v => v.SortIndex))
            {
                var view = vd.View;
                var item = Item(vd.Caption, view.Icon != null ? view.Icon.ToBitmap() : null, vd.Shortcut, (s, e) => ToggleView(view));
                item.Tag = view;
                viewMenu.DropDownItems.Add(item);
            }
            viewMenu.DropDownItems.Add(new ToolStripSeparator());
            viewMenu.DropDownItems.Add(stylesMenu);
            viewMenu.DropDownOpening += (s, e) => UpdateGui();
            foreach (var file in core.SystemStyleFiles)
            {
                string styleFile = file;
                stylesMenu.DropDownItems.Add(Item(Path.GetFileNameWithoutExtension(file), null, Keys.None, (s, e) => LoadStyle(styleFile)));
            }
            stylesMenu.Enabled = stylesMenu.DropDownItems.Count > 0;

            var toolsMenu = new ToolStripMenuItem("&Tools");
            startServerItem = Item("S&tart web server", Resources.img_StartServer, Keys.None, (s, e) => NancyServerContext.Instance.StartServer());
            stopServerItem = Item("Sto&p web server", Resources.img_StopServer, Keys.None, (s, e) => NancyServerContext.Instance.StopServer());
            openWebItem = Item("Open &web interface", Resources.img_OpenWebInterface, Keys.None, OpenWebInterfaceClick);
            toolsMenu.DropDownItems.AddRange(new ToolStripItem[] {
                startServerItem, stopServerItem, openWebItem, new ToolStripSeparator(),
                Item("&Settings...", Resources.img_Settings, Keys.None, (s, e) => new SettingsDialog(core).ShowDialog(this)) });
            toolsMenu.DropDownOpening += (s, e) => UpdateGui();

            var helpMenu = new ToolStripMenuItem("&Help");
            helpMenu.DropDownItems.Add(Item(Resources.Help_Title, Resources.img_Help, Keys.F1, (s, e) => core.GetView("View.Help").Show(dockPanel)));

            menu.Items.AddRange(new ToolStripItem[] { fileMenu, editMenu, viewMenu, toolsMenu, helpMenu });

            toolBar.Items.AddRange(new ToolStripItem[] {
                Button(newItem), Button(openItem), Button(saveItem), new ToolStripSeparator(),
                Button(cutItem), Button(copyItem), Button(pasteItem), new ToolStripSeparator(),
                Button(groupItem), Button(exportItem), new ToolStripSeparator(),
                Button(startServerItem), Button(stopServerItem), Button(openWebItem) });

            documentItems = new ToolStripItem[] { saveItem, saveAsItem, saveAsTemplateItem, useAsTemplateItem, exportItem, closeItem,
                cutItem, copyItem, pasteItem, selectAllItem, alignMenu, isolateItem, groupItem, propertiesItem };
        }

        private static ToolStripMenuItem Item(string text, Image image, Keys shortcut, EventHandler click)
        {
            var item = new ToolStripMenuItem(text, image, click);
            if (shortcut != Keys.None)
                item.ShortcutKeys = shortcut;
            return item;
        }

        /// <summary>
        /// A tool bar button that runs the click handlers of the given menu item and is enabled
        /// with it.
        /// </summary>
        private static ToolStripItem Button(ToolStripMenuItem item)
        {
            var button = new ToolStripButton(item.Text.Replace("&", "").Replace("...", ""), item.Image, (s, e) => item.PerformClick());
            item.EnabledChanged += (s, e) => button.Enabled = item.Enabled;
            return button;
        }

        /// <summary>
        /// Runs an action handler on the current document, which it finds in the sender's tag.
        /// </summary>
        private EventHandler OnDocument(EventHandler handler)
        {
            return (s, e) =>
            {
                if (core.CurrentDoc == null) return;
                ((ToolStripItem)s).Tag = new Actions.DocWrapper(core.CurrentDoc);
                handler(s, e);
            };
        }

        /// <summary>
        /// Runs an action handler on the selected nodes of the current document.
        /// </summary>
        private EventHandler OnNodes(EventHandler handler)
        {
            return (s, e) =>
            {
                var doc = core.CurrentDoc;
                if (doc == null || doc.SelectedNode == null) return;
                ((ToolStripItem)s).Tag = new Actions.NodeWrapper(doc, doc.SelectedNode, doc.SecondarySelectedNodes.ToList());
                handler(s, e);
            };
        }

        private void PropertiesClick(object sender, EventArgs e)
        {
            try
            {
                if (core.CurrentDoc != null && core.CurrentDoc.SelectedNode != null)
                    OnNodes(Actions.NodePropertiesHandler)(sender, e);
                else
                    OnDocument(Actions.GraphPropertiesHandler)(sender, e);
            }
            catch (Exception ex)
            {
                CoreTrace.Error(760, Resources.MainForm_PropertyDialogShowException, ex);
                MessageBox.Show(this, Resources.MainForm_PropertyDialogShowException + Environment.NewLine + ex.Message,
                    Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ToggleView(DockContent view)
        {
            if (view.DockPanel != null && !view.IsHidden)
                view.Hide();
            else
                view.Show(dockPanel);
        }

        private void LoadStyle(string file)
        {
            core.PaintSettings.LoadFromFile(file);
            foreach (var doc in core.Documents)
                doc.Repaint(true);
        }

        private void OpenWebInterfaceClick(object sender, EventArgs e)
        {
            var server = NancyServerContext.Instance;
            string url = string.Format("http://{0}:{1}{2}", server.Configuration.HostName, server.Configuration.Port, server.ServerBasePath);
            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                CoreTrace.Warning(761, url, ex);
            }
        }

        /// <summary>
        /// Brings the title, the enabled states and the view check marks up to date.
        /// </summary>
        public void UpdateGui()
        {
            var doc = core.CurrentDoc;
            Text = "SoltaNor" + (doc != null ? " - " + doc.Caption : "");
#if DEBUG
            Text += " [" + Resources.MainForm_DEBUG + "]";
#endif
            foreach (var item in documentItems)
                item.Enabled = doc != null;
            foreach (ToolStripItem item in viewMenu.DropDownItems)
            {
                var view = item.Tag as DockContent;
                if (view != null)
                    ((ToolStripMenuItem)item).Checked = view.DockPanel != null && !view.IsHidden;
            }
            bool server = NancyServerContext.IsInstanceInitialized;
            bool running = server && NancyServerContext.Instance.IsServerRunning;
            startServerItem.Enabled = server && !running;
            stopServerItem.Enabled = running;
            openWebItem.Enabled = running;
        }

        /// <summary>
        /// Lays out the views, starts with an empty document and opens the startup file.
        /// </summary>
        private void MainFormLoad(object sender, EventArgs e)
        {
            core.RestoreViewStates();
            core.NewDocument();
            if (StartupFile == null) return;

            if (!File.Exists(StartupFile))
            {
                MessageBox.Show(this, string.Format(Resources.MainForm_ProgramFileNotFound, StartupFile),
                    Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            CoreTrace.Info(762, string.Format(Resources.MainForm_LoadingProgramFile, StartupFile));
            Document opened = null;
            try
            {
                opened = core.Open(StartupFile);
            }
            catch (Exception ex)
            {
                CoreTrace.Error(763, string.Format(Resources.MainForm_InvalidProgramFile, StartupFile), ex);
            }
            if (opened == null)
                MessageBox.Show(this, string.Format(Resources.MainForm_InvalidProgramFile, StartupFile),
                    Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Asks once whether unsaved graphs are to be saved, closes the documents and stores the
        /// layout and the window state.
        /// </summary>
        private void MainFormFormClosing(object sender, FormClosingEventArgs e)
        {
            var documents = core.Documents.Where(d => !d.IsSubGraph).ToList();
            var dirty = documents.Where(d => d.Graph.Dirty).ToList();
            if (dirty.Count > 0)
            {
                var result = MessageBox.Show(this, Resources.MainForm_UnsavedChanges, Resources.GUICore_Close_Caption,
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (result == DialogResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
                if (result == DialogResult.Yes)
                    dirty.ForEach(d => d.Save());
            }

            core.StoreViewStates();
            foreach (var doc in documents)
                core.Close(doc, false);

            var ps = core.PropertyStorage;
            if (WindowState != FormWindowState.Minimized)
                ps.WritePropertyEnum("MainForm_WindowState", WindowState);
            if (WindowState == FormWindowState.Normal)
            {
                ps.WriteProperty("MainForm_X", Location.X);
                ps.WriteProperty("MainForm_Y", Location.Y);
                ps.WriteProperty("MainForm_Width", ClientSize.Width);
                ps.WriteProperty("MainForm_Height", ClientSize.Height);
            }
        }
    }
}
