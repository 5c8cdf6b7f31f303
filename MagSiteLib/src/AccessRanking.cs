/*
 * Counts hits per target in a Hashtable that is loaded from an XML file at construction and
 * written back whole. Each mutator changes the table under the instance lock, releases the lock,
 * then queues the instance with DelayedUpdater, whose timer later calls Write under the same lock.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;

namespace MagSiteLib
{
	/// <summary>
	/// 対象ごとのアクセス数。指定のXMLファイルに保存する(対象は ToString() で書き、fromString で読み戻す)。
	/// ファイルがなければ空。変更は DelayedUpdater が少し後に書き出す。
	/// </summary>
	public class AccessRanking
	{
		private const string ns = "http://magsite.example/ns/magsite1/ranking";

		private string fileName;
		/// <summary>
		/// キー 対象、バリュー アクセス数(int)
		/// </summary>
		private Hashtable counts = new Hashtable();

		public AccessRanking(string fileName, FromString fromString)
		{
			this.fileName = fileName;
			if (!File.Exists(fileName))
				return;
			XmlDocument doc = new XmlDocument();
			using (FileStream stream = File.OpenRead(fileName))
				doc.Load(stream);
			// fromString must reverse the target's ToString that Write uses. Targets that are
			// Equals share one count, and a later element overwrites an earlier one.
			foreach (XmlElement e in doc.GetElementsByTagName("target", ns))
				counts[fromString(e.InnerText)] = int.Parse(e.GetAttribute("count"));
		}

		public void CountUp(object target)
		{
			lock (this) {
				object count = counts[target];
				// A missing key reads as null, so the first hit stores 1 and each later hit adds
				// one to the boxed value.
				counts[target] = count == null ? 1 : (int)count + 1;
			}
			DelayedUpdater.Append(this);
		}

		public void RemoveTarget(object target)
		{
			lock (this)
				counts.Remove(target);
			DelayedUpdater.Append(this);
		}

		public void Clear()
		{
			lock (this)
				counts.Clear();
			DelayedUpdater.Append(this);
		}

		/// <summary>
		/// ファイルに書き出す。空ならファイルを消す。DelayedUpdater が呼ぶ。
		/// </summary>
		internal void Write()
		{
			lock (this) {
				// An empty table deletes the file instead of writing an empty ranking, so the next
				// load starts with no counts.
				if (counts.Count == 0) {
					File.Delete(fileName);
					return;
				}
				using (XmlTextWriter w = new XmlTextWriter(fileName, Encoding.UTF8)) {
					w.WriteStartDocument();
					w.WriteStartElement("ranking", ns);
					UtilXmlWriter.WriteNewline(w);
					foreach (DictionaryEntry entry in counts) {
						w.WriteStartElement("target", ns);
						w.WriteAttributeString("count", entry.Value.ToString());
						w.WriteString(entry.Key.ToString());
						UtilXmlWriter.WriteEndElement(w);
					}
					UtilXmlWriter.WriteEndElement(w);
					w.WriteEndDocument();
				}
			}
		}
	}
}
