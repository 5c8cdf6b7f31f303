/*
 * Holds the fields of one received TrackBack unchanged after construction.
 */
using System;
using System.Net;

namespace MagSiteLib
{
	/// <summary>
	/// 受信したトラックバック1件。受信日時は秒までで持つ(yyyyMMddHHmmss で識別するため)。
	/// </summary>
	public class TrackBackRecord
	{
		private string title;
		private string excerpt;
		private string url;
		private string siteName;
		private IPAddress ipAddress;
		private DateTime recievedDateTime;

		public TrackBackRecord(ItemID itemID, string title, string excerpt, string url, string siteName, IPAddress ipAddress, DateTime recievedDateTime)
		{
			this.title = title;
			this.excerpt = excerpt;
			this.url = url;
			this.siteName = siteName;
			this.ipAddress = ipAddress;
			// Truncation makes the time match its yyyyMMddHHmmss text exactly, so a record
			// reloaded from the file compares equal in RemoveRecord; 12:00:05.7 becomes 12:00:05.
			// The Kind becomes Unspecified.
			this.recievedDateTime = new DateTime(recievedDateTime.Ticks - recievedDateTime.Ticks % TimeSpan.TicksPerSecond);
		}

		public string Title { get { return title; } }
		public string Excerpt { get { return excerpt; } }
		public string Url { get { return url; } }
		public string SiteName { get { return siteName; } }
		public IPAddress IpAddress { get { return ipAddress; } }
		public DateTime RecievedDateTime { get { return recievedDateTime; } }
	}
}
