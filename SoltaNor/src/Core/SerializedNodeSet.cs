using System;
using System.Collections.Generic;
using System.Xml;
using SoltaNor.Persistence;
using Xml = SoltaNor.Persistence.Xml;
namespace SoltaNor.Core
{
	/// <summary>
	/// A serialized content of a set of nodes. Nodes given to the constructor
	/// are serialized, a given connection filter will also connect serialized nodes inside the node set.
	/// </summary>
	[Serializable]
    public class SerializedNodeSet : SerializedObject
	{
	    public SerializedNodeSet()
        {}

        public SerializedNodeSet(byte[] data) : base(data)
        {}

        /// <summary>
        /// Adds the nodes to the serialized node set.
        /// </summary>
        /// <param name="nodes">A set of nodes to serialize</param>
        /// <param name="connectionFilter">This provides a filter mechanism to allow only certain port connections inside the given set.</param>
        public SerializedNodeSet(IEnumerable<INode> nodes, Predicate<InPort> connectionFilter)
        {
            if (nodes == null) throw new ArgumentNullException("nodes");
            using (SerializationContext ph = CreateXmlSerializationContext())
            {
                XmlWriter w = ph.XmlWriter;
                Xml.StartEl(w, "SerializedNodeSet");
                // Each node goes into its own "node" element under a SerializedNodeSet root, which
                // is what DeserializeNodes selects.
                SerializeNodes(w, nodes, connectionFilter);
                Xml.EndEl(w);
            }
        }

        /// <summary>
        /// Instantiates nodes from a serialized object.
        /// </summary>
        /// <param name="graph">The graph where the nodes should be inserted.</param>
        /// <param name="withOriginalIds">True if the nodes should use the original ids.</param>
        /// <returns>A copy of the nodes as they were at the serialization time.</returns>
        public INode[] Instantiate(IGraph graph, bool withOriginalIds)
        {
            if (Data == null) throw new InvalidOperationException();
            return DeserializeNodes(LoadDataAsXml(), graph, withOriginalIds);
        }


        /// <summary>
        /// Serializes the nodes to the given Xml stream. Additional port connections
        /// that are determined by the filter are also serialized.
        /// </summary>
        /// <param name="target">The Xml stream where the information is written to</param>
        /// <param name="nodes">The nodes that should be serialised</param>
        /// <param name="connectionFilter">Only true filtering InPorts' connections are serialized.</param>
        public static void SerializeNodes(XmlWriter target, IEnumerable<INode> nodes, Predicate<InPort> connectionFilter)
        {
            foreach (INode n in nodes)
            {
                Xml.StartEl(target, "node");
                SerializedNode.SerializeNode(target, n, connectionFilter);
                Xml.EndEl(target);
            }
        }

        /// <summary>
        /// Instantiate nodes from the given serialized node set element.
        /// </summary>
        /// <param name="source">The Xml element in the serialized graph</param>
        /// <param name="graph">The graph where the node should be inserted</param>
        /// <param name="withOriginalIds">True if node id from serialization should be used.</param>
        /// <returns>An array of copied nodes as it was at the serialization time.</returns>
        public static INode[] DeserializeNodes(XmlElement source, IGraph graph, bool withOriginalIds)
        {
            // The lookup is keyed by stored id, because connection entries reference stored ids
            // even when nodes received new ones.
            Dictionary<int, INode> lookup = new Dictionary<int, INode>();
            foreach (XmlElement nodeE in source.SelectElements("dn:node"))
            {
                int originalNodeId;
                INode n = SerializedNode.DeserializeNode(nodeE, graph, out originalNodeId, withOriginalIds);
                // A duplicate stored id throws ArgumentException. A node whose type failed to load
                // is kept as a null value, so the returned array can hold nulls and connections to
                // that node fail with warning 136.
                lookup.Add(originalNodeId, n);
            }
            RestoreNodeConnections(source, lookup);
            INode[] insertedNodes = new INode[lookup.Count];
            lookup.Values.CopyTo(insertedNodes, 0);
            return insertedNodes;
        }

        /// <summary>
        /// Connecting one port can change what another port accepts; for example, a
        /// MappingOutPortDataTypeProvider updates its type when its in port's connections change.
        /// So connections that fail are retried in further passes. Every pass that continues the
        /// loop connects at least one more in port, and connected in ports are skipped, so k stored
        /// connections need at most k + 1 passes. A connection that never succeeds warns once per
        /// pass.
        /// </summary>
        static void RestoreNodeConnections(XmlElement e, IDictionary<int, INode> lookup)
        {
            int restoredConnections;
            do
            {
                restoredConnections = 0;
                foreach (XmlElement nodeE in e.SelectElements("dn:node"))
                {
                    // Ids here are stored ids, matching the lookup keys.
                    int nodeId = int.Parse(nodeE.GetAttribute("nodeID"));
                    foreach (XmlElement inportE in nodeE.SelectElements("dn:inPort"))
                    {
                        XmlElement conE = inportE.SelectElement("dn:connection");
                        if (conE == null) continue;
                        string inPortName = inportE.GetAttribute("portId");
                        int nId = int.Parse(conE.GetAttribute("targetNode"));
                        string outPortName = conE.GetAttribute("outPort");
                        if (RestoreNodeConnection(nodeId, nId, inPortName, outPortName, lookup))
                        {
                            restoredConnections++;
                        }
                    }
                }
            } while (restoredConnections > 0);
        }

        static bool RestoreNodeConnection(int nId1, int nId2, string fromIP, string toOP, IDictionary<int, INode> lookup)
        {
            // A missing key and a null entry from a failed node load both end in this warning.
            INode n1 = (lookup.ContainsKey(nId1)) ? lookup[nId1] : null;
            INode n2 = (lookup.ContainsKey(nId2)) ? lookup[nId2] : null;
            if (n1 == null || n2 == null)
            {
                CoreTrace.Warning(136, Properties.Resources.XmlGraphStorage_RestoreNodeConnection_Failed_NodeNotFound, "Node A: " + nId1, "Node B: " + nId2);
                return false;
            }
            if (!(n1[fromIP] is InPort) || !(n2[toOP] is OutPort))
            {
                CoreTrace.Warning(136, Properties.Resources.XmlGraphStorage_RestoreNodeConnection_Failed_PortNotFound, n2.Name + "." + toOP, n1.Name + "." + fromIP);
                return false;
            }
            InPort p1 = (InPort)n1[fromIP];
            OutPort p2 = (OutPort)n2[toOP];
            // Returning false here is also what ends the retry loop once everything possible is
            // connected.
            if (p1.IsConnected)
            {
                // This becomes the standard case now if the node fires its ChildAdded event when initializing. It is no error then!
                return false;
            }
            Type transType;
            // The transType found by the compatibility check is what Connect uses.
            if (!p2.IsConnectableTo(p1, out transType))
            {
                CoreTrace.Warning(136, Properties.Resources.XmlGraphStorage_RestoreNodeConnection_Failed_PortsIncompatible, n2.Name + "." + toOP, n1.Name + "." + fromIP);
                return false;
            }
            p2.Connect(p1, transType);
            return true;
        }
	}
}
