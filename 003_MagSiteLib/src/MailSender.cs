// SKELETON: to be replaced by the real class
using System;
using System.Collections;
using System.Collections.Generic;
using NestedHtmlWriter;

namespace MagSiteLib
{
	public class MailSender
	{
		public static void Send(string to, string from, string subject, string body, string smtpServerHostName, string[] attachedFiles) { throw new NotImplementedException(); }
	}
}
