// SKELETON: to be replaced by the real class
using System;
using System.Collections;
using System.Collections.Generic;
using NestedHtmlWriter;

namespace MagSiteLib
{
	public class AuthMasterFile
	{
		public static string ID { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public static void Update() { throw new NotImplementedException(); }
	}
}
