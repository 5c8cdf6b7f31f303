/*
 * Holds one named category's list of item IDs, read from its XML file when the Category is
 * constructed and rewritten whole by Update. Add and Remove change only memory, under the instance
 * lock, and nothing reaches disk until Update runs. An empty list still writes a file with no id
 * elements.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace MagSiteLib
{
	/// <summary>
	/// カテゴリ1つ: 名前の付いたアイテムIDの集合。FileLayout.GetCategoryFileName(名前) のXMLファイルに保存する。
	/// インスタンスは CategoryManager が名前ごとに1つだけ作る。
	/// </summary>
	public class Category
	{
		private const string ns = "http://magsite.example/ns/magsite1/category";

		private string name;
		private List<string> ids = new List<string>();

		/// <summary>
		/// ファイルがあれば読み込み、なければ空のカテゴリを作る。
		/// </summary>
		internal Category(string name)
		{
			this.name = name;
			string fileName = FileLayout.GetCategoryFileName(name);
			if (!File.Exists(fileName))
				return;
			XmlDocument doc = new XmlDocument();
			using (FileStream stream = File.OpenRead(fileName))
				doc.Load(stream);
			foreach (XmlElement e in doc.GetElementsByTagName("id", ns))
				ids.Add(e.InnerText);
		}

		public void Add(string id)
		{
			lock (this) {
				// Add skips IDs already present, so each added ID appears once. IDs read from the
				// file are added without this check.
				if (!ids.Contains(id))
					ids.Add(id);
			}
		}

		public void Remove(string id)
		{
			lock (this)
				ids.Remove(id);
		}

		/// <summary>
		/// ファイルに保存する。
		/// </summary>
		public void Update()
		{
			lock (this) {
				using (XmlTextWriter w = new XmlTextWriter(FileLayout.GetCategoryFileName(name), Encoding.UTF8)) {
					w.WriteStartDocument();
					w.WriteStartElement("category", ns);
					UtilXmlWriter.WriteNewline(w);
					foreach (string id in ids)
						UtilXmlWriter.WriteElementString(w, "id", ns, id);
					UtilXmlWriter.WriteEndElement(w);
					w.WriteEndDocument();
				}
			}
		}
	}
}
