// Stand-in for the outside product-advertising web service that MagSite's product search
// (QueryPeruAsin, AdminWrite) talks to; the real one can't be had here. Written for this project.
// A plain HttpListener server on http://127.0.0.1:<port>/ answering, from a catalogue file:
//   ?Operation=ItemSearch&SearchIndex=<index>&Keywords=<words>[&ItemPage=<n>]
//   ?Operation=ItemLookup&ItemId=<code>
// Usage: mono PeruService.exe <port> <catalogue.xml>
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace PeruService
{
	/// <summary>
	/// Unlike the real product-advertising service, which rejects a request without a valid access
	/// key and signature, this stub reads only the parameters named in its header and ignores any
	/// others, signing parameters included.
	/// </summary>
	class Program
	{
		// The response namespace that AdminWrite reads.
		static readonly XNamespace ns = "http://webservices.amazon.com/AWSECommerceService/2009-03-31";
		// The same list as PeruSearchUtil.GetPeruSearchIndexes; "All" matches every group.
		static readonly string[] searchIndexes = { "All", "Books", "Music", "DVD", "VideoGames" };
		const int itemsPerPage = 10;

		static void Main(string[] args)
		{
			XElement[] catalogue = XElement.Load(args[1]).Elements("product").ToArray();
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
			listener.Start();
			Console.WriteLine("PeruService stand-in: http://127.0.0.1:{0}/ ({1} products)", args[0], catalogue.Length);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + answer(context.Request.QueryString, catalogue);
				byte[] body = Encoding.UTF8.GetBytes(xml);
				context.Response.ContentType = "text/xml; charset=UTF-8";
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}

		static XElement answer(NameValueCollection q, XElement[] catalogue)
		{
			switch (q["Operation"])
			{
				case "ItemSearch":
					return itemSearch(q, catalogue);
				case "ItemLookup":
					return itemLookup(q, catalogue);
				default:
					return new XElement(ns + "ErrorResponse", new XElement(ns + "Items",
						request("The value you specified for Operation is invalid: " + q["Operation"])));
			}
		}

		static XElement itemSearch(NameValueCollection q, XElement[] catalogue)
		{
			string index = q["SearchIndex"];
			string keywords = q["Keywords"];
			int page;
			string error = null;
			if (Array.IndexOf(searchIndexes, index) < 0)
				error = "The value you specified for SearchIndex is invalid: " + index;
			else if (keywords == null || keywords.Trim().Length == 0)
				error = "Your request is missing required parameter Keywords.";
			if (!int.TryParse(q["ItemPage"] ?? "1", out page) || page < 1)
				error = error ?? "The value you specified for ItemPage is invalid: " + q["ItemPage"];
			if (error != null)
				return new XElement(ns + "ItemSearchResponse", new XElement(ns + "Items", request(error)));

			string[] words = keywords.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			// Matching here is only a case-insensitive substring test of every keyword against the
			// title attribute, narrowed by group; the real service searches more fields than the
			// title and ranks its results.
			XElement[] hits = catalogue.Where(p => (index == "All" || (string)p.Attribute("group") == index)
				&& words.All(w => ((string)p.Attribute("title")).IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0)).ToArray();
			return new XElement(ns + "ItemSearchResponse", new XElement(ns + "Items",
				request(null),
				new XElement(ns + "TotalResults", hits.Length),
				new XElement(ns + "TotalPages", (hits.Length + itemsPerPage - 1) / itemsPerPage),
				hits.Skip((page - 1) * itemsPerPage).Take(itemsPerPage).Select(item)));
		}

		static XElement itemLookup(NameValueCollection q, XElement[] catalogue)
		{
			string id = q["ItemId"];
			XElement product = catalogue.FirstOrDefault(p => (string)p.Attribute("asin") == id);
			return new XElement(ns + "ItemLookupResponse", new XElement(ns + "Items",
				request(product == null ? "The value you specified for ItemId is not valid: " + id : null),
				product == null ? null : item(product)));
		}

		// Items/Request: IsValid, and Errors/Error/{Code, Message} when there is an error.
		static XElement request(string error)
		{
			// Every error here carries the code InvalidParameterValue, while the real service
			// gives different codes for different faults, such as a missing parameter.
			return new XElement(ns + "Request",
				new XElement(ns + "IsValid", error == null ? "True" : "False"),
				error == null ? null : new XElement(ns + "Errors", new XElement(ns + "Error",
					new XElement(ns + "Code", "InvalidParameterValue"), new XElement(ns + "Message", error))));
		}

		static XElement item(XElement product)
		{
			return new XElement(ns + "Item",
				new XElement(ns + "ASIN", (string)product.Attribute("asin")),
				new XElement(ns + "DetailPageURL", (string)product.Attribute("url")),
				new XElement(ns + "ItemAttributes",
					new XElement(ns + "ProductGroup", (string)product.Attribute("group")),
					new XElement(ns + "Title", (string)product.Attribute("title"))),
				product.Attribute("image") == null ? null
					: new XElement(ns + "SmallImage", new XElement(ns + "URL", (string)product.Attribute("image"))));
		}
	}
}
