// SKELETON: to be replaced by the real class
using System;
using System.Collections;
using System.Collections.Generic;
using NestedHtmlWriter;

namespace MagSiteLib
{
	public class ModulaFRedirector
	{
		public static void Redirect(System.Web.HttpResponse response, System.Web.HttpRequest request) { throw new NotImplementedException(); }
	}
}
