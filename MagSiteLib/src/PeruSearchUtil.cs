/*
 * Supplies five search index names as CRLF-separated text that ends with a line break.
 */
using System;

namespace MagSiteLib
{
	public class PeruSearchUtil
	{
		/// <summary>
		/// 商品検索で選べる検索インデックス (1行に1つ)。
		/// </summary>
		public static string GetPeruSearchIndexes()
		{
			return "All\r\nBooks\r\nMusic\r\nDVD\r\nVideoGames\r\n";
		}
	}
}
