// SKELETON: to be replaced by the real class
using System;
using System.Collections;
using System.Collections.Generic;
using NestedHtmlWriter;

namespace MagSiteLib
{
	public class Authorization
	{
		public static bool TestAccessPermission(string requestedID, string authorizedID) { throw new NotImplementedException(); }
		public static void ConfirmAccessPermission(string user, FullKeyword keyword) { throw new NotImplementedException(); }
		public static void ConfirmMasterAccessPermission(string user) { throw new NotImplementedException(); }
		public static bool HasMasterAccessPermission(string user) { throw new NotImplementedException(); }
	}
}
