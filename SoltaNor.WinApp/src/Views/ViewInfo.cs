/*
 * Right-docked info view that shows details about what the mouse is over: a node type in the node
 * library, or a node or port in the current document. Four info panels share one filling panel and
 * start hidden. Each enter handler fills a panel and sets it visible, and each leave handler hides
 * it again. The view follows the GUI core's current document and moves its mouse subscriptions
 * whenever that document changes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.WinApp.Properties;
namespace SoltaNor.WinApp.Views
{
    /// <summary>
    /// Anzeigefenster für Informationen zu Knotentypen, Knoten und Ports
    /// </summary>
    internal class ViewInfo : AbstractAppView
    {
        public const string ID = "View.Info";
        public override string ViewId { get { return ID; } }

        Document doc;

        private readonly NodeTypeInfoPanel ntip;
        private readonly NodeInfoPanel nip;
        private readonly InPortInfoPanel ipip;
        private readonly OutPortInfoPanel opip;

        public ViewInfo(GUICore core) : base(core, ID, ViewPosition.Right)
        {
            Text = Resources.Info_Title;
            Icon = Resources.ico_Info;
            Width = 256;
            Height = 264;

            // register 2 Events
            core.CurrentDocument += core_CurrentDocument;

            // The library view is looked up only once, here. If it is not available yet, node-type
            // hovering is never wired to this view, so the library view must be created first.
            var vnl = (ViewNodeLibrary) core.GetView(ViewNodeLibrary.ID);
            if (vnl != null)
                vnl.NodeTypeHover += ViewNodeLibrary_NodeTypeHover;
            
            var panel = new Panel()
                            {
                                BackColor = SystemColors.Window,
                                ForeColor = SystemColors.WindowText,
                                Dock = DockStyle.Fill
                            };

            // Layout is suspended while the four panels are added, so the fill docking is applied
            // once at ResumeLayout.
            panel.SuspendLayout();

            ntip = new NodeTypeInfoPanel() {Dock = DockStyle.Fill, Visible = false};
            panel.Controls.Add(ntip);

            nip = new NodeInfoPanel() { Dock = DockStyle.Fill, Visible = false };
            panel.Controls.Add(nip);

            ipip = new InPortInfoPanel() { Dock = DockStyle.Fill, Visible = false };
            panel.Controls.Add(ipip);

            opip = new OutPortInfoPanel() { Dock = DockStyle.Fill, Visible = false };
            panel.Controls.Add(opip);

            panel.ResumeLayout();

            Controls.Add(panel);
        }

        void core_CurrentDocument(object sender, EventArgs e)
        {
            // Detaching from the previous document first stops its hover events from reaching this
            // view. It also keeps handlers from being added twice when the same document becomes
            // current again.
            if (doc != null)
            {
                doc.MouseNodeEnter -= doc_MouseNodeEnter;
                doc.MouseNodeLeave -= doc_MouseNodeLeave;
                doc.MousePortEnter -= doc_MousePortEnter;
                doc.MousePortLeave -= doc_MousePortLeave;
            }

            doc = core.CurrentDoc;

            if (doc != null)
            {
                doc.MouseNodeEnter += doc_MouseNodeEnter;
                doc.MouseNodeLeave += doc_MouseNodeLeave;
                doc.MousePortEnter += doc_MousePortEnter;
                doc.MousePortLeave += doc_MousePortLeave;
            }
        }

        void doc_MousePortLeave(object sender, EditorPortEventArgs e)
        {
            // Both port panels are hidden, whichever kind of port was left.
            ipip.Visible = false;
            opip.Visible = false;
        }

        void doc_MousePortEnter(object sender, EditorPortEventArgs e)
        {
            if (e.Port is InPort)
            {
                ipip.ShowInPort((InPort) e.Port);
                ipip.Visible = true;    
            }
            else
            {
                // Any port that is not an InPort is cast to OutPort.
                opip.ShowOutPort((OutPort) e.Port);
                opip.Visible = true;
            }
        }

        void doc_MouseNodeLeave(object sender, EditorNodeEventArgs e)
        {
            nip.Visible = false;
        }

        void doc_MouseNodeEnter(object sender, EditorNodeEventArgs e)
        {
            nip.ShowNode(e.Node);
            nip.Visible = true;
        }

        private void ViewNodeLibrary_NodeTypeHover(object sender, NodeTypeHoverEventArgs e)
        {
            // The library sends a null type when the pointer is over a folder or leaves the tree,
            // and that hides the type panel.
            if (e.NodeType != null)
            {
                ntip.ShowNodeType(e.NodeType);
                ntip.Visible = true;
            }
            else
                ntip.Visible = false;
        }
    }
}
