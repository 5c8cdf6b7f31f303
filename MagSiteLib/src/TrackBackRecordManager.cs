/*
 * Stores received TrackBacks in one XML file per item. Each change loads the whole file into a
 * list and rewrites it. Every public method holds a lock on the class type across its load and
 * save, so concurrent adds and removes within the process do not overwrite each other's changes. A
 * record is identified by its receipt time at one-second precision.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace MagSiteLib
{
	/// <summary>
	/// 受信トラックバックの保存。アイテムごとに FileLayout.GetTrackBackFileName(ID) のXMLファイル1つ。
	/// </summary>
	public class TrackBackRecordManager
	{
		private const string ns = "http://magsite.example/ns/magsite1/trackback";
		/// <summary>
		/// Receipt time is stored at second precision in this format, which is also the key that
		/// RemoveRecord matches on.
		/// </summary>
		private const string dateTimeFormat = "yyyyMMddHHmmss";

		private static List<TrackBackRecord> load(ItemID itemID)
		{
			List<TrackBackRecord> records = new List<TrackBackRecord>();
			string fileName = FileLayout.GetTrackBackFileName(itemID);
			if (!File.Exists(fileName))
				return records;
			XmlDocument doc = new XmlDocument();
			// Whitespace is preserved so that text such as excerpts is read back as written.
			doc.PreserveWhitespace = true;
			using (FileStream stream = File.OpenRead(fileName))
				doc.Load(stream);
			// Each trackBack element needs all six child elements in the namespace; a missing one
			// throws a NullReferenceException, and a bad IP address or date throws a
			// FormatException.
			foreach (XmlElement e in doc.GetElementsByTagName("trackBack", ns)) {
				records.Add(new TrackBackRecord(itemID, e["title", ns].InnerText, e["excerpt", ns].InnerText, e["url", ns].InnerText,
					e["siteName", ns].InnerText, IPAddress.Parse(e["ipAddress", ns].InnerText),
					DateTime.ParseExact(e["recieved", ns].InnerText, dateTimeFormat, null)));
			}
			return records;
		}

		private static void save(ItemID itemID, List<TrackBackRecord> records)
		{
			// Overwrites the file with every record, in list order.
			using (XmlTextWriter w = new XmlTextWriter(FileLayout.GetTrackBackFileName(itemID), Encoding.UTF8)) {
				w.WriteStartDocument();
				w.WriteStartElement("trackBacks", ns);
				UtilXmlWriter.WriteNewline(w);
				foreach (TrackBackRecord r in records) {
					w.WriteStartElement("trackBack", ns);
					UtilXmlWriter.WriteNewline(w);
					UtilXmlWriter.WriteElementString(w, "recieved", ns, r.RecievedDateTime.ToString(dateTimeFormat));
					UtilXmlWriter.WriteElementString(w, "title", ns, r.Title);
					UtilXmlWriter.WriteElementString(w, "excerpt", ns, r.Excerpt);
					UtilXmlWriter.WriteElementString(w, "url", ns, r.Url);
					UtilXmlWriter.WriteElementString(w, "siteName", ns, r.SiteName);
					UtilXmlWriter.WriteElementString(w, "ipAddress", ns, r.IpAddress.ToString());
					UtilXmlWriter.WriteEndElement(w);
				}
				UtilXmlWriter.WriteEndElement(w);
				w.WriteEndDocument();
			}
		}

		/// <summary>
		/// アイテムの受信トラックバックを受信順に返す。なければ空の配列。
		/// </summary>
		public static TrackBackRecord[] GetRecords(ItemID itemID)
		{
			lock (typeof(TrackBackRecordManager))
				return load(itemID).ToArray();
		}

		public static void AddRecord(ItemID itemID, TrackBackRecord record)
		{
			lock (typeof(TrackBackRecordManager)) {
				List<TrackBackRecord> records = load(itemID);
				// Appended at the end, so file order is arrival order.
				records.Add(record);
				save(itemID, records);
			}
		}

		/// <summary>
		/// 受信日時が一致するトラックバックを削除する。
		/// </summary>
		public static void RemoveRecord(ItemID itemID, DateTime recievedDateTime)
		{
			lock (typeof(TrackBackRecordManager)) {
				List<TrackBackRecord> records = load(itemID);
				// Every record with an equal time is removed, so two TrackBacks received within
				// the same second are deleted together.
				records.RemoveAll(r => r.RecievedDateTime == recievedDateTime);
				save(itemID, records);
			}
		}

		/// <summary>
		/// アイテムの受信トラックバックをすべて(ファイルごと)削除する。
		/// </summary>
		public static void RemoveContent(ItemID itemID)
		{
			lock (typeof(TrackBackRecordManager))
				File.Delete(FileLayout.GetTrackBackFileName(itemID));
		}
	}
}
