// SKELETON: to be replaced by the real class
using System;
using System.Collections;
using System.Collections.Generic;
using NestedHtmlWriter;

namespace MagSiteLib
{
	public class CategoryManager
	{
		public static readonly CategoryManager OnlyOneCache = new CategoryManager();
		public Category GetCategory(string name) { throw new NotImplementedException(); }
		public void Clear() { throw new NotImplementedException(); }
	}
}
