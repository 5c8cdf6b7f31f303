/*
 * Reads typed values from a request's parameter collection and replaces missing or malformed
 * values with defaults: the root keyword, NoItem, an empty string or zero.
 */
using System;
using System.Collections.Specialized;

namespace MagSiteLib
{
	/// <summary>
	/// URLのクエリパラメータ (Request.Params) を読む。
	/// </summary>
	public class URIQueryParser
	{
		/// <summary>
		/// kw (EncodedKeyword)。指定がなければルートキーワード。
		/// </summary>
		public static FullKeyword ParseKeyword(NameValueCollection p)
		{
			string kw = p["kw"];
			// An empty kw also means the root keyword.
			return String.IsNullOrEmpty(kw) ? FullKeyword.RootKeyword : new FullKeyword(kw);
		}

		/// <summary>
		/// id。指定がないか形式が正しくなければ ItemID.NoItem。
		/// </summary>
		public static ItemID ParseID(NameValueCollection p)
		{
			string id = p["id"];
			// The format check decides by itself; a well-formed id is returned even if no item has
			// it.
			return ItemID.IsValidIDFormat(id) ? new ItemID(id) : ItemID.NoItem;
		}

		public static string ParseFn(NameValueCollection p)
		{
			// A missing fn, like a missing ret, yields "" and never null.
			return p["fn"] ?? "";
		}

		/// <summary>
		/// no (添付ファイル番号)。指定がなければ0。
		/// </summary>
		public static int ParseNumber(NameValueCollection p)
		{
			return parseInt(p["no"]);
		}

		/// <summary>
		/// w (表示幅)。指定がなければ0 (元のサイズ)。
		/// </summary>
		public static int ParseWidth(NameValueCollection p)
		{
			return parseInt(p["w"]);
		}

		public static string ParseRet(NameValueCollection p)
		{
			return p["ret"] ?? "";
		}

		private static int parseInt(string s)
		{
			int n;
			// Non-numeric or out-of-range text also gives 0, for example "abc" or "99999999999".
			return int.TryParse(s, out n) ? n : 0;
		}
	}
}
