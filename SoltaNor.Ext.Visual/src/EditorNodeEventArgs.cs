/*
 * Event data naming one node, used for the editor's node enter and leave notifications.
 */
using System;
using SoltaNor.Core;

namespace SoltaNor.Ext.Visual
{
    public class EditorNodeEventArgs : EventArgs
    {
        private readonly INode node;

        public EditorNodeEventArgs(INode node)
        {
            this.node = node;
        }

        public INode Node
        {
            get { return node; }
        }
    }
}
