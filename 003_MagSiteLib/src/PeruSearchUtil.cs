// SKELETON: to be replaced by the real class
using System;
using System.Collections;
using System.Collections.Generic;
using NestedHtmlWriter;

namespace MagSiteLib
{
	public class PeruSearchUtil
	{
		public static string GetPeruSearchIndexes() { throw new NotImplementedException(); }
	}
}
