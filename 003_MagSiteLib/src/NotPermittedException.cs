// SKELETON: to be replaced by the real class
using System;
using System.Collections;
using System.Collections.Generic;
using NestedHtmlWriter;

namespace MagSiteLib
{
	public class NotPermittedException : ApplicationException
	{
		public NotPermittedException(string message) : base(message) { }
	}
}
