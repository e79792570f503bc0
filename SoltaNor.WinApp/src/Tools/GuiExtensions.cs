using SoltaNor.Ext.Gui;
using System.Windows.Forms;
using SoltaNor.Ext.Visual;
using SoltaNor.Core;

namespace SoltaNor.WinApp.Tools
{
    public static class GuiExtensions
    {
        #region Node Commands

        /// <summary>
        /// Isoliert eine Node von all ihre Input-ports.
        /// </summary>
        /// <param name="core">Gui-core.</param>
        /// <param name="node"></param>
        public static void NodeIsolate(this GUICore core, INode node)
        {
            node.Isolate();
        }

        /// <summary>
        /// Überprüft, ob eine Kommando zur Isolierung einer Node anzeigbar ist.
        /// </summary>
        /// <param name="core">Gui-core.</param>
        /// <param name="node">Node.</param>
        /// <param name="result">Überprüfungsergebnis.</param>
        public static void NodeIsolateCheck(GUICore core, INode node, ConditionResult result)
        {
            // wenn ein Port angeschlossen ist, dann ist Isolate anzeigbar
            foreach (var p in node.Children)
            {
                // Only one connected child port is needed; result is left unchanged when none is
                // connected, so its default decides.
                if (p.ConnectionCount > 0)
                {
                    result.Value = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Repliziert eine Node.
        /// </summary>
        /// <param name="core">Gui-core.</param>
        /// <param name="node">Node</param>
        public static void NodeDuplicate(this GUICore core, INode node)
        {
            // sicher ist sicher...
            if (node == null)
                return;

            // holen der Visualisierung
            NodeVisualization nv = NodeVisualization.GetFrom(node);

            // holen der äußeren rechtecke um mit deren hilfe wo anders hin setzen zu können
            var oldRect = nv.OuterRectangle;

            // duplizieren
            var newnode = node.Duplicate((IGraph)node.Parent);

            // bekommen die visualisierung
            NodeVisualization nv2 = NodeVisualization.GetFrom(newnode);

            // plazieren die ebenenbewusst unter die originale node
            nv2.PosX = nv.PosX;
            // The copy is placed directly below the original with a 20 unit gap, e.g. PosY 100 and
            // height 60 give 180.
            nv2.PosY = nv.PosY + oldRect.Height + 20;

            nv2.RepaintNode();

            // verbinden die inports der kopie mit denen der quelle
            bool connected = false;
            // Inputs of the copy are wired to the same outputs the original uses, looked up by
            // port name, so the duplicate gets the same data.
            foreach (InPort ip in node.GetChildrenByType<InPort>())
            {
                if (ip.IsConnected)
                {
                    var ip2 = (InPort)newnode[ip.Name];
                    ip.ConnectedOutPort.Connect(ip2, ip.SupportedDataType);
                    connected = true;
                }
            }

            // falls unverbunden, dann node noch aktivieren
            if(!connected)
                newnode.Activate();
        }

        #endregion
    }
}
