/*
 * Formats a DateTime as a W3C date-time string with the invariant culture.
 */
using System;
using System.Globalization;

namespace MagSiteLib
{
	public class RssUtility
	{
		/// <summary>
		/// W3C形式の日時 (例: 2009-03-01T12:34:56+09:00)。UTCの日時は末尾を Z とし、それ以外はローカル時刻として時差を付ける。
		/// </summary>
		public static string FormatRssDate(DateTime dt)
		{
			// Both Local and Unspecified kinds take the local offset through zzz.
			string format = dt.Kind == DateTimeKind.Utc ? "yyyy-MM-dd'T'HH:mm:ss'Z'" : "yyyy-MM-dd'T'HH:mm:sszzz";
			return dt.ToString(format, CultureInfo.InvariantCulture);
		}
	}
}
