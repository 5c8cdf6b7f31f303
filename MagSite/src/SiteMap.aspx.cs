/*
 * Streams an XML sitemap straight to the response for every normal content item under the root
 * keyword, including items in sub-keywords. Each url entry gets an absolute loc from
 * WriteLib.BuildContentAbsoluteUrl based on the request URL. It also gets a lastmod from the
 * content file's last write time in UTC, formatted by RssUtility.FormatRssDate, and a fixed
 * monthly changefreq.
 */
using System;
using System.Web;
using System.Web.Profile;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.IO;

using MagSiteLib;

namespace MagSite
{
	/// <summary>
	/// SiteMap の概要の説明です。
	/// </summary>
	public class SiteMap : System.Web.UI.Page, IRequiresSessionState
	{
		protected DefaultProfile Profile{ get{ return (DefaultProfile)Context.Profile; } }
		protected HttpApplication ApplicationInstance{ get{ return Context.ApplicationInstance; } }

		/// <summary>
		/// Namespace URI of the sitemap protocol, given to urlset, url, loc and lastmod.
		/// </summary>
		private const string  sitemapNS = @"http://www.sitemaps.org/schemas/sitemap/0.9";

		public static System.DateTime  GetItemLastUpdatedDateTime(ItemID itemID)
		{
			return System.DateTime.MinValue;
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			Response.ContentType     = "application/xml";
			Response.ContentEncoding = System.Text.Encoding.UTF8;
			XmlTextWriter  xw 
				= new XmlTextWriter( Response.OutputStream, System.Text.Encoding.UTF8);
			try
			{
				xw.WriteStartDocument();
				xw.Formatting = Formatting.Indented;

				xw.WriteStartElement("urlset",sitemapNS);

				// サイトコンテンツすべてのリストを作る
				ItemID[]  itemIDList
					=  ItemListManager.ContentList.GetItemIDsIncludingSubKeywords(FullKeyword.RootKeyword);
				
                foreach (ItemID itemID in itemIDList)
                {
                    // Other kinds of item IDs in the list are left out of the sitemap.
                    if (itemID.IsNormalItemID())
                    {
                        xw.WriteStartElement("url", sitemapNS);

                        xw.WriteElementString("loc", sitemapNS, WriteLib.BuildContentAbsoluteUrl(Request.Url, itemID));

                        // The content file path comes from the item ID and its full keyword, and
                        // that file's last write time becomes lastmod.
                        string filename
                            = FileLayout.GetContentFileName(
                            itemID,
                            ItemListManager.ContentList.GetFullKeyword(itemID)
                            );
                        System.DateTime lastupdatedatetime = File.GetLastWriteTimeUtc(filename);
                        xw.WriteElementString("lastmod", sitemapNS,
                            RssUtility.FormatRssDate(lastupdatedatetime));

                        // このコンテンツを再読込する確率。 
                        xw.WriteElementString("changefreq", @"monthly");

                        xw.WriteEndElement();
                    }
                }
				xw.WriteEndElement();

				xw.WriteEndDocument();
			}
			finally
			{
				// Flush runs even when writing fails, so whatever was produced reaches the output
				// stream; the writer is not closed, which leaves the response stream open.
				xw.Flush();
			}
		}
		#region Web フォーム デザイナで生成されたコード 
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{    

		}
		#endregion
	}
}
