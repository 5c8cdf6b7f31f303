// SKELETON: to be replaced by the real class
using System;
using System.Collections;
using System.Collections.Generic;
using NestedHtmlWriter;

namespace MagSiteLib
{
	public class QueryPeruAsin
	{
		public static string CreateUriOfItemSearch(string searchIndex, string keywords, string title, int page) { throw new NotImplementedException(); }
		public static System.Xml.XmlDocument GetItemDocument(string peruAsinCode, string associateID) { throw new NotImplementedException(); }
	}
}
