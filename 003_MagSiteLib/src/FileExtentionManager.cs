// SKELETON: to be replaced by the real class
using System;
using System.Collections;
using System.Collections.Generic;
using NestedHtmlWriter;

namespace MagSiteLib
{
	public class FileExtentionManager
	{
		public static bool IsBitmap(string path) { throw new NotImplementedException(); }
	}
}
