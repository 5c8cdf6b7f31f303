/*
 * Defines a callback that takes two strings and returns an XmlDocument.
 */
using System.IO.Compression;
using System.Xml;

namespace MagSiteLib
{
	public delegate XmlDocument GetPeruAsinDocument( string peruAsinCode, string associateID );
}
