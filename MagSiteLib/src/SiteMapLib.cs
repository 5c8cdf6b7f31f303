/*
 * Makes robots.txt name the sitemap URL by appending a Sitemap line when no existing line matches
 * it exactly.
 */
using System;
using System.IO;

namespace MagSiteLib
{
	public class SiteMapLib
	{
		/// <summary>
		/// robots.txt にサイトマップのURLが書かれていることを確かめ、なければ "Sitemap: URL" の行を加える。
		/// </summary>
		public static void ConfirmRobotsTxtFile(string siteMapUrl)
		{
			string fileName = FileLayout.GetRobotsTxtFileName();
			string line = "Sitemap: " + siteMapUrl;
			string text = File.Exists(fileName) ? File.ReadAllText(fileName) : "";
			// Carriage returns are dropped before splitting, so files with CRLF and files with LF
			// compare alike.
			if (Array.IndexOf(text.Replace("\r", "").Split('\n'), line) >= 0)
				return;
			// When the file ends mid-line, a newline is written first.
			if (text.Length > 0 && !text.EndsWith("\n"))
				line = Environment.NewLine + line;
			File.AppendAllText(fileName, line + Environment.NewLine);
		}
	}
}
