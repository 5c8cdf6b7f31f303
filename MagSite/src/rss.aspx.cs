/*
 * Builds an RSS 1.0 (RDF) feed for the keyword parsed from the request parameters and writes the
 * XML straight to the response stream. Page_Load first gets the section definition for that
 * keyword, then writes the channel: title, link, creator, and the date of the latest item when
 * there is one. It then writes an rdf:Seq listing up to 15 item URLs, followed by one item element
 * per URL. Both loops walk the same sorted array in the same order, so the Seq entries and the
 * item elements match one to one.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using MagSiteLib;
using System.Xml;

namespace MagSite
{
	public class RssFeedPage : System.Web.UI.Page
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
			FullKeyword fkey = URIQueryParser.ParseKeyword(Request.Params);
			SectionDef sectionDef = SectionDefManager.GetSectionDef(fkey);
			string siteTitle = sectionDef.Title;
			string keywordSubTitle = "";
			string rssTitle = siteTitle;
			// Only a non-root keyword gets a subtitle, taken from the last element of Keywords;
			// with title "X" and keywords [a, b], rssTitle becomes "X 【b】".
			if(!fkey.IsRootKeyword())
			{
				keywordSubTitle  = fkey.Keywords[fkey.Keywords.Length-1];
				rssTitle = siteTitle + " 【" + keywordSubTitle + "】";
			}

			//出力準備
			Response.ContentType = "application/xml";
			Response.ContentEncoding = System.Text.Encoding.UTF8;
			// The writer wraps OutputStream directly with UTF-8, matching ContentEncoding, so
			// anything else written to Response would mix into the XML.
			XmlTextWriter xtw = new XmlTextWriter(Response.OutputStream, System.Text.Encoding.UTF8);

			try
			{
				//xml準備
				xtw.WriteStartDocument();
				xtw.Formatting = Formatting.Indented;

				// The root is rdf:RDF, and RSS 1.0 is declared as the default namespace, so
				// elements written with rss10ns carry no prefix; Dublin Core elements get the dc
				// prefix.
				xtw.WriteStartElement("rdf", "RDF", rdfns);
				xtw.WriteAttributeString("xmlns", null, rss10ns);
				xtw.WriteAttributeString("xmlns", "dc", null, dcns);
				xtw.WriteAttributeString("xml", "lang", null, "ja");

				//1. チャネル
				xtw.WriteStartElement("channel", rss10ns);
				// The channel's rdf:about is the feed's own absolute URL, query included.
				xtw.WriteAttributeString("about", rdfns, Request.Url.AbsoluteUri);
				xtw.WriteElementString("title", rss10ns,rssTitle + " Update Information");

				string link;

				// A root keyword links to the default page with no keyword parameter; any other
				// keyword passes its parameter along.
				if(fkey.IsRootKeyword())
				{
					link = WriteLib.CreateMyUri(Request.Url, "default.modf", "");
				}
				else
				{
					link = WriteLib.CreateMyUri(Request.Url, "default.modf", WriteLib.BuildKeywordParameter(fkey));
				}

				xtw.WriteElementString("link", rss10ns, link);
				xtw.WriteElementString("title", dcns,rssTitle);
				xtw.WriteElementString("creator", dcns, sectionDef.AdminstratorName);
				ItemID latestItem = ItemListManager.ContentList.GetLatestItemID(fkey);
				// An empty list yields a no-item ID, and dc:date is then left out of the channel.
				if(!latestItem.IsNoItem())
				{
					DateTime d = latestItem.GetDateTime();
					xtw.WriteElementString("date", dcns, RssUtility.FormatRssDate(d));
				}
				xtw.WriteElementString("language", dcns, "ja");
				xtw.WriteElementString("description", rss10ns, "このRSSデータは、指定キーワード下の最近の更新15コンテンツです。");
				xtw.WriteStartElement("items", rss10ns);
				xtw.WriteStartElement("Seq", rdfns);

				ItemID[] ary = ItemListManager.ContentList.GetItemIDsIncludingSubKeywords(fkey);
                // Array.Sort uses ItemID's own ordering, and the loops below take entries from the
                // end of that order.
                Array.Sort(ary); //ソートする

				// i walks down from the last index while countup caps the output at 15; with 4
				// items i runs 3 to 0, and with 20 items i runs 19 to 5.
				for(int i = ary.Length -1, countup=0; countup < 15 && i >= 0; i--, countup++)
				{
					//for each item
					string absurl = WriteLib.BuildContentAbsoluteUrl(Request.Url, ary[i]);
					xtw.WriteStartElement("li", rdfns);
					xtw.WriteAttributeString("rdf", "resource", rdfns, absurl);
					xtw.WriteEndElement();
				}
				// These calls close Seq, items and channel, in that order.
				xtw.WriteEndElement();
				xtw.WriteEndElement();

				xtw.WriteEndElement();

				//2. アイテム

				for(int i = ary.Length -1, countup=0; countup < 15 && i >= 0; i--, countup++)
				{
					//for each item
					string absurl = WriteLib.BuildContentAbsoluteUrl(Request.Url, ary[i]);
					xtw.WriteStartElement("item", rss10ns);
					xtw.WriteAttributeString("rdf", "about", rdfns, absurl);

					Item item = ItemListManager.ContentList.GetItem(ary[i]);

					string lastKeyword = item.Keyword.Keywords[item.Keyword.Keywords.Length-1];
					// The description joins the readable keyword and the item's digest text with
					// CRLF line breaks.
					string desc = "キーワード: " + WriteLib.KeywordToHumanReadableString(item.Keyword) + "\r\n"
						+ "本文先頭:\r\n" + item.GetDigestText();

					xtw.WriteElementString("title", rss10ns, item.SubjectFull);
					xtw.WriteElementString("link", rss10ns, absurl);
					xtw.WriteElementString("description", rss10ns, desc);
					xtw.WriteElementString("date", dcns, RssUtility.FormatRssDate(ary[i].GetDateTime()));
					xtw.WriteElementString("subject", dcns, WriteLib.KeywordToShortHumanReadableString(item.Keyword));
					xtw.WriteEndElement();
				}



				// This closes rdf:RDF.
				xtw.WriteEndElement();
				xtw.WriteEndDocument();

			}
			finally
			{
				// Flush pushes out whatever the writer has buffered, including a partial document
				// when an exception is on its way out.
				xtw.Flush();
			}

		}

		#region Web フォーム デザイナで生成されたコード 
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: この呼び出しは ASP.NET Web フォーム デザイナで必要です。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{    
		}
		#endregion

		/// <summary>
		/// These namespace URIs must stay exact, since feed readers match elements by them.
		/// </summary>
		private const string rss10ns = "http://purl.org/rss/1.0/";
		private const string rdfns = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
		private const string dcns = "http://purl.org/dc/elements/1.1/";
	}
}
