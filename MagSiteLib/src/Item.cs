/*
 * Holds one content item in memory and maps it to an XML file that the getItemFileName delegate
 * chooses from the ID and keyword. The public constructor loads that file if it exists. Setters
 * and list methods change only memory, and Update writes every field back. The keyword changes
 * only through CopyFrom; Update then writes the new file, deletes the one under the saved keyword
 * and reports the move through notifyUpdate. Trackback URLs move from waiting to sent or pending,
 * and from pending back to waiting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

namespace MagSiteLib
{
	/// <summary>
	/// コンテンツ1件。GetItemFileName が返すXMLファイル1つに保存する。キーワードはファイル名が持つ。
	/// </summary>
	public class Item
	{
		/// <summary>
		/// 添付ファイル1件の情報
		/// </summary>
		public class AttachedFile
		{
			private int number;
			private string fileName;
			private string name;
			private Size pixelSize;
			private bool disabledInMenu;

			/// <summary>
			/// Instances are never modified after construction. Renaming replaces the entry with a
			/// new one, which is why CopyFrom can share the objects between lists.
			/// </summary>
			public AttachedFile(int number, string fileName, string name, Size pixelSize, bool disabledInMenu)
			{
				this.number = number;
				this.fileName = fileName;
				this.name = name;
				this.pixelSize = pixelSize;
				this.disabledInMenu = disabledInMenu;
			}

			public int Number { get { return number; } }
			public string FileName { get { return fileName; } }
			public string Name { get { return name; } }
			public Size PixelSize { get { return pixelSize; } }
			public bool DisabledInMenu { get { return disabledInMenu; } }

			/// <summary>
			/// 一覧表示用の文字列 "[番号] 名前 (ファイル名)"。ParseNumberで番号を読み戻せる。
			/// </summary>
			public override string ToString()
			{
				// For example, number 3, name Photo and file p.jpg give [3] Photo (p.jpg).
				return "[" + number.ToString() + "] " + name + " (" + fileName + ")";
			}

			public static int ParseNumber(string text)
			{
				// Only the leading bracketed digits are read, so [3] Photo (p.jpg) yields 3
				// whatever follows. Text that does not start with [digits] throws.
				Match m = Regex.Match(text, @"^\[(\d+)\]");
				if (!m.Success)
					throw new InvalidOperationException("[" + text + "]は添付ファイルを表していません。");
				return int.Parse(m.Groups[1].Value);
			}
		}

		private const string ns = "http://magsite.example/ns/magsite1/item";

		/// <summary>
		/// A shared placeholder returned when no item exists. IsDummyItem recognizes it by
		/// reference, and it has no file-name or notify delegates.
		/// </summary>
		public static readonly Item DummyItem = new Item(ItemID.NoItem, FullKeyword.NoKeyword);

		private GetItemFileName getItemFileName;
		private NotifyUpdate notifyUpdate;
		private ItemID itemID;
		/// <summary>
		/// The current keyword. It can differ from savedKeyword after CopyFrom until Update moves
		/// the file.
		/// </summary>
		private FullKeyword keyword;
		/// <summary> ファイルが保存されているキーワード </summary>
		private FullKeyword savedKeyword;

		private string subject = "";
		private string additionalTitle = "";
		private EBodyType bodyType = EBodyType.PlaneText;
		private string body = "";
		private string renderedBody = "";
		private DateTime renderedDate = new DateTime(0);
		private string rendererName = "";
		private ArrayList categoryNames = new ArrayList();
		private List<string> peruAsin = new List<string>();
		private List<string> embeddedPeruAsin = new List<string>();
		private List<string> representPeruAsin = new List<string>();
		private List<AttachedFile> attachedFiles = new List<AttachedFile>();
		private List<string> waitingTrackBackUrls = new List<string>();
		private List<string> pendingTrackBackUrls = new List<string>();
		private List<string> alreadySentTrackBackUrls = new List<string>();

		private Item(ItemID itemID, FullKeyword keyword)
		{
			this.itemID = itemID;
			this.keyword = keyword;
			// Both keywords start equal, so a freshly created or loaded item is not treated as
			// moved.
			this.savedKeyword = keyword;
		}

		/// <summary>
		/// ファイルがあれば読み込み、なければ空のアイテムを作る。
		/// </summary>
		public Item(GetItemFileName getItemFileName, ItemID itemID, FullKeyword keyword, NotifyUpdate notifyUpdate)
			: this(itemID, keyword)
		{
			this.getItemFileName = getItemFileName;
			this.notifyUpdate = notifyUpdate;
			// The file is found with the initial keyword. If there is no file, the item keeps the
			// empty defaults above.
			string fileName = getItemFileName(itemID, keyword);
			if (File.Exists(fileName))
				load(fileName);
		}

		/// <summary>
		/// 複製元の内容を新しいIDで持つアイテムを作る。保存はUpdateで行う。
		/// </summary>
		public Item(ItemID newItemID, Item templateItem, GetItemFileName getItemFileName, NotifyUpdate notifyUpdate)
			: this(newItemID, templateItem.Keyword)
		{
			this.getItemFileName = getItemFileName;
			this.notifyUpdate = notifyUpdate;
			// CopyFrom takes the template's keyword and all its content. savedKeyword is reset to
			// match, so the first Update neither deletes a file nor reports a move.
			CopyFrom(templateItem);
			savedKeyword = keyword;
		}

		public bool IsDummyItem()
		{
			return this == DummyItem;
		}

		public ItemID ItemID { get { return itemID; } }
		public FullKeyword Keyword { get { return keyword; } }
		public DateTime Date { get { return itemID.GetDateTime(); } }

		public string Subject { get { return subject; } set { subject = value; } }
		public string AdditionalTitle { get { return additionalTitle; } set { additionalTitle = value; } }
		public string SubjectFull { get { return WriteLib.BuildSubject(subject, additionalTitle); } }
		public EBodyType BodyType { get { return bodyType; } set { bodyType = value; } }
		public string Body { get { return body; } set { body = value; } }
		public string RenderedBody { get { return renderedBody; } set { renderedBody = value; } }
		public DateTime RenderedDate { get { return renderedDate; } set { renderedDate = value; } }
		public string RendererName { get { return rendererName; } set { rendererName = value; } }

		public List<string> PeruAsin { get { return peruAsin; } }
		/// <summary>
		/// These lists are returned directly and have no setters, so callers edit them in place.
		/// CopyFrom replaces them with new lists, which detaches any reference taken before the
		/// call.
		/// </summary>
		public List<string> EmbeddedPeruAsin { get { return embeddedPeruAsin; } }
		public List<string> RepresentPeruAsin { get { return representPeruAsin; } }

		/// <summary>
		/// 入力欄、埋め込み、代表のすべてのASINコード(重複なし)
		/// </summary>
		public List<string> AllPeruAsin
		{
			get
			{
				List<string> all = new List<string>();
				// Merges the input, embedded and representative lists in that order and keeps the
				// first occurrence, so A B, B C and A give A B C.
				foreach (List<string> list in new List<string>[] { peruAsin, embeddedPeruAsin, representPeruAsin }) {
					foreach (string asin in list) {
						if (!all.Contains(asin))
							all.Add(asin);
					}
				}
				return all;
			}
		}

		public AttachedFile[] AttachedFiles { get { return attachedFiles.ToArray(); } }

		public void ClearAttachedFiles()
		{
			attachedFiles.Clear();
		}

		public void AddAttahedFile(int number, string fileName, string name, Size pixelSize, bool disabledInMenu)
		{
			// Numbers are not checked for uniqueness. With duplicates, RemoveAttahedFile drops all
			// of them and RenameNameOfAttahedFile changes only the first.
			attachedFiles.Add(new AttachedFile(number, fileName, name, pixelSize, disabledInMenu));
		}

		public void RemoveAttahedFile(int number)
		{
			attachedFiles.RemoveAll(delegate(AttachedFile f) { return f.Number == number; });
		}

		public void RenameNameOfAttahedFile(int number, string newName)
		{
			// The number must exist. Otherwise FindIndex returns -1 and the indexer on the next
			// line throws ArgumentOutOfRangeException.
			int i = attachedFiles.FindIndex(delegate(AttachedFile f) { return f.Number == number; });
			AttachedFile old = attachedFiles[i];
			attachedFiles[i] = new AttachedFile(number, old.FileName, newName, old.PixelSize, old.DisabledInMenu);
		}

		public ArrayList GetCategoryNames()
		{
			return (ArrayList)categoryNames.Clone();
		}

		public void SetCategoryNames(ArrayList names)
		{
			categoryNames = (ArrayList)names.Clone();
		}

		public void ClearWaitingTrackBackUrls()
		{
			waitingTrackBackUrls.Clear();
		}

		public void AddWaitingTrackBackUrl(string url)
		{
			if (!waitingTrackBackUrls.Contains(url))
				waitingTrackBackUrls.Add(url);
		}

		/// <summary>
		/// Each getter returns a copy, so state changes only through the methods below.
		/// </summary>
		public List<string> GetWaitingTrackBackUrls() { return new List<string>(waitingTrackBackUrls); }
		public List<string> GetPendingTrackBackUrls() { return new List<string>(pendingTrackBackUrls); }
		public List<string> GetAlreadySentTrackBackUrls() { return new List<string>(alreadySentTrackBackUrls); }

		public void RemovePendingTrackBackUrl(string url)
		{
			pendingTrackBackUrls.Remove(url);
		}

		public void MovePendingTrackBackUrlToWaiting(string url)
		{
			// Sends a failed URL round again: it leaves pending and rejoins waiting without being
			// duplicated.
			pendingTrackBackUrls.Remove(url);
			AddWaitingTrackBackUrl(url);
		}

		/// <summary>
		/// 送信を終えた送信待ちURLを、成功なら送信済みに、失敗ならペンディングに移す。
		/// </summary>
		public void MoveWaitingTrackBackUrl(string url, bool sent)
		{
			waitingTrackBackUrls.Remove(url);
			// A URL already in the target list is not added twice. A URL that was not in waiting
			// is still added to the target.
			List<string> to = sent ? alreadySentTrackBackUrls : pendingTrackBackUrls;
			if (!to.Contains(url))
				to.Add(url);
		}

		/// <summary>
		/// IDとファイル名の決め方以外の内容(キーワードを含む)を写す。
		/// </summary>
		public void CopyFrom(Item src)
		{
			// Only keyword changes here, not savedKeyword, so a later Update on an existing item
			// moves its file to the new keyword.
			keyword = src.keyword;
			subject = src.subject;
			additionalTitle = src.additionalTitle;
			bodyType = src.bodyType;
			body = src.body;
			renderedBody = src.renderedBody;
			renderedDate = src.renderedDate;
			rendererName = src.rendererName;
			categoryNames = (ArrayList)src.categoryNames.Clone();
			peruAsin = new List<string>(src.peruAsin);
			embeddedPeruAsin = new List<string>(src.embeddedPeruAsin);
			representPeruAsin = new List<string>(src.representPeruAsin);
			attachedFiles = new List<AttachedFile>(src.attachedFiles);
			waitingTrackBackUrls = new List<string>(src.waitingTrackBackUrls);
			pendingTrackBackUrls = new List<string>(src.pendingTrackBackUrls);
			alreadySentTrackBackUrls = new List<string>(src.alreadySentTrackBackUrls);
		}

		/// <summary>
		/// 本文の先頭を、タグを除いた平文で返す。
		/// </summary>
		public string GetDigestText()
		{
			// MagML items are summarized from the rendered HTML; other types use the body itself.
			string text = bodyType == EBodyType.MagML ? renderedBody : body;
			if (bodyType != EBodyType.PlaneText)
				text = HttpUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", " "));
			text = Regex.Replace(text, @"\s+", " ").Trim();
			// Whitespace is collapsed before the cut, so up to 100 visible characters are kept and
			// shorter text is returned whole.
			return text.Length > 100 ? text.Substring(0, 100) : text;
		}

		private void writeList(XmlWriter w, string elementName, IEnumerable list)
		{
			// Elements are cast to string, so the category ArrayList must hold only strings.
			foreach (string s in list)
				UtilXmlWriter.WriteElementString(w, elementName, ns, s);
		}

		/// <summary>
		/// ファイルに保存する。キーワードが変わっていれば古いファイルを消して通知する。
		/// </summary>
		public void Update()
		{
			string fileName = getItemFileName(itemID, keyword);
			// The new file is written before the old one is deleted below, so an exception while
			// writing leaves the old file in place.
			using (XmlTextWriter w = new XmlTextWriter(fileName, Encoding.UTF8)) {
				w.WriteStartDocument();
				w.WriteStartElement("item", ns);
				UtilXmlWriter.WriteNewline(w);
				UtilXmlWriter.WriteElementString(w, "subject", ns, subject);
				UtilXmlWriter.WriteElementString(w, "additionalTitle", ns, additionalTitle);
				UtilXmlWriter.WriteElementString(w, "bodyType", ns, bodyType.ToString());
				UtilXmlWriter.WriteElementString(w, "body", ns, body);
				UtilXmlWriter.WriteElementString(w, "renderedBody", ns, renderedBody);
				// RoundtripKind keeps the DateTimeKind, and load restores it with the same mode.
				UtilXmlWriter.WriteElementString(w, "renderedDate", ns, XmlConvert.ToString(renderedDate, XmlDateTimeSerializationMode.RoundtripKind));
				UtilXmlWriter.WriteElementString(w, "rendererName", ns, rendererName);
				writeList(w, "category", categoryNames);
				writeList(w, "peruAsin", peruAsin);
				writeList(w, "embeddedPeruAsin", embeddedPeruAsin);
				writeList(w, "representPeruAsin", representPeruAsin);
				foreach (AttachedFile f in attachedFiles) {
					w.WriteStartElement("attachedFile", ns);
					w.WriteAttributeString("number", f.Number.ToString());
					w.WriteAttributeString("fileName", f.FileName);
					w.WriteAttributeString("width", f.PixelSize.Width.ToString());
					w.WriteAttributeString("height", f.PixelSize.Height.ToString());
					w.WriteAttributeString("disabledInMenu", f.DisabledInMenu ? "true" : "false");
					w.WriteString(f.Name);
					UtilXmlWriter.WriteEndElement(w);
				}
				writeList(w, "waitingTrackBack", waitingTrackBackUrls);
				writeList(w, "pendingTrackBack", pendingTrackBackUrls);
				writeList(w, "sentTrackBack", alreadySentTrackBackUrls);
				UtilXmlWriter.WriteEndElement(w);
				w.WriteEndDocument();
			}
			// Keywords compare by their encoded string. After a move, savedKeyword is updated so
			// that a second Update does not delete or notify again.
			if (!keyword.Equals(savedKeyword)) {
				File.Delete(getItemFileName(itemID, savedKeyword));
				notifyUpdate(itemID, savedKeyword, keyword);
				savedKeyword = keyword;
			}
		}

		private void load(string fileName)
		{
			XmlDocument doc = new XmlDocument();
			// Keeping whitespace preserves spaces and line breaks inside text such as the body. It
			// also keeps whitespace nodes between elements, hence the element filter below.
			doc.PreserveWhitespace = true;
			using (FileStream stream = File.OpenRead(fileName))
				doc.Load(stream);
			foreach (XmlElement e in doc.DocumentElement.ChildNodes.OfType<XmlElement>()) {
				// Unknown element names are ignored. Repeated list elements are appended in file
				// order, which is the order Update wrote them.
				switch (e.LocalName) {
					case "subject": subject = e.InnerText; break;
					case "additionalTitle": additionalTitle = e.InnerText; break;
					// An unknown body type name makes Enum.Parse throw, which stops the load.
					case "bodyType": bodyType = (EBodyType)Enum.Parse(typeof(EBodyType), e.InnerText); break;
					case "body": body = e.InnerText; break;
					case "renderedBody": renderedBody = e.InnerText; break;
					case "renderedDate": renderedDate = XmlConvert.ToDateTime(e.InnerText, XmlDateTimeSerializationMode.RoundtripKind); break;
					case "rendererName": rendererName = e.InnerText; break;
					case "category": categoryNames.Add(e.InnerText); break;
					case "peruAsin": peruAsin.Add(e.InnerText); break;
					case "embeddedPeruAsin": embeddedPeruAsin.Add(e.InnerText); break;
					case "representPeruAsin": representPeruAsin.Add(e.InnerText); break;
					case "attachedFile":
						// Only the exact text true sets the flag. A missing number, width or
						// height attribute reads as an empty string, and int.Parse then throws.
						AddAttahedFile(int.Parse(e.GetAttribute("number")), e.GetAttribute("fileName"), e.InnerText,
							new Size(int.Parse(e.GetAttribute("width")), int.Parse(e.GetAttribute("height"))),
							e.GetAttribute("disabledInMenu") == "true");
						break;
					case "waitingTrackBack": waitingTrackBackUrls.Add(e.InnerText); break;
					case "pendingTrackBack": pendingTrackBackUrls.Add(e.InnerText); break;
					case "sentTrackBack": alreadySentTrackBackUrls.Add(e.InnerText); break;
				}
			}
		}
	}
}
