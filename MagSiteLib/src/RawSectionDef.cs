/*
 * Holds one keyword's raw settings as a map from element name to text. The map is read from an XML
 * string or from the keyword's settings file, and Update writes it back. Getters return "" for any
 * name missing from the map. Setters change only the map, and nothing reaches the file until
 * Update rewrites it in full. Repeated authorization ID elements are collected, in order, into a
 * separate list instead of the map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace MagSiteLib
{
	/// <summary>
	/// キーワード1つ分の設定そのもの。キーワードのXMLファイル1つに保存する。
	/// 空文字列の値は「上位キーワードの値を使う」の意味 (SectionDef)。
	/// </summary>
	public class RawSectionDef
	{
		/// <summary>
		/// Used only when writing; load ignores namespaces and matches local names alone.
		/// </summary>
		private const string ns = "http://magsite.example/ns/magsite1/secdef";
		/// <summary>
		/// XMLの要素名。プロパティ名の先頭を小文字にしたもの (PeruAssociateIDだけは amazonAssociateID)。
		/// </summary>
		private static readonly string[] names = {
			"title", "headTextType", "headText", "footTextType", "footText", "systemMessageTitle",
			"newContentsTitle", "topContentsTitle", "topKeywordsTitle", "childKeywordsTitle",
			"contentsListTitle", "linkTitle", "adminstratorName", "adminstratorMailAddress",
			"autoReportMailAddress", "titlePictureURI", "styleSheetURI", "smtpServerHostName",
			"amazonAssociateID", "googleAdSenseID", "googleAdSenseSlot", "gamerTag", "googleMapsKey",
			"shortKeyword" };
		/// <summary>
		/// The repeatable element; it is not in the names list and is written once per ID.
		/// </summary>
		private const string generalAuthrizationIDName = "generalAuthrizationID";

		private FullKeyword keyword;
		/// <summary>
		/// Keys are element local names; a name read from a file but absent from names stays in the
		/// map, but Update does not write it back.
		/// </summary>
		private Dictionary<string, string> values = new Dictionary<string, string>();
		private ArrayList generalAuthrizationIDs = new ArrayList();

		public RawSectionDef(string xmlDocument, FullKeyword keyword)
		{
			this.keyword = keyword;
			XmlDocument doc = new XmlDocument();
			// LoadXml throws on malformed text, so no object is built from it.
			doc.LoadXml(xmlDocument);
			load(doc);
		}

		public RawSectionDef(FullKeyword keyword)
		{
			this.keyword = keyword;
			string fileName = FileLayout.GetSectionDefFileName(keyword);
			// A missing file leaves the map empty, so every string property reads "" and each body
			// type reads PlaneText.
			if (File.Exists(fileName)) {
				XmlDocument doc = new XmlDocument();
				using (FileStream stream = File.OpenRead(fileName))
					doc.Load(stream);
				load(doc);
			}
		}

		private void load(XmlDocument doc)
		{
			// Only direct children of the root are read; text and comment nodes are skipped, and a
			// later element with the same name overwrites an earlier one.
			foreach (XmlNode node in doc.DocumentElement.ChildNodes) {
				if (node.NodeType != XmlNodeType.Element)
					continue;
				if (node.LocalName == generalAuthrizationIDName)
					generalAuthrizationIDs.Add(node.InnerText);
				else
					values[node.LocalName] = node.InnerText;
			}
		}

		private string get(string name)
		{
			string value;
			// A missing name gives "", which this class treats as "use the parent keyword's
			// value".
			return values.TryGetValue(name, out value) ? value : "";
		}

		private EBodyType getBodyType(string name)
		{
			// Empty text means PlaneText; any other text goes to Enum.Parse, which throws if it
			// names no EBodyType member.
			return get(name).Length == 0 ? EBodyType.PlaneText : (EBodyType)Enum.Parse(typeof(EBodyType), get(name));
		}

		public string Title { get { return get("title"); } set { values["title"] = value; } }
		/// <summary>
		/// Enum values are stored by name through ToString, so getBodyType can parse them back.
		/// </summary>
		public EBodyType HeadTextType { get { return getBodyType("headTextType"); } set { values["headTextType"] = value.ToString(); } }
		public string HeadText { get { return get("headText"); } set { values["headText"] = value; } }
		public EBodyType FootTextType { get { return getBodyType("footTextType"); } set { values["footTextType"] = value.ToString(); } }
		public string FootText { get { return get("footText"); } set { values["footText"] = value; } }
		public string SystemMessageTitle { get { return get("systemMessageTitle"); } set { values["systemMessageTitle"] = value; } }
		public string NewContentsTitle { get { return get("newContentsTitle"); } set { values["newContentsTitle"] = value; } }
		public string TopContentsTitle { get { return get("topContentsTitle"); } set { values["topContentsTitle"] = value; } }
		public string TopKeywordsTitle { get { return get("topKeywordsTitle"); } set { values["topKeywordsTitle"] = value; } }
		public string ChildKeywordsTitle { get { return get("childKeywordsTitle"); } set { values["childKeywordsTitle"] = value; } }
		public string ContentsListTitle { get { return get("contentsListTitle"); } set { values["contentsListTitle"] = value; } }
		public string LinkTitle { get { return get("linkTitle"); } set { values["linkTitle"] = value; } }
		public string AdminstratorName { get { return get("adminstratorName"); } set { values["adminstratorName"] = value; } }
		public string AdminstratorMailAddress { get { return get("adminstratorMailAddress"); } set { values["adminstratorMailAddress"] = value; } }
		public string AutoReportMailAddress { get { return get("autoReportMailAddress"); } set { values["autoReportMailAddress"] = value; } }
		public string TitlePictureURI { get { return get("titlePictureURI"); } set { values["titlePictureURI"] = value; } }
		public string StyleSheetURI { get { return get("styleSheetURI"); } set { values["styleSheetURI"] = value; } }
		public string SmtpServerHostName { get { return get("smtpServerHostName"); } set { values["smtpServerHostName"] = value; } }
		/// <summary>
		/// Stored under an element name that differs from the property's own name.
		/// </summary>
		public string PeruAssociateID { get { return get("amazonAssociateID"); } set { values["amazonAssociateID"] = value; } }
		public string GoogleAdSenseID { get { return get("googleAdSenseID"); } set { values["googleAdSenseID"] = value; } }
		public string GoogleAdSenseSlot { get { return get("googleAdSenseSlot"); } set { values["googleAdSenseSlot"] = value; } }
		public string GamerTag { get { return get("gamerTag"); } set { values["gamerTag"] = value; } }
		public string GoogleMapsKey { get { return get("googleMapsKey"); } set { values["googleMapsKey"] = value; } }

		/// <summary>
		/// 短い名前。変えたときは ShortKeywordFinder の対応も置き換える。
		/// </summary>
		public string ShortKeyword
		{
			get { return get("shortKeyword"); }
			set
			{
				// The comparison reads the old value, so assigning the same value again leaves
				// ShortKeywordFinder untouched.
				if (value != ShortKeyword)
					ShortKeywordFinder.Replace(value, keyword);
				values["shortKeyword"] = value;
			}
		}

		public ArrayList GeneralAuthrizationIDs
		{
			// Returns the live list, so a caller's additions or removals are saved by the next
			// Update.
			get { return generalAuthrizationIDs; }
		}

		public void Update()
		{
			// Overwrites the file in full: every entry of names is written, empty ones included,
			// then one element for each authorization ID.
			using (XmlTextWriter w = new XmlTextWriter(FileLayout.GetSectionDefFileName(keyword), Encoding.UTF8)) {
				w.WriteStartDocument();
				w.WriteStartElement("def", ns);
				UtilXmlWriter.WriteNewline(w);
				foreach (string name in names)
					UtilXmlWriter.WriteElementString(w, name, ns, get(name));
				foreach (string id in generalAuthrizationIDs)
					UtilXmlWriter.WriteElementString(w, generalAuthrizationIDName, ns, id);
				UtilXmlWriter.WriteEndElement(w);
				w.WriteEndDocument();
			}
		}
	}
}
