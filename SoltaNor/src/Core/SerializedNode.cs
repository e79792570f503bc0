using System;
using System.Xml;
using SoltaNor.Persistence;
using Xml = SoltaNor.Persistence.Xml;
namespace SoltaNor.Core
{
    /// <summary>
    /// Provides a base class for node that are stored in serialized format.
    /// For external access it provides a factory method that instantiates the
    /// serialized node.
    /// </summary>
    [Serializable]
    public class SerializedNode : SerializedObject
    {
        public SerializedNode()
        {}

        public SerializedNode(byte[] data) : base(data)
        {}

        /// <summary>
        /// A single node is stored without connections, because the filter rejects every in port.
        /// </summary>
        public SerializedNode(INode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            using (SerializationContext ph = CreateXmlSerializationContext())
            {
                XmlWriter w = ph.XmlWriter;
                Xml.StartEl(w, "SerializedNode");
                SerializeNode(ph.XmlWriter, node, ip => false);
                Xml.EndEl(w);
            }
        }

        /// <summary>
        /// Instantiate a copy of the node inside the given graph.
        /// </summary>
        /// <param name="graph">The graph where the node should be inserted.</param>
        /// <param name="withOriginalId">True if node id from serialization should be used.</param>
        /// <returns>A copy of the node as it was at the serialization time.</returns>
        public INode Instantiate(IGraph graph, bool withOriginalId)
        {
            if (Data == null) throw new InvalidOperationException();
            // The stored id is not needed here.
            int originalId;
            return DeserializeNode(LoadDataAsXml(), graph, out originalId, withOriginalId);
        }

        /// <summary>
        /// Serializes the node to the given Xml stream. Additional port connections
        /// that are determined by the filter can also be serialized.
        /// </summary>
        /// <param name="w">The Xml stream where the information is written to</param>
        /// <param name="n">The node that should be serialised</param>
        /// <param name="connectionFilter">Only true filtering InPorts' connections are serialized.</param>
        public static void SerializeNode(XmlWriter w, INode n, Predicate<InPort> connectionFilter)
        {
            // Only the full type name is stored, with no assembly, so the node factory must
            // resolve the type by that name on load.
            Xml.Attr(w, "nodeID", n.Id);
            Xml.Attr(w, "type", n.GetType().FullName);
            Xml.El(w, "name", n.Name);
            Xml.El(w, "description", n.Description);

            Xml.StartEl(w, "properties");
            XmlPropertyWriter pw = new XmlPropertyWriter();
            n.OnStore(pw);
            pw.WriteToXml(w);
            Xml.EndEl(w);

            XmlGraphStorage.StoreExtensions(w, n);
            //store ports
            StoreInPorts(w, n, connectionFilter);
            StoreOutPorts(w, n);
        }

        static void StoreInPorts(XmlWriter w, INode n, Predicate<InPort> filterPredicate)
        {
            foreach (InPort ip in n.GetChildrenByType<InPort>())
            {
                Xml.StartEl(w, "inPort");
                Xml.Attr(w, "portId", ip.Name);
                OutPort connOp = ip.ConnectedOutPort;
                // Connections are kept by stored node id and out port name, e.g. targetNode="7"
                // outPort="Result", and only when the filter accepts the in port.
                if (filterPredicate(ip) && connOp != null)
                {
                    int nId = connOp.Parent.Id;
                    Xml.StartEl(w, "connection");
                    Xml.Attr(w, "targetNode", nId);
                    Xml.Attr(w, "outPort", connOp.Name);
                    Xml.EndEl(w);
                }

                Xml.StartEl(w, "properties");
                XmlPropertyWriter pw = new XmlPropertyWriter();
                ip.OnStore(pw);
                pw.WriteToXml(w);
                Xml.EndEl(w);

                XmlGraphStorage.StoreExtensions(w, ip);

                Xml.EndEl(w);
            }
        }

        static void StoreOutPorts(XmlWriter w, INode n)
        {
            foreach (OutPort op in n.GetChildrenByType<OutPort>())
            {
                Xml.StartEl(w, "outPort");
                Xml.Attr(w, "portId", op.Name);

                Xml.StartEl(w, "properties");
                XmlPropertyWriter pw = new XmlPropertyWriter();
                op.OnStore(pw);
                pw.WriteToXml(w);
                Xml.EndEl(w);

                XmlGraphStorage.StoreExtensions(w, op);

                Xml.EndEl(w);
            }
        }

        /// <summary>
        /// Instantiate a node from the given serialized node element.
        /// </summary>
        /// <param name="e">The Xml element in the serialized graph</param>
        /// <param name="graph">The graph where the node should be inserted</param>
        /// <param name="originalId">The node id that was used at serialization time</param>
        /// <param name="withOriginalId">True if <paramref name="originalId"/> should be used as new id.</param>
        /// <returns>A copy of the node as it was at the serialization time.</returns>
        public static INode DeserializeNode(XmlElement e, IGraph graph, out int originalId, bool withOriginalId)
        {
            // A missing or non-numeric nodeID throws FormatException before any node is created.
            originalId = int.Parse(e.GetAttribute("nodeID"));
            string typ = e.GetAttribute("type");
            // For an unknown type this traces warning 128 and returns null; nothing is added to
            // the graph.
            INode n = graph.Runtime.NodeFactory.LoadNode(typ);
            if (n == null)
            {
                CoreTrace.Warning(128, Properties.Resources.XmlGraphStorage_NodeInitFailed, "Node-ID: " + originalId, "Type: " + typ);
                return null;
            }
            n.Name = e.SelectString("dn:name");
            n.Description = e.SelectString("dn:description");
            // The node is in the graph before defaults and restore, so those steps run with graph
            // membership in place.
            if (withOriginalId)
            {
                graph.AddNodeWithId(n, originalId); // throws exceptions if id is already used
            }
            else
            {
                graph.Children.Add(n);
            }
            // Ports must exist before the loops below, since only ports the node already has are
            // matched to stored elements.
            n.OnInitPortDefaults(); // let new instances create default ports where they want

            // restore properties:
            XmlPropertyReader nr = new XmlPropertyReader();
            nr.ReadFromXml(e.SelectElement("dn:properties"));
            n.OnRestore(nr);

            XmlGraphStorage.RestoreStaticExtensions(e, n);

            // Stored ports without a live counterpart are ignored, and live ports without a stored
            // element keep their defaults. Connections are not made here; SerializedNodeSet
            // restores them once all nodes exist.
            foreach (InPort ip in n.GetChildrenByType<InPort>())
            {
                XmlElement portE = e.SelectElement("dn:inPort[@portId='" + ip.Name + "']");
                if (portE == null) continue;
                RestorePort(portE, ip);
            }

            foreach (OutPort op in n.GetChildrenByType<OutPort>())
            {
                XmlElement portE = e.SelectElement("dn:outPort[@portId='" + op.Name + "']");
                if (portE == null) continue;
                RestorePort(portE, op);
            }
            return n;
        }

        /// <summary>
        /// Properties are restored first, then static extensions, in the same order as for nodes.
        /// </summary>
        static void RestorePort(XmlElement e, Port p)
        {
            XmlPropertyReader pr = new XmlPropertyReader();
            pr.ReadFromXml(e.SelectElement("dn:properties"));
            p.OnRestore(pr);

            XmlGraphStorage.RestoreStaticExtensions(e, p);
        }
    }
}
