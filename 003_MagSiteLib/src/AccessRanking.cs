// SKELETON: to be replaced by the real class
using System;
using System.Collections;
using System.Collections.Generic;
using NestedHtmlWriter;

namespace MagSiteLib
{
	public class AccessRanking
	{
		public AccessRanking(string fileName, FromString fromString) { throw new NotImplementedException(); }
		public void CountUp(object target) { throw new NotImplementedException(); }
		public void RemoveTarget(object target) { throw new NotImplementedException(); }
		public void Clear() { throw new NotImplementedException(); }
	}
}
