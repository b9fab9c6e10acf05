using System.IO;
using System.Xml;

namespace App.Hardware
{
    /// <summary>
    /// A parsed settings document. Its root element holds one entry per settings class.
    /// </summary>
    internal sealed class ByteBuffer
    {
        private readonly XmlDocument document = new XmlDocument();

        internal ByteBuffer(Stream stream)
        {
            document.Load(stream);
        }

        internal ByteBuffer(string path)
        {
            document.Load(path);
        }

        internal FieldList GetFields()
        {
            return new FieldList(document.DocumentElement);
        }

        internal void Save(TextWriter writer)
        {
            document.Save(writer);
        }

        internal void Save(string path)
        {
            document.Save(path);
        }
    }

    /// <summary>
    /// The entries of a settings document.
    /// </summary>
    internal sealed class FieldList
    {
        private readonly XmlElement element;

        internal FieldList(XmlElement element)
        {
            this.element = element;
        }

        internal CipherSettings GetEntry(string name)
        {
            XmlElement entry = element[name];
            return entry == null ? null : new CipherSettings(entry);
        }

        internal void Add(CipherSettings settings)
        {
            // An entry of another document is copied into this one.
            element.AppendChild(element.OwnerDocument.ImportNode(settings.Element, true));
        }
    }

    /// <summary>
    /// One entry of a settings document. Its values are the entry's attributes.
    /// </summary>
    internal sealed class CipherSettings
    {
        internal readonly XmlElement Element;

        internal CipherSettings(XmlElement element)
        {
            Element = element;
        }

        internal string GetValue(string name)
        {
            return Element.GetAttribute(name);
        }

        internal void SetValue(string name, string namespaceUri, string value)
        {
            Element.SetAttribute(name, namespaceUri, value);
        }
    }
}
