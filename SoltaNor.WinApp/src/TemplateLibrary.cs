using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using SoltaNor.Core;
using SoltaNor.WinApp.Properties;

namespace SoltaNor.WinApp
{
    /// <summary>
    /// The graph templates of the system folder (templates/) and of the workspace
    /// (projects/templates/, where Save as template writes). A new document made from a template
    /// is the template's graph detached from its file, so saving it asks for a new file.
    /// </summary>
    public class TemplateLibrary
    {
        private readonly GUICore core;

        public TemplateLibrary(GUICore core)
        {
            this.core = core;
        }

        /// <summary>
        /// Read from disk on each call, so templates saved meanwhile are included.
        /// </summary>
        public FolderNode SystemTemplates
        {
            get { return new FolderNode(Resources.SystemTemplate, core.Runtime.Configuration.SystemTemplateLibraryPath); }
        }

        public FolderNode WorkspaceTemplates
        {
            get { return new FolderNode(Resources.WorkspaceTemplate, core.Runtime.Configuration.WorkspaceTemplateLibraryPath); }
        }

        public Document NewDocument(TemplateNode template)
        {
            var doc = core.Open(template.FullPath);
            if (doc != null)
                doc.UseAsTemplate();
            return doc;
        }

        /// <summary>
        /// Fills a menu with one submenu per library: its folders as submenus and its templates as
        /// items that make a new document. Meant for the DropDownOpening event of a menu item, so
        /// the menu always shows the current files.
        /// </summary>
        public void PopulateMenu(ToolStripItemCollection items)
        {
            items.Clear();
            items.Add(BuildMenu(SystemTemplates, Resources.img_System1));
            items.Add(BuildMenu(WorkspaceTemplates, Resources.img_Library));
        }

        private ToolStripMenuItem BuildMenu(FolderNode folder, System.Drawing.Image image)
        {
            var mi = new ToolStripMenuItem(folder.Name, image);
            foreach (var sub in folder.Folders)
                mi.DropDownItems.Add(BuildMenu(sub, Resources.img_Category));
            foreach (var t in folder.Templates)
            {
                var template = t;
                var ti = new ToolStripMenuItem(t.Name, Resources.img_Page, (s, e) => NewDocument(template)) { ToolTipText = t.Description };
                mi.DropDownItems.Add(ti);
            }
            mi.Enabled = mi.DropDownItems.Count > 0;
            return mi;
        }

        /// <summary>
        /// A folder of a template library; a null or missing path gives an empty folder.
        /// </summary>
        public class FolderNode
        {
            private readonly List<FolderNode> folders = new List<FolderNode>();
            private readonly List<TemplateNode> templates = new List<TemplateNode>();

            public FolderNode(string name, string path)
            {
                Name = name;
                FullPath = path;
                if (path == null || !Directory.Exists(path)) return;
                try
                {
                    foreach (var dir in Directory.GetDirectories(path).OrderBy(d => d))
                        folders.Add(new FolderNode(Path.GetFileName(dir), dir));
                    foreach (var file in Directory.GetFiles(path, "*.dyn").Concat(Directory.GetFiles(path, "*.xml")).OrderBy(f => f))
                        templates.Add(new TemplateNode(file));
                }
                catch (Exception e)
                {
                    CoreTrace.Warning(0, Resources.FolderNode_BrowsingFolderFailed + "\n" + path, e);
                }
            }

            public string Name { get; private set; }

            public string FullPath { get; private set; }

            public IEnumerable<FolderNode> Folders
            {
                get { return folders; }
            }

            public IEnumerable<TemplateNode> Templates
            {
                get { return templates; }
            }
        }

        /// <summary>
        /// A template file with the name and description of its graph. A file that is no graph
        /// file keeps its file name and says so in its description.
        /// </summary>
        public class TemplateNode
        {
            public TemplateNode(string fullPath)
            {
                FullPath = fullPath;
                try
                {
                    using (var reader = XmlReader.Create(fullPath))
                    {
                        if (!reader.ReadToFollowing("project", Persistence.Xml.NS) ||
                            !reader.ReadToFollowing("graph", Persistence.Xml.NS) ||
                            !reader.ReadToFollowing("name", Persistence.Xml.NS))
                            throw new XmlException(Resources.TemplateNode_UnexpectedXmlStructure);
                        Name = reader.ReadElementString("name", Persistence.Xml.NS).Trim();
                        Description = reader.ReadToFollowing("description", Persistence.Xml.NS)
                            ? reader.ReadElementString("description", Persistence.Xml.NS).Trim()
                            : "";
                    }
                }
                catch (Exception e)
                {
                    Name = Path.GetFileNameWithoutExtension(fullPath) + " *";
                    Description = e.Message;
                }
            }

            public string FullPath { get; private set; }

            public string Name { get; private set; }

            public string Description { get; private set; }
        }
    }
}
