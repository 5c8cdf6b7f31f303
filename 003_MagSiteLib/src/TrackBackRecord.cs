// SKELETON: to be replaced by the real class
using System;
using System.Collections;
using System.Collections.Generic;
using NestedHtmlWriter;

namespace MagSiteLib
{
	public class TrackBackRecord
	{
		public TrackBackRecord(ItemID itemID, string title, string excerpt, string url, string siteName, System.Net.IPAddress ipAddress, DateTime recievedDateTime) { throw new NotImplementedException(); }
		public string Title { get { throw new NotImplementedException(); } }
		public string Excerpt { get { throw new NotImplementedException(); } }
		public string Url { get { throw new NotImplementedException(); } }
		public string SiteName { get { throw new NotImplementedException(); } }
		public System.Net.IPAddress IpAddress { get { throw new NotImplementedException(); } }
		public DateTime RecievedDateTime { get { throw new NotImplementedException(); } }
	}
}
