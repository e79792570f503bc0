using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;

using SoltaNor.Persistence;
using SoltaNor.Core;

namespace SoltaNor.WinApp
{
    /// <summary>
    /// Liest die Inhaltsangabe für die Hilfe (Sammlungs-Verzeichnis/content.xml)
    /// und stellt die Daten als zwei- und dreistufige Baumstrukturen für die Hilfe bereit.
    /// </summary>
    internal class HelpContentReader
    {
        public string Culture
        {
            get;
            private set;
        }

        /// <summary>
        /// Stays set once it has been raised; a later call reads the file but returns after
        /// validation, so one bad file stops all later libraries from loading.
        /// </summary>
        private bool xmlError;

        /// <summary>
        /// Liest eine Bibliothek mit ihren Knotenbeschreibung ein
        /// </summary>
        /// <param name="libraryDir">Das Verzeichnis der Bibliothek</param>
        public void ReadLibraryContent(string libraryDir)
        {
            string contentFile = Path.Combine(libraryDir, "content.xml");
            // A missing index throws instead of setting the error flag.
            if (!File.Exists(contentFile))
            {
                throw new FileNotFoundException();
            }

            XPathNavigator document;

            // Read content xml file
            try
            {
                XmlReader reader = XmlReader.Create(contentFile);
                XPathDocument xpathDoc = new XPathDocument(reader);
                // The XPathDocument holds the whole document, so the reader can be closed before
                // navigation.
                reader.Close();
                document = xpathDoc.CreateNavigator();

                // Validation errors are reported through the handler, which sets xmlError, instead
                // of being thrown.
                document.CheckValidity(Xml.Schemas, ValidationEventHandler);
                if (xmlError)
                {
                    return;
                }
            }
            catch (XmlException xe)
            {
                xmlError = true;
                // Malformed XML is logged and sets the error flag instead of propagating.
                CoreTrace.Warning(0x2d3, Properties.Resources.HelpContentReader_ErrorWhileReadingNodeReference, xe);
                return;
            }

            XPathNavigator contentNav = Xml.SelectSingle(document, "/hc:content");
            Culture = contentNav.GetAttribute("lang", "");

            XPathNavigator libraryNav = Xml.SelectSingle(document, "/hc:content/hc:lib");
            ReadLibrary(libraryDir, libraryNav);
        }

        /// <summary>
        /// Reads a library
        /// </summary>
        /// <param name="path">The library's directory</param>
        private void ReadLibrary(string path, XPathNavigator libNav)
        {
            string caption = Xml.SelectSingle(libNav, "@caption").Value;
            string desc = Xml.SelectSingle(libNav, "@description").Value;

            LibraryDescriptor ld = new LibraryDescriptor(path, caption, desc);

            // Adding the same directory a second time throws, because IDictionary.Add rejects
            // duplicate keys.
            libraries.Add(path, ld);

            // Only direct child groups are read here; ReadGroup recurses to deeper levels.
            XPathNodeIterator ni = Xml.Select(libNav, "hc:group");
            while (ni.MoveNext())
            {
                ReadGroup(ni.Current, ld, ld);
            }
        }

        /// <summary>
        /// Reads a group (group of group)
        /// </summary>
        private void ReadGroup(XPathNavigator groupNav, LibraryDescriptor ld, IGroupDescriptorCollection parent)
        {
            string caption = Xml.SelectSingle(groupNav, "@caption").Value;
            string desc = Xml.SelectSingle(groupNav, "@description").Value;

            // The library is passed into every group, however deep, so nodes can resolve their
            // files against the library directory.
            GroupDescriptor gd = new GroupDescriptor(ld, caption, desc);
            parent.AddGroupDescriptor(gd);

            // Add groups first
            XPathNodeIterator ni = Xml.Select(groupNav, "hc:group");
            while (ni.MoveNext())
            {
                ReadGroup(ni.Current, ld, gd);
            }

            // Then add nodes
            ni = Xml.Select(groupNav, "hc:node");
            while (ni.MoveNext())
            {
                ReadNode(ni.Current, gd);
            }
        }

        /// <summary>
        /// Reads a node with its caption from its file
        /// </summary>
        /// <param name="nodeNav">content node used to construct file info</param>
        /// <param name="gd">Group descriptor to append new node descriptor to</param>
        private void ReadNode(XPathItem nodeNav, GroupDescriptor gd)
        {
            string nodeTypeName = nodeNav.Value.Trim();
            // A dotted type name maps to a relative file. For example, "A.B.Sum" gives
            // "A.B/Sum.xml". A name without a dot makes LastIndexOf return -1, and Substring then
            // throws.
            string nnSpace = nodeTypeName.Substring(0, nodeTypeName.LastIndexOf('.'));
            string nnName = nodeTypeName.Substring(nnSpace.Length + 1);
            string nodeFile = Path.Combine(nnSpace, nnName + ".xml");
            string caption = GetNodeCaption(Path.Combine(gd.Library.Directory, nodeFile));
            // Nodes whose caption cannot be read are left out of the group rather than added with
            // an empty caption.
            if (caption != null)
            {
                gd.AddNodeDescriptor(new NodeDescriptor(caption, nodeFile));
            }
        }

        /// <summary>
        /// Gets the caption of a node by reading it from the node's definition xml file
        /// <remarks>
        /// The node file has been validated before.
        /// Here only the node's caption is taken for the help system.
        /// </remarks>
        /// </summary>
        /// <param name="file">node file</param>
        private string GetNodeCaption(string file)
        {
            string caption = null;
            try
            {
                XmlReader reader = XmlReader.Create(file);
                // Only the first caption element under the first node element is used; if either
                // one is missing, the result is null.
                if (reader.ReadToFollowing("node"))
                {
                    if (reader.ReadToDescendant("caption"))
                    {
                        caption = reader.ReadElementContentAsString();
                    }
                }
                reader.Close();
                return caption;
            }
            catch (Exception e)
            {
                CoreTrace.Warning(0x2d4, Properties.Resources.HelpContentReader_ErrorWhileReadingNodeDescription, e);
                return null;
            }
        }

        /// <summary>
        /// Returns the list of libraries
        /// </summary>
        public IEnumerable<LibraryDescriptor> Libraries
        {
            get
            {
                return libraries.Values;
            }
        }

        /// <summary>
        /// Keyed by library directory.
        /// </summary>
        readonly IDictionary<string, LibraryDescriptor> libraries = new ConcurrentDictionary<string, LibraryDescriptor>();

        private void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            xmlError = true;
            CoreTrace.Warning(0x2d5, e.Message, e.Exception);
        }
        /// <summary>
        /// True, if error in file has been detected
        /// </summary>
        public bool Error
        {
            get { return xmlError; }
        }
    }

    #region CONTENT DESCRIPTORS
    /// <summary>
    /// Beschreibt eine Bibliothek für die Hilfe
    /// </summary>
    internal class LibraryDescriptor : IGroupDescriptorCollection
    {
        private readonly string directory;
        private readonly string name;
        private readonly string file;
        private readonly IList<GroupDescriptor> groups = new List<GroupDescriptor>();

        /// <summary>
        /// Built by the reader with the caption as the name and the description as the file.
        /// </summary>
        public LibraryDescriptor(string directory, string name, string file)
        {
            this.directory = directory;
            this.name = name;
            this.file = file;
        }

        public void AddGroupDescriptor(GroupDescriptor gd)
        {
            groups.Add(gd);
        }

        public string Directory
        {
            get { return directory; }
        }

        public string Name
        {
            get { return name; }
        }

        public string File
        {
            get { return file; }
        }

        public IList<GroupDescriptor> Groups
        {
            get { return groups; }
        }
    }

    /// <summary>
    /// Beschreibt eine Bibliotheksgruppe für die Hilfe
    /// </summary>
    internal class GroupDescriptor : IGroupDescriptorCollection
    {
        private readonly LibraryDescriptor library;
        private readonly string name;
        private readonly string file;
        private readonly IList<NodeDescriptor> nodes = new List<NodeDescriptor>();
        private readonly IList<GroupDescriptor> groups = new List<GroupDescriptor>();

        public GroupDescriptor(LibraryDescriptor library, string name, string file)
        {
            this.library = library;
            this.name = name;
            this.file = file;
        }

        public void AddNodeDescriptor(NodeDescriptor nd)
        {
            nodes.Add(nd);
        }

        public void AddGroupDescriptor(GroupDescriptor gd)
        {
            groups.Add(gd);
        }

        public LibraryDescriptor Library
        {
            get { return library; }
        }

        public string Name
        {
            get { return name; }
        }

        public string File
        {
            get { return file; }
        }

        public IList<NodeDescriptor> Nodes
        {
            get { return nodes; }
        }

        public IList<GroupDescriptor> Groups
        {
            get { return groups; }
        }
    }

    /// <summary>
    /// Beschreibung eines Knoten für die Hilfe
    /// </summary>
    internal class NodeDescriptor
    {
        private readonly string name;
        private readonly string file;

        public NodeDescriptor(string name, string file)
        {
            this.name = name;
            this.file = file;
        }

        public string Name
        {
            get { return name; }
        }

        public string File
        {
            get { return file; }
        }
    }
    #endregion
}
