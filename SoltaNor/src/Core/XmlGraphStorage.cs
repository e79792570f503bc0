namespace SoltaNor.Core
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Resources;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.XPath;
    using SoltaNor.Model;
    using SoltaNor.Persistence;

    /// <summary>
    /// Implements serialization and deserialization of graphs in Xml format.
    /// </summary>
    public class XmlGraphStorage :
        IGraphStorage
    {
        /// <summary>
        /// The current DN file Xml version's major and minor (special) revision.
        /// </summary>
        public const float FORMAT_VERSION = 2.1f;

        /// <summary>The runtime in which data is compared.</summary>
        private readonly IRuntime runtime;

        /// <summary>The file to write to and read from.</summary>
        private readonly string file;

        /// <summary>States if an error was reported during reading.</summary>
        private bool xmlReadFailed;

        // cache docRoot if successfully read from file
        private XmlElement docRoot;

        /// <summary>
        /// Constructor for a Xml storage.
        /// </summary>
        /// <param name="runtime">The runtime to use for the failure rate context.</param>
        /// <param name="file">The file to store to or restore from.</param>
        public XmlGraphStorage(
            IRuntime runtime,
            string file)
        {
            this.runtime = runtime;
            this.file = file;
        }

        /// <summary>
        /// Storing the graph to the associated file.
        /// </summary>
        /// <param name="graph">The graph to store.</param>
        public void Store(
            IGraph graph)
        {
            // CloseOutput makes Close release the file itself, not just the writer.
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, IndentChars = "  ", CloseOutput = true };
            XmlWriter writer = XmlWriter.Create(file, settings);
            if (writer == null)
            {
                throw new InvalidOperationException(
                    string.Format(Properties.Resources.XmlGraphStorage_Store_FileNotWriteable, file));
            }

            writer.WriteStartDocument();
            Xml.StartEl(writer, "project");
            Xml.Attr(writer, "version", FORMAT_VERSION);
            WriteDependencies(writer, graph.Children);
            Xml.StartEl(writer, "graph");
            SerializedGraph.SerializeGraph(writer, graph);
            Xml.EndEl(writer);

            Xml.EndEl(writer);
            writer.WriteEndDocument();
            writer.Close();

            // After writing, the graph is bound to this storage, and later extension restores read
            // from this file.
            graph.GraphStorage = this;
            // force graph to reload
            this.docRoot = null;
        }

        /// <summary>
        /// Writes "dependencies" element with the "core" and "assembly" sub elements.
        /// </summary>
        /// <param name="w">Xml writer to serialize to.</param>
        /// <param name="graph">The graph from which to access all nodes.</param>
        private static void WriteDependencies(XmlWriter w, IEnumerable<INode> graph)
        {
            Xml.StartEl(w, "dependencies");

            // write core
            Xml.El(w, "core", typeof(Runtime).Assembly.GetName().FullName);

            // gets all assemblies, which are unique
            List<Assembly> list = new List<Assembly>();
            foreach (INode node in graph)
            {
                Type t = node.GetType();
                Assembly a = t.Assembly;
                // Many nodes share one assembly, so each assembly is listed only once.
                if (!list.Contains(a))
                {
                    list.Add(a);
                }
            }

            // sort the assemblies by name
            list.Sort((Assembly a1, Assembly a2) => a1.GetName().Name.CompareTo(a2.GetName().Name));

            // write assembly dependencies
            foreach (Assembly assembly in list)
            {
                Xml.El(w, "assembly", assembly.GetName().FullName);
            }

            Xml.EndEl(w);
        }

        /// <summary>
        /// Writes all specified extensions that are using storage to the Xml stream.
        /// </summary>
        /// <typeparam name="T">The type of the entity the extensions are attached to.</typeparam>
        /// <param name="w">Xml writer to serialize to.</param>
        /// <param name="o">The entity holding the extensions.</param>
        public static void StoreExtensions<T>(XmlWriter w, IExtensible<T> o)
        {
            foreach (IExtension<T> extension in o.GetAllAttachedExtensions())
            {
                // Only extensions that opt into storage are written. The others are absent from
                // the file and keep their current state on restore.
                if (extension.IsUsingStorage)
                {
                    Xml.StartEl(w, "extension");
                    // Both the ID and the full type name are written, because the restore paths
                    // match on one or both of them.
                    Xml.Attr(w, "extensionID", extension.Id);
                    Xml.Attr(w, "type", extension.GetType().FullName);
                    XmlPropertyWriter writer = new XmlPropertyWriter();
                    extension.OnStore(writer);
                    writer.WriteToXml(w);
                    Xml.EndEl(w);
                }
            }
        }

        /// <summary>
        /// Restoring the graph from the associated file.
        /// </summary>
        /// <param name="extensions">The graph extensions to register before deserializing.</param>
        /// <returns>The restored graph.</returns>
        public IGraph Restore(
            params IExtension<IGraph>[] extensions)
        {
            XmlElement rootE = GetRootElement();
            // A null root means the file could not be read or failed validation, and the caller
            // gets null rather than an exception.
            if (rootE == null)
            {
                return null;
            }

            // check needed dependencies
            if (!CheckDependencies(rootE))
            {
                return null;
            }

            // restore from xml
            XmlElement graphNode = Xml.SelectElement(rootE, "//dn:project/dn:graph");
            // This storage instance is passed along so that the restored graph can later restore
            // extension data from the same file.
            return SerializedGraph.DeserializeGraph(graphNode, runtime, this, extensions);
        }

        /// <summary>
        /// Restores data in an already existing graph's specific extension from the file in which the graph was defined.
        /// </summary>
        /// <param name="graph">The full fledged graph to restore extension data to.</param>
        /// <param name="extension">The extension to restore.</param>
        public void RestoreGraphExtension(
            IGraph graph,
            IExtension<IGraph> extension)
        {
            XmlGraphStorage.RestoreGraphExtension(GetRootElement(), graph, extension);
        }

        /// <summary>
        /// Restores data in an already existing graph's node extensions from the file in which the graph was defined.
        /// </summary>
        /// <param name="graph">The full fledged graph to restore node extension data to.</param>
        /// <param name="nodeExtensionIds">The extension IDs of the extensions to restore.</param>
        public void RestoreNodeExtensions(
            IGraph graph,
            params string[] nodeExtensionIds)
        {
            XmlGraphStorage.RestoreNodeExtensions(GetRootElement(), graph, nodeExtensionIds);
        }

        /// <summary>
        /// Restores data in an already existing graph's node extensions from the file in which the graph was defined.
        /// </summary>
        /// <param name="graph">The full fledged graph to restore node extension data to.</param>
        /// <param name="nodeExtensionTypes">The types of the extensions to restore.</param>
        public void RestoreNodeExtensions(
            IGraph graph,
            params Type[] nodeExtensionTypes)
        {
            XmlGraphStorage.RestoreNodeExtensions(GetRootElement(), graph, nodeExtensionTypes);
        }

        /// <summary>
        /// Restores data in an already existing graph's port extensions from the file in which the graph was defined.
        /// </summary>
        /// <param name="graph">The full fledged graph to restore port extension data to.</param>
        /// <param name="portExtensionIds">The extension IDs of the extensions to restore.</param>
        public void RestorePortExtensions(
            IGraph graph,
            params string[] portExtensionIds)
        {
            XmlGraphStorage.RestorePortExtensions(GetRootElement(), graph, portExtensionIds);
        }

        /// <summary>
        /// Restores data in an already existing graph's port extensions from the file in which the graph was defined.
        /// </summary>
        /// <param name="graph">The full fledged graph to restore port extension data to.</param>
        /// <param name="portExtensionTypes">The types of the extensions to restore.</param>
        public void RestorePortExtensions(
            IGraph graph,
            params Type[] portExtensionTypes)
        {
            XmlGraphStorage.RestorePortExtensions(GetRootElement(), graph, portExtensionTypes);
        }

        /// <summary>
        /// Restores all specified extensions that are references to data in parents.
        /// </summary>
        /// <typeparam name="T">The type of the entity the extensions are attached to.</typeparam>
        /// <param name="e">The Xml element containing the date of the data.</param>
        /// <param name="o">The entity holding the extensions.</param>
        public static void RestoreStaticExtensions<T>(XmlElement e, IExtensible<T> o)
        {
            foreach (XmlElement extensionE in Xml.SelectElements(e, "dn:extension"))
            {
                string id = extensionE.GetAttribute("extensionID");
                string type = extensionE.GetAttribute("type");
                // Entries for extensions that are not loaded on the entity are skipped silently.
                if (!o.IsExtensionLoaded(id))
                {
                    continue;
                }

                // check if extension has the same type
                IExtension<T> extension = o.IsExtensionSupported(id) ? o.GetExtension(id) : null;
                // The entry is skipped when the loaded extension with this ID has a different
                // type, so data is never fed to an extension of another class.
                if (!extension.GetType().FullName.Equals(type))
                {
                    continue;
                }

                // read data fields of the extension
                XmlPropertyReader reader = new XmlPropertyReader();
                reader.ReadFromXml(extensionE);
                extension.OnRestore(reader);
            }
        }

        /// <summary>
        /// Restores all specified extensions that are references to data in parents.
        /// </summary>
        /// <typeparam name="T">The type of the entity the extensions are attached to.</typeparam>
        /// <param name="e">The Xml element containing the date of the data.</param>
        /// <param name="o">The entity holding the extensions.</param>
        /// <param name="extensionTypes">The extension types to store.</param>
        public static void RestoreDynamicExtensions<T>(XmlElement e, IExtensible<T> o, IEnumerable<Type> extensionTypes)
        {
            foreach (Type type in extensionTypes)
            {
                // Every entry with this type attribute is restored into the extension that has the
                // entry's ID. Entries whose ID is not loaded are skipped.
                foreach (XmlElement extensionE in Xml.SelectElements(e, "dn:extension[@type='" + type.FullName + "']"))
                {
                    string id = extensionE.GetAttribute("extensionID");
                    
                    IExtension<T> extension = o.IsExtensionSupported(id) ? o.GetExtension(id) : null;
                    if (extension == null)
                    {
                        continue;
                    }

                    // read data fields of the extension
                    XmlPropertyReader reader = new XmlPropertyReader();
                    reader.ReadFromXml(extensionE);
                    extension.OnRestore(reader);
                }
            }
        }

        /// <summary>
        /// Restores all specified extensions that are references to data in parents.
        /// </summary>
        /// <typeparam name="T">The type of the entity the extensions are attached to.</typeparam>
        /// <param name="e">The Xml element containing the date of the data.</param>
        /// <param name="o">The entity holding the extensions.</param>
        /// <param name="extensionIds">The IDs of the extensions to store.</param>
        public static void RestoreDynamicExtensions<T>(XmlElement e, IExtensible<T> o, IEnumerable<string> extensionIds)
        {
            foreach (string id in extensionIds)
            {
                // IDs that are not loaded on the entity are skipped before the file is searched.
                IExtension<T> extension = o.IsExtensionSupported(id) ? o.GetExtension(id) : null;
                if (extension == null)
                {
                    continue;
                }

                // Only the first entry with this ID under the element is used.
                XmlElement extensionE = Xml.SelectElement(e, "dn:extension[@extensionID='" + id + "']");
                if (extensionE == null)
                {
                    continue;
                }

                XmlPropertyReader reader = new XmlPropertyReader();
                reader.ReadFromXml(extensionE);
                extension.OnRestore(reader);
            }
        }

        /// <summary>
        /// Returns the single root node "/dn:project" of the content located in the "file".
        /// </summary>
        /// <returns>Single root node with the content of the file contained.</returns>
        public XmlElement GetRootElement()
        {
            // A cached root is returned without touching the file, so changes made on disk after
            // the first read are not seen until Store clears the cache.
            if (docRoot != null)
            {
                return docRoot;
            }

            // Without the schema for the namespace no validation can run, so nothing is loaded and
            // callers such as Restore get null.
            if (!Xml.Schemas.Contains(Xml.NS))
            {
                CoreTrace.Error(121, Properties.Resources.XmlGraphStorage_NoSchemaFound + "\n" + Properties.Resources.Namespace + ": " + Xml.NS);
                return null;
            }

            XmlReaderSettings settings = new XmlReaderSettings
            {
                ConformanceLevel = ConformanceLevel.Document,
                ValidationType = ValidationType.Schema,
                Schemas = Xml.Schemas,
                CloseInput = true
            };
            // Validation problems do not throw. They are only logged and set the failure flag,
            // which is checked after loading.
            settings.ValidationEventHandler += ValidationEventHandler;

            XmlReader r = null;
            // The flag is reset before every read so that a failure from an earlier attempt does
            // not reject this one.
            this.xmlReadFailed = false;
            try
            {
                r = XmlReader.Create(file, settings);

                // read Xml document content
                XmlDocument doc = new XmlDocument();
                doc.Load(r);
                this.docRoot = doc.DocumentElement;

                // reset to null if reading error was encountered
                if (xmlReadFailed)
                {
                    // The document loads even when validation reported errors, so the root is
                    // discarded here. A file that is not valid against the schema is never cached.
                    this.docRoot = null;
                }

                return docRoot;
            }
            catch (XmlException e)
            {
                this.xmlReadFailed = false;
                CoreTrace.Error(122, Properties.Resources.XmlGraphStorage_XmlException, e);
                return null;
            }
            finally
            {
                if (r != null)
                {
                    // CloseInput is set, so closing the reader also closes the file, including
                    // when loading throws.
                    r.Close();
                }
            }
        }

        /// <summary>
        /// Catching XML validation events when reading. Logs errors as warnings show in the logging
        /// debug window.
        /// </summary>
        /// <param name="sender">The object that generated the event.</param>
        /// <param name="e">The event arguments with the Exception object.</param>
        private void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            CoreTrace.Warning(129, e.Message, e.Exception);
            xmlReadFailed = true;
        }

        /// <summary>
        /// Restores a graph from a given Xml File.
        /// </summary>
        /// <param name="runtime">Runtime to restore to.</param>
        /// <param name="file">Xml file containing graph.</param>
        /// <param name="extensions">Extension instances to attach before deserialize graph.</param>
        /// <returns>Graph restored from file.</returns>
        public static IGraph Restore(IRuntime runtime, string file, params IExtension<IGraph>[] extensions)
        {
            // Each call creates its own storage, so no cached root is shared between calls.
            XmlGraphStorage graphStore = new XmlGraphStorage(runtime, file);
            return graphStore.Restore(extensions);
        }

        /// <summary>
        /// Checks for dependency compatibility in system DNCore and node library assemblies.
        /// Logs incompatibilities as warnings.
        /// </summary>
        /// <param name="rootE">The root node of the document.</param>
        /// <returns>True when the version is newer or equal to the required version
        /// false otherwise.</returns>
        private static bool CheckDependencies(XmlElement rootE)
        {
            // check for version compatibility
            string version = Xml.SelectString(rootE, "//dn:project/@version");
            // The version is parsed with the invariant culture, so "2.1" means two point one even
            // on machines whose culture uses a comma as the decimal separator.
            IFormatProvider formatProvider = CultureInfo.InvariantCulture.NumberFormat;

            float dnXmlVersion = float.Parse(version, formatProvider);
            // Files with an older format version are rejected and files with the same or a newer
            // version are accepted. For example, a file at 2.0 fails against 2.1, while 2.1 or 2.2
            // passes on to the library checks.
            if (dnXmlVersion < XmlGraphStorage.FORMAT_VERSION)
            {
                CoreTrace.WarningF(123, Properties.Resources.XmlGraphStorage_FileFormatErr, dnXmlVersion, FORMAT_VERSION);
                return false;
            }

            // check for DNCore version compatibility
            string actualVersion = Xml.SelectString(rootE, "//dn:project/dn:dependencies/dn:core") ?? "unknown";
            AssemblyName required;
            try
            {
                required = new AssemblyName(actualVersion);
            }
            catch
            {
                CoreTrace.Warning(124, Properties.Resources.XmlGraphStorage_WrongDNCoreDescription, actualVersion);
                return false;
            }

            // The core entry is compared with the assembly that defines Runtime in this process,
            // which is the same assembly that Store writes as "core".
            AssemblyName found = typeof(Runtime).Assembly.GetName();
            
            bool compatible = CheckAssemblyCompatibility(required, found);
            if (!compatible)
            {
                CoreTrace.WarningF(125, Properties.Resources.XmlGraphStorage_WrongDNCoreVersion, required.Version, found.Version);
                return false;
            }

            // check assembly dependencies
            List<AssemblyName> deps = new List<AssemblyName>();
            // Only assemblies already loaded into the current AppDomain count. A library on disk
            // that has not been loaded yet is reported as missing.
            Assembly[] loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            // A malformed assembly entry does not stop the scan. Every entry is still checked and
            // logged, and the method fails at the end.
            bool parseException = false;

            // iterate over all required assemblies
            foreach (string desc in Xml.SelectStrings(rootE, "//dn:project/dn:dependencies/dn:assembly"))
            {
                // if not there in list then will continue
                AssemblyName nodeAsmName = null;
                try
                {
                    nodeAsmName = new AssemblyName(desc);
                }
                catch
                {
                    CoreTrace.Warning(126, Properties.Resources.XmlGraphStorage_WrongNodeLibDescription, desc);
                    parseException = true;
                }

                if (nodeAsmName != null)
                {
                    // compare against all already loaded assemblies
                    bool found2 = false;
                    foreach (Assembly asm in loadedAssemblies)
                    {
                        AssemblyName anm = asm.GetName();
                        bool compatible2 = CheckAssemblyCompatibility(nodeAsmName, anm);
                        if (compatible2)
                        {
                            found2 = true;
                            break;
                        }
                    }

                    // could not find any compatible 
                    if (!found2 && !deps.Contains(nodeAsmName))
                    {
                        deps.Add(nodeAsmName);
                    }
                }
            }

            // Every missing library is logged before returning, so one failed load reports all of
            // them.
            foreach (AssemblyName dep in deps)
            {
                // not found as loaded assembly
                CoreTrace.Warning(127, Properties.Resources.XmlGraphStorage_RequiredNodeLibMissing, dep);
            }

            // no dependencies missing
            // errors happened, failing
            return !parseException && deps.Count == 0;
        }

        /// <summary>
        /// Determines if an assembly is blindly compatible to the required version.
        /// Unspecified major or minor versions in the assembly name are ignored.
        /// Required and found are considered compatible if only the revision (build or
        /// revision) compatibility criteria are violated.
        /// </summary>
        /// <param name="required">Serialized assembly version to check against.</param>
        /// <param name="found">Real assembly version that will be checked for compatibility.</param>
        /// <returns>True if found assembly is compatible to the required in the distribution.</returns>
        private static bool CheckAssemblyCompatibility(AssemblyName required, AssemblyName found)
        {
            // Simple names must match exactly, using an ordinal, case-sensitive comparison, before
            // any version parts are compared.
            if (!required.Name.Equals(found.Name))
            {
                return false;
            }

            Version requiredV = required.Version;
            Version foundV = found.Version;
            // Major and minor must be equal in both directions, so a newer major or minor on the
            // loaded side also counts as incompatible.
            if (requiredV.Major != foundV.Major)
            {
                return false;
            }

            if (requiredV.Minor != foundV.Minor)
            {
                return false;
            }

            // allow newer revisions
            if (requiredV.MajorRevision > foundV.MajorRevision)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Restores data in an already existing graph's extension from the file in which the graph was defined.
        /// </summary>
        /// <param name="source">The Xml document's root to read information from.</param>
        /// <param name="graph">The full fledged graph to restore extension data to.</param>
        /// <param name="extension">The extension to restore.</param>
        /// <exception cref="System.ArgumentNullException">If the backing store is not defined.</exception>
        public static void RestoreGraphExtension(XmlElement source, IGraph graph, IExtension<IGraph> extension)
        {
            // Source is null when GetRootElement could not read or validate the file, so the
            // instance wrappers throw here in that case.
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // find node
            string query = "//dn:graph/dn:extension[@extensionID='" + extension.Id + "' and @type='" + extension.GetType().FullName + "']";
            XmlElement extensionE = Xml.SelectElement(source, query);

            // nothing found to restore from
            if (extensionE == null)
            {
                return;
            }

            // locates specific parameter in Xml and feeds them to extension data structure
            XmlPropertyReader reader = new XmlPropertyReader();
            reader.ReadFromXml(extensionE);
            extension.OnRestore(reader);
        }

        /// <summary>
        /// Restores data in an already existing graph's extensions from the file in which the graph was defined.
        /// </summary>
        /// <param name="source">The Xml document's root to read information from.</param>
        /// <param name="graph">The full fledged graph to restore extension data to.</param>
        /// <param name="nodeExtensionIds">The extension IDs of the extensions to restore.</param>
        /// <exception cref="System.ArgumentNullException">If the backing store is not defined.</exception>
        public static void RestoreNodeExtensions(XmlElement source, IGraph graph, params string[] nodeExtensionIds)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // iterate over all nodes of the graph
            foreach (INode node in graph.Children)
            {
                // iterate over all nodes
                XmlElement nodeXml = Xml.SelectElement(source, "//dn:node[@nodeID='" + node.Id + "']");
                if (nodeXml != null)
                {
                    IEnumerable<string> extensionIdsToStore = nodeExtensionIds;
                    XmlGraphStorage.RestoreDynamicExtensions<INode>(nodeXml, node, extensionIdsToStore);
                }
            }
        }

        /// <summary>
        /// Restores the node extensions in this storage.
        /// </summary>
        /// <param name="source">The Xml document's root to read information from.</param>
        /// <param name="graph">The full fledged graph to restore node extension data to.</param>
        /// <param name="nodeExtensionTypes">The types of the extensions to restore.</param>
        /// <exception cref="System.ArgumentNullException">If the backing store is not defined.</exception>
        public static void RestoreNodeExtensions(XmlElement source, IGraph graph, params Type[] nodeExtensionTypes)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // iterate over all nodes of the graph
            foreach (INode node in graph.Children)
            {
                // iterate over all nodes
                XmlElement nodeXml = Xml.SelectElement(source, "//dn:node[@nodeID='" + node.Id + "']");
                if (nodeXml != null)
                {
                    IEnumerable<Type> extensionTypesToStore = nodeExtensionTypes;
                    XmlGraphStorage.RestoreDynamicExtensions<INode>(nodeXml, node, extensionTypesToStore);
                }
            }
        }

        /// <summary>
        /// Restores the port extensions in this storage.
        /// </summary>
        /// <param name="source">The Xml document's root to read information from.</param>
        /// <param name="graph">The full fledged graph to restore port extension data to.</param>
        /// <param name="portExtensionIds">The extension IDs of the extensions to restore.</param>
        /// <exception cref="System.ArgumentNullException">If the backing store is not defined.</exception>
        public static void RestorePortExtensions(XmlElement source, IGraph graph, params string[] portExtensionIds)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // iterate over all nodes of the graph
            foreach (INode node in graph.Children)
            {
                // iterate over all ports
                foreach (IPort port in node.Children)
                {
                    // iterate over all nodes
                    XmlElement nodeXml = Xml.SelectElement(source, "//dn:node[@nodeID='" + port.Parent.Id + "']/dn:*[@portId='" + port.Name + "']");
                    if (nodeXml != null)
                    {
                        IEnumerable<string> extensionIdsToStore = portExtensionIds;
                        XmlGraphStorage.RestoreDynamicExtensions<IPort>(nodeXml, port, extensionIdsToStore);
                    }
                }
            }
        }

        /// <summary>
        /// Restores the port extensions in this storage.
        /// </summary>
        /// <param name="source">The Xml document's root to read information from.</param>
        /// <param name="graph">The full fledged graph to restore port extension data to.</param>
        /// <param name="portExtensionTypes">The types of the extensions to restore.</param>
        public static void RestorePortExtensions(XmlElement source, IGraph graph, params Type[] portExtensionTypes)
        {
            // iterate over all nodes of the graph
            foreach (INode node in graph.Children)
            {
                // iterate over all ports
                foreach (IPort port in node.Children)
                {
                    // iterate over all nodes
                    XmlElement nodeXml = Xml.SelectElement(source, "//dn:node[@nodeID='" + port.Parent.Id + "']/dn:*[@portId='" + port.Name + "']");
                    // When no element matches the parent node, that port is left unchanged.
                    if (nodeXml != null)
                    {
                        IEnumerable<Type> extensionTypesToStore = portExtensionTypes;
                        XmlGraphStorage.RestoreDynamicExtensions<IPort>(nodeXml, port, extensionTypesToStore);
                    }
                }
            }
        }
    }
}
