/*
 * Wraps one string so XmlSerializer writes it as a CDATA section and reads it back as the
 * element's plain text content. The implicit conversions let code assign string and CData to each
 * other.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace MHW.Mod
{
    /// <summary>
    /// Text written to XML as a CDATA section. Converts to and from string; null stays null.
    /// </summary>
    public class CData : IXmlSerializable
    {
        private string text;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create the object before it calls
        /// ReadXml.
        /// </summary>
        public CData()
        {
        }

        public CData(string text)
        {
            this.text = text;
        }

        public static implicit operator CData(string text)
        {
            // A null string gives a null CData rather than an empty one.
            return text == null ? null : new CData(text);
        }

        public static implicit operator string(CData data)
        {
            return data?.text;
        }

        public override string ToString()
        {
            return text;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            text = reader.ReadElementContentAsString();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteCData(text);
        }
    }
}
