// SKELETON: to be replaced by the real class
using System;
using System.Collections;
using System.Collections.Generic;
using NestedHtmlWriter;

namespace MagSiteLib
{
	public class TrackBackRecordManager
	{
		public static TrackBackRecord[] GetRecords(ItemID itemID) { throw new NotImplementedException(); }
		public static void AddRecord(ItemID itemID, TrackBackRecord record) { throw new NotImplementedException(); }
		public static void RemoveRecord(ItemID itemID, DateTime recievedDateTime) { throw new NotImplementedException(); }
		public static void RemoveContent(ItemID itemID) { throw new NotImplementedException(); }
	}
}
