using System;
using System.Collections;
namespace MagSiteLib
{
	/// <summary>
	/// ShortKeywordFinderの概要の説明です。
	/// </summary>
	public class ShortKeywordFinder
	{
		/// <summary>
		/// Maps short alias strings to FullKeyword values; each alias points to at most one
		/// keyword.
		/// </summary>
		static Hashtable table=new Hashtable();
		public static void Reset()
		{
			lock(typeof(ShortKeywordFinder))
			{
				table = new Hashtable();
			}
		}
		public static bool IsShortKeyword(string shortKeyword)
		{
			lock(typeof(ShortKeywordFinder))
			{
				return table.ContainsKey(shortKeyword);
			}
		}
		public static FullKeyword GetFullKeyword(string shortKeyword)
		{
			lock(typeof(ShortKeywordFinder))
			{
				FullKeyword keyword = (FullKeyword)table[shortKeyword];
				if ( keyword == null )
				{
					// An unknown alias resolves to the root keyword instead of failing.
					return FullKeyword.RootKeyword; // エラー処理、短縮が見つからない場合はRootにしておく
				}
				return keyword;
			}
		}

		public static bool Append(string shortKeyword, FullKeyword fullkeyword)
		{
			lock(typeof(ShortKeywordFinder))
			{
				// An empty alias means "none"; it is accepted without being stored.
				if ( shortKeyword == "" )
				{
					return true;
				}
				// Duplicates are refused with false; the existing mapping is kept.
				if ( table.ContainsKey(shortKeyword) )
				{
					return false;
				}
				table.Add(shortKeyword, fullkeyword);
				return true;
			}
		}

		/// <summary>
		/// Throws when no alias maps to the keyword; returns after the first match, which leaves
		/// the enumeration before the changed table is read again.
		/// </summary>
		public static void RemoveByKeyword(FullKeyword fullkeyword)
		{
			lock(typeof(ShortKeywordFinder))
			{
				foreach ( string oneKey in table.Keys )
				{
					// Compares by value with Equals, as Replace does: the caller's keyword is never the
					// instance stored here.
					if ( table[oneKey].Equals(fullkeyword) )
					{
						table.Remove(oneKey);
						return;
					}
				}
				throw new ApplicationException("ShortKeywordFinderに存在しないキーワードの削除がリクエストされ巻いた。");
			}
		}

		public static bool Replace(string shortKeyword, FullKeyword fullkeyword)
		{
			lock(typeof(ShortKeywordFinder))
			{
				// Fails before any change when the new alias is already taken, so the old alias is
				// not lost.
				if ( shortKeyword != "" && table.ContainsKey(shortKeyword) )
				{
					return false;
				}
				foreach ( string oneKey in table.Keys )
				{
					if ( table[oneKey].Equals(fullkeyword) )
					{
						table.Remove(oneKey);
						// Breaking right after Remove keeps the Keys enumeration from running on
						// the modified table.
						break;
					}
				}
				// An empty alias just drops the keyword's old alias.
				if ( shortKeyword == "" )
				{
					return true;
				}
				table.Add(shortKeyword, fullkeyword);
				return true;
			}
		}

		/// <summary>
		/// Returns the first free name in the sequence s1, s2, ...; if s1 and s2 are taken, gives
		/// s3.
		/// </summary>
		public static string GetNewShortKeyword()
		{
			int i = 1;
			while ( true )
			{
				string shortKeyword = "s" + i.ToString();
				if ( !IsShortKeyword(shortKeyword) ) { return shortKeyword; }
				i ++;
			}
		}
	}
}
