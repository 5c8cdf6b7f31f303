/*
 * Builds request URLs for a product-information web service and fetches item XML from it. Every
 * query string value is URL-encoded, and the base URL is read from the application settings on
 * each call.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Web;
using System.Xml;

namespace MagSiteLib
{
	/// <summary>
	/// 商品情報のWebサービスへの問い合わせ。サービスのURLは web.config の appSettings "PeruWebServiceUrl"。
	/// </summary>
	public class QueryPeruAsin
	{
		private static string baseUrl
		{
			// Read on every access and not cached, so a change to the setting takes effect on the
			// next call.
			get { return ConfigurationManager.AppSettings["PeruWebServiceUrl"]; }
		}

		/// <summary>
		/// ItemSearch 要求のURL。title が null なら Title は付けない。
		/// </summary>
		public static string CreateUriOfItemSearch(string searchIndex, string keywords, string title, int page)
		{
			string uri = baseUrl + "?Operation=ItemSearch&SearchIndex=" + HttpUtility.UrlEncode(searchIndex)
				+ "&Keywords=" + HttpUtility.UrlEncode(keywords) + "&ItemPage=" + page;
			if (title != null)
				uri += "&Title=" + HttpUtility.UrlEncode(title);
			return uri;
		}

		/// <summary>
		/// ItemLookup でコードの商品情報を取得する (GetPeruAsinDocument の実装)。
		/// </summary>
		public static XmlDocument GetItemDocument(string peruAsinCode, string associateID)
		{
			string uri = baseUrl + "?Operation=ItemLookup&ItemId=" + HttpUtility.UrlEncode(peruAsinCode);
			// The associate tag is added only when one is given; a null or empty ID leaves it out.
			if (!string.IsNullOrEmpty(associateID))
				uri += "&AssociateTag=" + HttpUtility.UrlEncode(associateID);
			// The response bytes are parsed as XML; network and parse failures propagate to the
			// caller.
			byte[] data = new WebClient().DownloadData(uri);
			XmlDocument doc = new XmlDocument();
			// A null XmlResolver keeps the document from loading external resources such as a DTD.
			doc.XmlResolver = null;
			doc.Load(new MemoryStream(data));
			return doc;
		}
	}
}
