// SKELETON: to be replaced by the real class
using System;
using System.Collections;
using System.Collections.Generic;
using NestedHtmlWriter;

namespace MagSiteLib
{
	public class Category
	{
		public void Add(string id) { throw new NotImplementedException(); }
		public void Remove(string id) { throw new NotImplementedException(); }
		public void Update() { throw new NotImplementedException(); }
	}
}
