/*
 * Represents a keyword path as an array of levels: null means no keyword and an empty array means
 * the root. Equality, hashing and ordering all use the encoded string. Encoding escapes every
 * ASCII symbol, including the dot separator, so the string constructor can split on dots and
 * unescape each level to get the levels back.
 */
using System;
using System.Text;

namespace MagSiteLib
{
	/// <summary>
	/// キーワードの階層 (ルートからの並び)。
	/// 文字列形式はファイル名とURLの kw にそのまま使える: ルートは "-"、それ以外は各段を "." でつなぐ。
	/// 英数字以外のASCII文字は "%XX" に置き換える。NoKeywordは空文字列。
	/// </summary>
	public class FullKeyword : IComparable
	{
		public static readonly FullKeyword NoKeyword = new FullKeyword((string[])null);
		public static readonly FullKeyword RootKeyword = new FullKeyword(new string[0]);

		private const string rootString = "-";
		private readonly string[] keywords;

		public FullKeyword(string[] keywords)
		{
			// Cloning stops later changes to the caller's array from altering this keyword.
			this.keywords = keywords == null ? null : (string[])keywords.Clone();
		}

		public FullKeyword(string s)
		{
			// An empty string gives the NoKeyword state and the lone root marker gives the root. A
			// level that is itself - is encoded as %2D, so it cannot be mistaken for the root.
			if (s.Length == 0)
				return;
			if (s == rootString) {
				keywords = new string[0];
				return;
			}
			keywords = s.Split('.');
			for (int i = 0; i < keywords.Length; i++)
				keywords[i] = Uri.UnescapeDataString(keywords[i]);
		}

		/// <summary>
		/// ルートからの各段。NoKeywordは段を持たない。
		/// </summary>
		public string[] Keywords
		{
			get { return keywords == null ? new string[0] : keywords; }
		}

		public string EncodedKeyword
		{
			get { return ToString(); }
		}

		public bool IsNoKeyword()
		{
			return keywords == null;
		}

		public bool IsRootKeyword()
		{
			return keywords != null && keywords.Length == 0;
		}

		/// <summary>
		/// 親キーワード。ルートの親はNoKeyword、NoKeywordの親もNoKeyword。
		/// </summary>
		public FullKeyword GetParentKeyword()
		{
			// Drops the last level: a.b gives a, a gives the root, and both the root and NoKeyword
			// give NoKeyword.
			if (keywords == null || keywords.Length == 0)
				return NoKeyword;
			string[] parent = new string[keywords.Length - 1];
			Array.Copy(keywords, parent, parent.Length);
			return new FullKeyword(parent);
		}

		private static string escape(string s)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in s) {
				// 非ASCII文字と英数字はそのまま残す
				if (c >= 0x80 || char.IsLetterOrDigit(c))
					sb.Append(c);
				else
					sb.Append('%').Append(((int)c).ToString("X2"));
			}
			return sb.ToString();
		}

		public override string ToString()
		{
			if (keywords == null)
				return "";
			if (keywords.Length == 0)
				return rootString;
			string[] escaped = new string[keywords.Length];
			for (int i = 0; i < keywords.Length; i++)
				escaped[i] = escape(keywords[i]);
			return String.Join(".", escaped);
		}

		public int CompareTo(object obj)
		{
			return String.CompareOrdinal(ToString(), obj.ToString());
		}

		public override bool Equals(object obj)
		{
			FullKeyword other = obj as FullKeyword;
			return other != null && ToString() == other.ToString();
		}

		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}
	}
}
