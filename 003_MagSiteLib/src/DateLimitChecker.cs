// SKELETON: to be replaced by the real class
using System;
using System.Collections;
using System.Collections.Generic;
using NestedHtmlWriter;

namespace MagSiteLib
{
	public class DateLimitChecker
	{
		public static void Check(DateTime now, DateTime limit) { throw new NotImplementedException(); }
	}
}
