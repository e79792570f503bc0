/*
 * Event data for dragging a node: it carries the dragged node's descriptor and the Windows Forms
 * control involved, both fixed at construction.
 */
using System;
using System.Windows.Forms;

namespace SoltaNor.Ext.Shell
{
    public class PSNodeDragEventArgs : EventArgs
    {
        public PSNodeDescriptor NodeDescriptor { get; private set; }

        public Control Control { get; private set; }

        public PSNodeDragEventArgs(PSNodeDescriptor descriptor, Control control)
        {
            NodeDescriptor = descriptor;
            Control = control;
        }
    }
}
