/*
 * Wraps a 14-digit yyyyMMddHHmmss string whose year field selects the kind of item, and answers
 * kind checks, draft conversions and date parsing from it. Any string is accepted. Strings that
 * fail IsValidIDFormat read as year and month -1, so every kind check returns false for them,
 * NoItem included.
 */
using System;
using System.Globalization;

namespace MagSiteLib
{
	/// <summary>
	/// アイテムID。14桁の数字 yyyyMMddHHmmss。
	/// 通常のコンテンツは日付時刻(年は2～4999)、年が1のものはキーワードの説明(1月)と共通のお知らせ(2月)、
	/// 年に5000を足したものは既存コンテンツの複製ドラフト、年が0のものは作成中ドラフト。
	/// </summary>
	public class ItemID : IComparable
	{
		public static readonly ItemID NoItem = new ItemID("");

		private const string format = "yyyyMMddHHmmss";
		private const int duplicatedYearOffset = 5000;
		private readonly string id;

		public ItemID(string id)
		{
			this.id = id == null ? "" : id;
		}

		public ItemID(DateTime dt)
		{
			// The invariant culture keeps the digits and calendar fixed whatever the thread
			// culture is.
			id = dt.ToString(format, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// 作成中ドラフトのID。番号ごとに異なる。
		/// </summary>
		public static ItemID CreateDraftItemID(int index)
		{
			// Index 5 gives 0000 followed by 0000000005, which is year 0. A negative index adds a
			// minus sign and makes 15 characters, which fails the format check.
			return new ItemID("0000" + index.ToString("D10"));
		}

		public static bool IsValidIDFormat(string id)
		{
			if (id == null || id.Length != 14)
				return false;
			foreach (char c in id) {
				if (c < '0' || c > '9')
					return false;
			}
			return true;
		}

		public string ID
		{
			get { return id; }
		}

		private int year
		{
			get { return IsValidIDFormat(id) ? int.Parse(id.Substring(0, 4)) : -1; }
		}

		private int month
		{
			get { return IsValidIDFormat(id) ? int.Parse(id.Substring(4, 2)) : -1; }
		}

		public bool IsNoItem()
		{
			return id == NoItem.id;
		}

		public bool IsDraftItemID()
		{
			return IsUnderConstructionDraftItemID() || IsDuplicatedDraftItemID();
		}

		public bool IsUnderConstructionDraftItemID()
		{
			return year == 0;
		}

		public bool IsDuplicatedDraftItemID()
		{
			// The test is strictly greater, so year exactly 5000 counts as neither duplicate nor
			// normal. Year 0123 duplicates to 5123.
			return year > duplicatedYearOffset;
		}

		public bool IsNormalItemID()
		{
			return year >= 2 && year < duplicatedYearOffset;
		}

		public bool IsAboutKeywordItemID()
		{
			return year == 1 && month == 1;
		}

		public bool IsCommonNoticeItemID()
		{
			return year == 1 && month == 2;
		}

		private ItemID addYear(int years)
		{
			return new ItemID((year + years).ToString("D4") + id.Substring(4));
		}

		public ItemID ToDuplicatedDraftItemID()
		{
			return addYear(duplicatedYearOffset);
		}

		public ItemID ToNormalItemID()
		{
			return addYear(-duplicatedYearOffset);
		}

		/// <summary>
		/// IDの日付時刻。日付を表さないID(作成中ドラフトなど)はDateTime.MinValue。
		/// </summary>
		public DateTime GetDateTime()
		{
			DateTime dt;
			// Years above 5000 still parse, up to 9999, so duplicated drafts give a date 5000
			// years ahead. Year 0 fails and gives MinValue.
			if (!DateTime.TryParseExact(id, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
				return DateTime.MinValue;
			return dt;
		}

		public DateTime GetDateOnly()
		{
			return GetDateTime().Date;
		}

		/// <summary>
		/// 大きいほど新しい。
		/// </summary>
		public int CompareTo(object obj)
		{
			// Digit strings of equal length compare ordinally in time order, so under-construction
			// drafts sort first and duplicates last. obj must be an ItemID, or the cast throws.
			return String.CompareOrdinal(id, ((ItemID)obj).id);
		}

		public override bool Equals(object obj)
		{
			ItemID other = obj as ItemID;
			return other != null && id == other.id;
		}

		public override int GetHashCode()
		{
			return id.GetHashCode();
		}

		public override string ToString()
		{
			return id;
		}
	}
}
