// SKELETON: to be replaced by the real class
using System;
using System.Collections;
using System.Collections.Generic;
using NestedHtmlWriter;

namespace MagSiteLib
{
	public class URIQueryParser
	{
		public static FullKeyword ParseKeyword(System.Collections.Specialized.NameValueCollection p) { throw new NotImplementedException(); }
		public static ItemID ParseID(System.Collections.Specialized.NameValueCollection p) { throw new NotImplementedException(); }
		public static string ParseFn(System.Collections.Specialized.NameValueCollection p) { throw new NotImplementedException(); }
		public static int ParseNumber(System.Collections.Specialized.NameValueCollection p) { throw new NotImplementedException(); }
		public static int ParseWidth(System.Collections.Specialized.NameValueCollection p) { throw new NotImplementedException(); }
		public static string ParseRet(System.Collections.Specialized.NameValueCollection p) { throw new NotImplementedException(); }
	}
}
