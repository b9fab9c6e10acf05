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

        internal FieldList pz()
        {
            return new FieldList(document.DocumentElement);
        }

        internal void qa(TextWriter writer)
        {
            document.Save(writer);
        }

        internal void qb(string path)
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

        internal CipherSettings xf(string name)
        {
            XmlElement entry = element[name];
            return entry == null ? null : new CipherSettings(entry);
        }

        internal void xg(CipherSettings settings)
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

        internal string wc(string name)
        {
            return Element.GetAttribute(name);
        }

        internal void wg(string name, string namespaceUri, string value)
        {
            Element.SetAttribute(name, namespaceUri, value);
        }
    }
}
