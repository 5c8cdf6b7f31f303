/*
 * Keeps one list of links for each keyword, loaded from that keyword's XML link file on first
 * request and cached by LinkManager. Add changes only the list in memory until Update writes the
 * whole list back. Reads go through LinkEnumerator, which walks a copy of the list taken under the
 * lock.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;

namespace MagSiteLib
{
	public class LinkItem
	{
		public readonly string Url;
		public readonly string Description;

		public LinkItem(string url, string description)
		{
			Url = url;
			Description = description;
		}
	}

	public class LinkEnumerator
	{
		ArrayList list;
		/// <summary>
		/// Starts before the first item, so Current is valid only after MoveNext has returned true.
		/// </summary>
		int counter = -1;

		public bool MoveNext()
		{
			if (counter + 1 >= list.Count)
				return false;

			counter++;
			return true;
		}

		public LinkItem Current
		{
			get
			{
				return (LinkItem)list[counter];
			}
		}

		public LinkEnumerator(ArrayList list)
		{
			// The shallow clone lets a caller enumerate while other threads Add, though the items
			// themselves are shared.
			this.list = (ArrayList)list.Clone();
		}
	}

	public class Links
	{
		private FullKeyword keyword;
		private ArrayList linkItemList = new ArrayList();

		/// <summary>
		/// A missing file leaves the list empty, and other load errors propagate. Each link element
		/// gives its href as the URL and its text as the description.
		/// </summary>
		private void load()
		{
			string linkFileName = FileLayout.GetKeywordLinkFileName(keyword);

			XmlDocument xmld = new XmlDocument();
		
			try
			{
				using (FileStream infs = SafeFileStream.CreateFileStream(linkFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					xmld.Load(infs);
				}
			}
			catch (FileNotFoundException)
			{
				return;
			}

			{
				XmlNodeList xmlnl =
					xmld.GetElementsByTagName("link", "http://www.sellavio.co.jp/ns/magsite1/links");

				foreach (XmlElement xmle in xmlnl)
				{
					string url = xmle.GetAttribute("href");
					string description = xmle.InnerText;

					linkItemList.Add(new LinkItem(url, description));
				}
			}
		}

		/// <summary>
		/// Writes to a temporary file first, then moves the current file to .bak in place of any
		/// older backup, and moves the temporary file into its place.
		/// </summary>
		private void save()
		{
			string linkFileName = FileLayout.GetKeywordLinkFileName(keyword);
			string tmpFileName = Path.ChangeExtension(linkFileName, ".$$$");
			string bakFileName = Path.ChangeExtension(linkFileName, ".bak");

			XmlTextWriter w = new XmlTextWriter(tmpFileName, System.Text.Encoding.UTF8);
			
			try
			{
				w.WriteStartDocument();
				w.WriteWhitespace("\r\n");
				w.WriteStartElement("links", "http://www.sellavio.co.jp/ns/magsite1/links");
				w.WriteWhitespace("\r\n");

				// foreach goes through GetEnumerator, so it writes a snapshot of the list.
				foreach (LinkItem linkItem in this)
				{
					w.WriteStartElement("link", "http://www.sellavio.co.jp/ns/magsite1/links");
					w.WriteAttributeString("href", linkItem.Url);
					w.WriteString(linkItem.Description);
					w.WriteEndElement();
					w.WriteWhitespace("\r\n");
				}

				w.WriteEndElement();
				w.WriteWhitespace("\r\n");
				w.WriteEndDocument();
			}
			finally
			{
				w.Close();
			}

			if (File.Exists(linkFileName))
			{
				File.Delete(bakFileName);
				File.Move(linkFileName, bakFileName);
			}

			File.Move(tmpFileName, linkFileName);
		}

		public LinkEnumerator GetEnumerator()
		{
			lock (this)
			{
				return new LinkEnumerator(linkItemList);
			}
		}

		public void Add(string url, string description)
		{
			lock (this)
			{
				linkItemList.Add(new LinkItem(url, description));
			}
		}

		/// <summary>
		/// Returns the description of the first link with a matching URL, or null when none
		/// matches.
		/// </summary>
		public string this[string url]
		{
			get
			{
				foreach (LinkItem li in this)
					if (li.Url == url)
						return li.Description;

				return null;
			}
		}

		public int Length
		{
			// Reads the count without taking the lock.
			get { return linkItemList.Count; }
		}

		public void Update()
		{
			lock (this)
			{
				save();
			}
		}

		public Links(FullKeyword keyword)
		{
			this.keyword = keyword;
			load();
		}
	}

	public class LinkManager
	{
		static Hashtable table = new Hashtable();

		/// <summary>
		/// Lookup and insertion happen under one lock, so each keyword gets only one Links
		/// instance.
		/// </summary>
		public static Links GetLinks(FullKeyword keyword)
		{
			lock (typeof(LinkManager))
			{
				if (table[keyword] != null)
					return (Links)table[keyword];

				Links links = new Links(keyword);
				table.Add(keyword, links);
				return links;
			}
		}
	}
}
