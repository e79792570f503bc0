using System;
using System.Xml;
using SoltaNor.Model;
using SoltaNor.Persistence;
using Xml = SoltaNor.Persistence.Xml;
namespace SoltaNor.Core
{
    /// <summary>
    /// Provides a base class for graph that are stored in xml serialized format.
    /// For external access it provides a factory method that instantiates the
    /// serialized graph.
    /// </summary>
    [Serializable]
    public class SerializedGraph : SerializedObject
    {
        public SerializedGraph()
        {}

        public SerializedGraph(byte[] data) : base(data)
        {}

        /// <summary>
        /// Wraps the graph in a single SerializedGraph root element.
        /// </summary>
        public SerializedGraph(IGraph graph)
        {
            if (graph == null) throw new ArgumentNullException("graph");
            using (SerializationContext ph = CreateXmlSerializationContext())
            {
                XmlWriter w = ph.XmlWriter;
                Xml.StartEl(w, "SerializedGraph");
                bool dirty = graph.Dirty;
                SerializeGraph(w, graph);
                graph.Dirty = dirty;
                Xml.EndEl(w);
            }
        }

        /// <summary>
        /// Instantiates a graph from the serialized data into the given runtime.
        /// </summary>
        /// <param name="runtime">The runtime the graph will become a member of.</param>
        /// <param name="extensions">Optional graph extensions that will be attached to the serialized graph.</param>
        /// <returns>The deserialized graph</returns>
        public IGraph InstantiateGraph(IRuntime runtime, params IExtension<IGraph>[] extensions)
        {
            // A default-constructed instance has no Data until it is assigned.
            if (Data == null) throw new InvalidOperationException();
            // No storage is passed, so the instantiated graph has no GraphStorage.
            return DeserializeGraph(LoadDataAsXml(), runtime, null, extensions);
        }

        /// <summary>
        /// Generates the serialized format for the given graph.
        /// </summary>
        /// <param name="target">The xml writer where the graph description is written to.</param>
        /// <param name="graph">The graph that will be serialized.</param>
        public static void SerializeGraph(XmlWriter target, IGraph graph)
        {
            Xml.El(target, "name", graph.Name);
            Xml.El(target, "description", graph.Description);

            Xml.StartEl(target, "properties");
            XmlPropertyWriter container = new XmlPropertyWriter();
            graph.OnStore(container);
            container.WriteToXml(target);
            Xml.EndEl(target);

            XmlGraphStorage.StoreExtensions(target, graph);

            // All in-port connections are kept, since every child of the graph is written and all
            // connection targets will be present on load.
            SerializedNodeSet.SerializeNodes(target, graph.Children, ip => true);

            // Serializing clears Dirty; the SerializedGraph(IGraph) constructor keeps the previous state.
            graph.Dirty = false;
        }

        /// <summary>
        /// Creates a graph from the serialized format.
        /// </summary>
        /// <param name="e">The element where the graph description is located.</param>
        /// <param name="runtime">The runtime the graph will become a member of.</param>
        /// <param name="storage">An optional graph storage for later stores.</param>
        /// <param name="extensions">Optional graph extensions that will be attached to the serialized graph.</param>
        /// <returns>The deserialized graph.</returns>
        public static IGraph DeserializeGraph(XmlElement e, IRuntime runtime, IGraphStorage storage, params IExtension<IGraph>[] extensions)
        {
            Graph g = new Graph();
            g.BlockActivations = true; // avoid actions until complete graph is loaded
            // The graph joins the runtime before nodes load, since DeserializeNode gets its node
            // factory from graph.Runtime.
            runtime.Children.Add(g);
            g.Name = e.SelectString("dn:name");
            g.Description = e.SelectString("dn:description");

            // restore properties:
            XmlPropertyReader gr = new XmlPropertyReader();
            gr.ReadFromXml(e.SelectElement("dn:properties"));
            // Graph properties, storage and extensions are in place before any node is created.
            g.OnRestore(gr);

            g.GraphStorage = storage;
            foreach (IExtension<IGraph> gext in extensions)
            {
                g.AttachExtension(gext);
            }

            // Nodes keep the ids they were saved with.
            SerializedNodeSet.DeserializeNodes(e, g, true);

            // Loading counts as unchanged state, whatever the restore steps marked.
            g.Dirty = false;
            g.BlockActivations = false; // now the graph is activateable
            return g;
        }
    }
}
