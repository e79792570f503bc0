/*
 * Shows, in a right-docked view, the control supplied by the selected node's
 * "DNVisual:NodeControlPanel" extension, and swaps it whenever the node selection changes. The
 * previous extension's control is removed and told it is hidden before any new control is added
 * and told it is shown.
 */
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Model;

namespace SoltaNor.WinApp.Views
{
    internal class ViewNodeControlPanel : AbstractNodeView
    {
        public const string ID = "View.NodeControlPanel";

        public override string ViewId
        {
            get { return ID; }
        }

        /// <summary>
        /// Creates a new instance of the view
        /// </summary>
        /// <param name="core"></param>
        public ViewNodeControlPanel(GUICore core)
            : base(core, ViewNodeControlPanel.ID, ViewPosition.Right)
        {
            Text = Properties.Resources.NodeControlPanel_Title;
            Icon = Properties.Resources.ico_NodeControl;
            Width = 256; Height = 264;
        }

        /// <summary>
        /// Extension whose control is hosted right now; null while the panel is empty.
        /// </summary>
        private NodeControlPanelExtension lastCPE;
        protected override void NotifyNodeSelect(SoltaNor.Core.INode n)
        {
            // Suspending layout lets the removal and the addition be laid out together by the
            // single ResumeLayout call at the end.
            SuspendLayout();
            if (lastCPE != null)
            {
                Controls.Remove(lastCPE.Control);
                lastCPE.OnHide();
                lastCPE = null;
            }
            // A null selection, or a node without the extension, leaves the panel empty.
            if (n != null && n.IsExtensionSupported("DNVisual:NodeControlPanel"))
            {
                var nce = (NodeControlPanelExtension)n.GetExtension("DNVisual:NodeControlPanel");
                lastCPE = nce;
            }
            if (lastCPE != null)
            {
                Controls.Add(lastCPE.Control);
                lastCPE.OnShow();
            }
            ResumeLayout(true);
        }
    }
}
