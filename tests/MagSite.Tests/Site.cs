using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace MagSite.Tests
{
	/// <summary>
	/// The site as the start script runs it, on the test data folder. Data that only the library can
	/// make (published items) is made before the start, by the subclass's Prepare.
	/// </summary>
	public class SiteFixture : IDisposable
	{
		public static readonly string RepoRoot = findRoot();

		private static string findRoot()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "site.sh")))
				dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			return dir;
		}

		public SiteFixture()
		{
			SitePreparation.Prepare();
			run("start " + TestData.Root);
		}

		public void Dispose()
		{
			run("stop");
		}

		private static void run(string args)
		{
			ProcessStartInfo info = new ProcessStartInfo("bash", "site.sh " + args);
			info.WorkingDirectory = RepoRoot;
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			using (Process p = Process.Start(info)) {
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				Assert.True(p.ExitCode == 0, output);
			}
		}
	}

	[CollectionDefinition("site")]
	public class SiteCollection : ICollectionFixture<SiteFixture>
	{
	}

	public class Page
	{
		public HttpStatusCode Status;
		public string Url;
		public string Location;
		public string Body;

		/// <summary>
		/// The value of a hidden field or input of the form, or null.
		/// </summary>
		public string Field(string name)
		{
			Match m = Regex.Match(Body, "<input[^>]*name=\"" + Regex.Escape(name) + "\"[^>]*>");
			Match v = Regex.Match(m.Value, "value=\"([^\"]*)\"");
			return m.Success ? HttpUtility.HtmlDecode(v.Groups[1].Value) : null;
		}
	}

	/// <summary>
	/// A person's browser: keeps cookies, follows redirects on request, posts Web Forms back.
	/// </summary>
	public class Browser
	{
		public const string Base = "http://127.0.0.1:8080/";
		private readonly CookieContainer cookies = new CookieContainer();
		private readonly HttpClient client;

		public Browser()
		{
			client = new HttpClient(new HttpClientHandler { CookieContainer = cookies, AllowAutoRedirect = false });
		}

		public Page Get(string path, string referer = null)
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, Base + path);
			if (referer != null)
				request.Headers.Referrer = new Uri(referer);
			return send(request);
		}

		public Page Post(string path, HttpContent content, string referer = null)
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, Base + path) { Content = content };
			if (referer != null)
				request.Headers.Referrer = new Uri(referer);
			return send(request);
		}

		private Page send(HttpRequestMessage request)
		{
			HttpResponseMessage response = client.SendAsync(request).Result;
			return new Page {
				Status = response.StatusCode,
				Url = request.RequestUri.ToString(),
				Location = response.Headers.Location == null ? null : response.Headers.Location.ToString(),
				Body = response.Content.ReadAsStringAsync().Result };
		}

		/// <summary>
		/// Follows redirects to the final page.
		/// </summary>
		public Page Follow(Page page)
		{
			while (page.Location != null)
				page = Get(new Uri(new Uri(page.Url), page.Location).ToString().Substring(Base.Length));
			return page;
		}

		/// <summary>
		/// Posts the form of a Web Forms page back with its hidden fields, the given fields and the
		/// clicked button; a file may go with it (multipart).
		/// </summary>
		public Page Submit(Page page, string button, IDictionary<string, string> fields, string fileField = null, string fileName = null, byte[] file = null)
		{
			Dictionary<string, string> all = new Dictionary<string, string>();
			foreach (Match m in Regex.Matches(page.Body, "<input [^>]*>|<textarea [^>]*>[^<]*|<select [^>]*>.*?</select>", RegexOptions.Singleline)) {
				string name = attribute(m.Value, "name"), type = attribute(m.Value, "type");
				if (name == null || m.Value.Contains("disabled=") || m.Value.StartsWith("<input") && type != "hidden" && type != "text" && type != "password" && !m.Value.Contains("checked="))
					continue;
				if (m.Value.StartsWith("<textarea"))
					all[name] = HttpUtility.HtmlDecode(m.Value.Substring(m.Value.IndexOf('>') + 1).TrimStart('\r', '\n'));
				else if (m.Value.StartsWith("<select")) {
					// the selected option, else a drop-down's first; a list box with none selected is not sent
					Match option = Regex.Match(m.Value, "<option selected[^>]*>");
					if (!option.Success && !m.Value.Contains(" size="))
						option = Regex.Match(m.Value, "<option [^>]*>");
					if (option.Success)
						all[name] = attribute(option.Value, "value");
				}
				else
					all[name] = attribute(m.Value, "value") ?? "on";
			}
			foreach (KeyValuePair<string, string> f in fields)
				all[f.Key] = f.Value;
			if (button != null)
				all[button] = "x";
			HttpContent content;
			if (file == null) {
				content = new FormUrlEncodedContent(all);
			}
			else {
				MultipartFormDataContent multipart = new MultipartFormDataContent();
				foreach (KeyValuePair<string, string> f in all)
					multipart.Add(new StringContent(f.Value), f.Key);
				multipart.Add(new ByteArrayContent(file), fileField, fileName);
				content = multipart;
			}
			return Post(page.Url.Substring(Base.Length), content, page.Url);
		}

		private static string attribute(string tag, string name)
		{
			Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
			return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
		}

		public Page SignIn(string user, string password, string path)
		{
			Page login = Follow(Get(path));
			return Follow(Submit(login, "SignInButton",
				new Dictionary<string, string> { { "UserName", user }, { "Password", password } }));
		}

		public static Browser Master(string path = "Admin.aspx")
		{
			Browser browser = new Browser();
			browser.SignIn("master", "magsite", path);
			return browser;
		}
	}
}
