/*
 * Event data holding one node together with an array of nodes, both stored exactly as passed, so
 * the array is the caller's own reference.
 */
using System;
using SoltaNor.Core;

namespace SoltaNor.Ext.Visual
{
    public class EditorNodeSelectionEventArgs : EventArgs
    {
        private readonly INode node;
        private readonly INode[] nodeset;

        public EditorNodeSelectionEventArgs(INode node, INode[] nodeset)
        {
            this.node = node;
            this.nodeset = nodeset;
        }

        public INode Node
        {
            get { return node; }
        }

        public INode[] NodeSet
        {
            get { return nodeset; }
        }
    }
}
