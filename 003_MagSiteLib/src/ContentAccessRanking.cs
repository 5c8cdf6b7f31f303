// SKELETON: to be replaced by the real class
using System;
using System.Collections;
using System.Collections.Generic;
using NestedHtmlWriter;

namespace MagSiteLib
{
	public class ContentAccessRanking
	{
		public static void RemoveItem(ItemID itemID) { throw new NotImplementedException(); }
	}
}
