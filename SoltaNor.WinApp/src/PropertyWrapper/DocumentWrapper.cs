/*
 * Exposes an open document and its graph to the property grid. File name and graph id are
 * read-only info, and graph name and description write straight through to doc.Graph.
 */
using System.ComponentModel;

namespace SoltaNor.WinApp.PropertyWrapper
{
    class DocumentWrapper : AbstractWrapper
    {
        private readonly Document doc;

        public DocumentWrapper(Document doc)
        {
            this.doc = doc; 
        }

        [DNCategory(DNCategoryTyp.Info)]
        public string FileName
        {
            get { return doc.FileName; }
        }

        [DNCategory(DNCategoryTyp.Info)]
        public int GraphId
        {
            // Reads through doc.Graph, so the document must already have a graph when the grid
            // asks for this value.
            get { return doc.Graph.Id; }
        }

        [DNCategory(DNCategoryTyp.Default)]
        [DefaultValue("Unbenannt")]
        public string GraphName
        {
            get { return doc.Graph.Name; }
            set { doc.Graph.Name = value; }
        }

        [DNCategory(DNCategoryTyp.Default)]
        [DefaultValue("Keine Beschreibung")]
        public string GraphDescription
        {
            get { return doc.Graph.Description; }
            set { doc.Graph.Description = value; }
        }
    }
}
