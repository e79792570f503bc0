/*
 * Stores an object's serialized form as raw bytes and reads it back as XML. A subclass opens a
 * SerializationContext in a using block and writes through its XmlWriter. Disposing the context
 * ends the document and copies the bytes into Data. LoadDataAsXml parses Data back and needs it to
 * be set.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using SoltaNor.Persistence;
namespace SoltaNor.Core
{
    [Serializable]
    public abstract class SerializedObject
    {
        protected SerializedObject()
        {}

        protected SerializedObject(byte[] data)
        {
            if (data == null) throw new ArgumentNullException("data");
            Data = data;
        }

        public byte[] Data { get; set; }

        protected SerializationContext CreateXmlSerializationContext()
        {
            return new SerializationContext(this);
        }

        protected XmlElement LoadDataAsXml()
        {
            // The stream is opened read-only, so parsing cannot change Data.
            using (MemoryStream sr = new MemoryStream(Data, false))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(sr);
                return doc.DocumentElement;
            }
        }

        protected class SerializationContext : IDisposable
        {
            readonly SerializedObject serializedObject;
            MemoryStream stream;
            public XmlWriter XmlWriter { get; private set; }

            public SerializationContext(SerializedObject serializedObject)
            {
                this.serializedObject = serializedObject;
                this.stream = new MemoryStream();
                // Writes compact UTF-8 with no XML declaration.
                XmlWriterSettings s = new XmlWriterSettings {Encoding = Encoding.UTF8, Indent = false, OmitXmlDeclaration = true};
                XmlWriter = XmlWriter.Create(stream, s);
                XmlWriter.WriteStartDocument();
            }

            public void Dispose()
            {
                // stream is set to null after the first disposal, so later calls return at once.
                if (stream == null) return; // safe for repeated use
                XmlWriter.WriteEndDocument();
                XmlWriter.Flush();
                XmlWriter.Close();
                XmlWriter = null;
                stream.Flush();
                // Data keeps its old value until the context is disposed.
                serializedObject.Data = stream.ToArray();
                stream.Dispose();
                stream = null;
            }
        }
    }
}
