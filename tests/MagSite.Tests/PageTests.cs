using System.Xml;
using MagSiteLib;
using Xunit;

namespace MagSite.Tests
{
	/// <summary>
	/// The public pages, on the running site.
	/// </summary>
	[Collection("site")]
	public class PageTests
	{
		[Fact]
		public void RedirectPagesGoToTheModfPageWithTheQuery()
		{
			Browser browser = new Browser();
			Assert.EndsWith("default.modf?kw=-", browser.Get("default.aspx?kw=-").Location);
			Assert.EndsWith("Content.modf?id=" + SitePreparation.Older, browser.Get("Content.aspx?id=" + SitePreparation.Older).Location);
			Assert.EndsWith("List.modf?kw=-&p=2", browser.Get("List.aspx?kw=-&p=2").Location);
		}

		[Fact]
		public void SiteMapListsPublishedItemsWithLastmod()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(new Browser().Get("SiteMap.aspx").Body);
			XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
			ns.AddNamespace("s", "http://www.sitemaps.org/schemas/sitemap/0.9");
			XmlNode url = doc.SelectSingleNode("//s:url[s:loc='" + Browser.Base + "Content.modf?id=" + SitePreparation.Older + "']", ns);
			Assert.NotNull(url);
			Assert.Matches(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d", url.SelectSingleNode("s:lastmod", ns).InnerText);
		}

		[Fact]
		public void RssListsTheKeywordsNewestItemsWithSubKeywords()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(new Browser().Get("rss.aspx?kw=" + System.Web.HttpUtility.UrlEncode(SitePreparation.Keyword.EncodedKeyword)).Body);
			XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
			ns.AddNamespace("r", "http://purl.org/rss/1.0/");
			string titles = "";
			foreach (XmlNode title in doc.SelectNodes("//r:item/r:title", ns))
				titles += title.InnerText + "|";
			Assert.Contains("新しい記事|", titles);
			Assert.Contains("古い記事|", titles);
		}
	}
}
