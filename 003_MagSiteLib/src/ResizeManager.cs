// SKELETON: to be replaced by the real class
using System;
using System.Collections;
using System.Collections.Generic;
using NestedHtmlWriter;

namespace MagSiteLib
{
	public class ResizeManager
	{
		public static void GenerateResizedPictures(ItemID itemID, string fileName, int width) { throw new NotImplementedException(); }
	}
}
