/*
 * Event data that carries one graph document, passed in at construction and read-only afterwards.
 */
using System;

namespace SoltaNor.Ext.Visual
{
    public class EditorDocumentEventArgs : EventArgs
    {
        private readonly IGraphDocument document;
        public EditorDocumentEventArgs(IGraphDocument document)
        {
            this.document = document;
        }

        public IGraphDocument Document
        {
            get { return document;}
        }
    }
}
