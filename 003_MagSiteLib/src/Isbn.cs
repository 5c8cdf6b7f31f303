// SKELETON: to be replaced by the real class
using System;
using System.Collections;
using System.Collections.Generic;
using NestedHtmlWriter;

namespace MagSiteLib
{
	public class Isbn
	{
		public static string ConvertTo10(string code) { throw new NotImplementedException(); }
	}
}
