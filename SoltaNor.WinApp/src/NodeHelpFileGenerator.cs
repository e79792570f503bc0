using System;
using System.IO;
using System.Xml;
using SoltaNor.Core;
using SoltaNor.Persistence;
using SoltaNor.WinApp.Properties;

namespace SoltaNor.WinApp
{
    /// <summary>
    /// Writes the skeleton of a node's help page (schema SchemaDescription of the core): caption,
    /// group and description from the node info, and one entry per port with a TODO text to fill
    /// in. The help viewer finds it under nodes/&lt;assembly&gt;/&lt;namespace&gt;/&lt;type&gt;.xml.
    /// </summary>
    internal class NodeHelpFileGenerator
    {
        private readonly Type nodeType;

        public NodeHelpFileGenerator(Type nodeType)
        {
            this.nodeType = nodeType;
        }

        /// <summary>
        /// Null when the configuration has no help folder.
        /// </summary>
        public string GenerateHelpFilePath(GUICore core)
        {
            string helpPath = core.Runtime.Configuration.HelpPath;
            if (helpPath == null) return null;
            return Path.Combine(helpPath, "nodes", nodeType.Assembly.GetName().Name, nodeType.Namespace ?? "", nodeType.Name + ".xml");
        }

        public void WriteFile(string file)
        {
            using (var w = XmlWriter.Create(file, new XmlWriterSettings { Indent = true }))
            {
                Write(w);
            }
        }

        public string GenerateText()
        {
            var sw = new StringWriter();
            using (var w = XmlWriter.Create(sw, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                Write(w);
            }
            return sw.ToString();
        }

        private void Write(XmlWriter w)
        {
            var info = NodeInfoAttribute.FromNode(nodeType);
            w.WriteStartDocument();
            w.WriteStartElement("node", Xml.NS_d);
            w.WriteElementString("caption", Xml.NS_d, info != null && info.Caption != null ? info.Caption : nodeType.Name);
            if (info != null && info.Group != null)
                w.WriteElementString("group", Xml.NS_d, info.Group);
            w.WriteElementString("description", Xml.NS_d,
                (info != null && !string.IsNullOrEmpty(info.Description) ? info.Description + " " : "") +
                Resources.NodeHelpFileGenerator_TODO_DescribeTheFunctionOfTheNode);
            w.WriteElementString("visualization", Xml.NS_d, Resources.NodeHelpFileGenerator_TODO_DescribeTheNodeVisualization);

            // The ports exist only on an instance; a type that cannot be instantiated gets empty
            // port lists.
            INode node = null;
            try
            {
                node = Activator.CreateInstance(nodeType) as INode;
            }
            catch (Exception e)
            {
                CoreTrace.Warning(0, "Creating a node for its help file failed.", e);
            }
            w.WriteStartElement("inPorts", Xml.NS_d);
            if (node != null)
                foreach (var p in node.GetChildrenByType<InPort>())
                    WritePort(w, p.Name, Resources.NodeHelpFileGenerator_TODO_InPortDescription);
            w.WriteEndElement();
            w.WriteStartElement("outPorts", Xml.NS_d);
            if (node != null)
                foreach (var p in node.GetChildrenByType<OutPort>())
                    WritePort(w, p.Name, Resources.NodeHelpFileGenerator_TODO_OutPortDescription);
            w.WriteEndElement();

            w.WriteEndElement();
            w.WriteEndDocument();
        }

        private static void WritePort(XmlWriter w, string name, string text)
        {
            w.WriteStartElement("port", Xml.NS_d);
            w.WriteAttributeString("name", name);
            w.WriteString(text);
            w.WriteEndElement();
        }
    }
}
