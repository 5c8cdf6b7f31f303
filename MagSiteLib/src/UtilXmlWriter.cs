/*
 * Static helpers wrap XmlWriter calls so each end tag and simple element is followed by a CRLF
 * line break.
 */
using System.Xml;

namespace MagSiteLib
{
    public class UtilXmlWriter
    {
        public static void WriteNewline( XmlWriter writer )
        {
            // The break is written as whitespace, not as text content.
            writer.WriteWhitespace("\r\n");
        }
        public static void WriteEndElement(XmlWriter writer)
        {
            writer.WriteEndElement();
            WriteNewline( writer );
        }
        public static void WriteElementString(XmlWriter writer, string elementName,
            string namespaceURI, string val )
        {
            writer.WriteElementString( elementName, namespaceURI, val );
            WriteNewline(writer);
        }

    }
}
