/*
 * Keeps a lazily built table of access rankings, one entry per keyword, each with a total ranking
 * and rankings by day. The table is filled on first use by scanning the files matched by the
 * ranking wildcard: "total_" files create a keyword's entry, and stamp-prefixed files load one
 * dated ranking. Public methods take the lock on the type and reach entries through
 * getRankingByKeyword, which rebuilds the table after Reset has dropped it. Recording an access
 * counts each prefix of a keyword into the rankings of its shorter prefixes, and removal takes a
 * keyword out of its prefixes' rankings and clears its own.
 */
using System;
using System.IO;
using System.Collections;

namespace MagSiteLib
{
	public class KeywordAccessRanking
	{
		private static Hashtable rankingsByKeyword;

		/// <summary>
		/// DelayedUpdater.Flash runs before the table is dropped; the next lookup rebuilds the
		/// table from the files on disk.
		/// </summary>
		public static void Reset()
		{
			lock (typeof(KeywordAccessRanking))
			{
				DelayedUpdater.Flash();

				rankingsByKeyword = null;
			}
		}

		private static void initialize()
		{
			// Set before the loop so that getRankingByKeyword below does not re-enter initialize.
			rankingsByKeyword = new Hashtable();

			string[] fileNames =
				Directory.GetFiles(
				Path.GetDirectoryName(FileLayout.GetKeywordAccessRankingWildCard()),
				Path.GetFileName(FileLayout.GetKeywordAccessRankingWildCard()));

			foreach (string fullFileName in fileNames)
			{
				string fileName = Path.GetFileNameWithoutExtension(fullFileName);

				if (fileName.StartsWith("total_"))
				{
					// "total_" is six characters long, so Substring(6) is the keyword text that
					// follows it.
					FullKeyword keyword = new FullKeyword(fileName.Substring(6));
					// Creating the entry is enough here, so the returned object is not used.
					getRankingByKeyword(keyword);
				}
				else
				{
					// Dated names hold a yyyyMMddHHmmss stamp, one separator, then the keyword;
					// names too short for that and unparsable stamps are skipped.
					if (fileName.Length < 15)
						continue;
					string datestr = fileName.Substring(0, 14);

					try
					{
						DateTime day = DateTime.ParseExact(datestr, "yyyyMMddHHmmss", null);
						// Index 14 is the single separator, so the keyword text starts at 15.
						FullKeyword keyword = new FullKeyword(fileName.Substring(15));

						// Asking for the dated ranking loads it, or creates it, under that stamp.
						getRankingByKeyword(keyword).GetAccessRanking(day);
					}
					catch (FormatException)
					{
					}
				}
			}
		}

		/// <summary>
		/// Takes no lock itself, so callers must hold the type lock; missing entries are created on
		/// demand, so the result is never null.
		/// </summary>
		private static KeywordAccessRankingByKeyword getRankingByKeyword(FullKeyword keyword)
		{
			if (rankingsByKeyword == null)
				initialize();

			if (rankingsByKeyword[keyword] == null)
				rankingsByKeyword[keyword] = new KeywordAccessRankingByKeyword(keyword);

			return (KeywordAccessRankingByKeyword)rankingsByKeyword[keyword];
		}

		public static AccessRanking GetTotalAccessRanking(FullKeyword keyword)
		{
			lock (typeof(KeywordAccessRanking))
			{
				return getRankingByKeyword(keyword).GetTotalAccessRanking();
			}
		}

		public static AccessRanking GetAccessRanking(FullKeyword keyword, DateTime day)
		{
			lock (typeof(KeywordAccessRanking))
			{
				return getRankingByKeyword(keyword).GetAccessRanking(day);
			}
		}

		/// <summary>
		/// For each prefix of targetKeyword of length 0 to n, counts that prefix into the ranking
		/// of every strictly shorter prefix. For [a,b] this gives [a] counted under [], and [a,b]
		/// counted under [] and [a]. Dated rankings are counted only when day is later than
		/// optimizeLimit, and totals only when countTotal is set.
		/// </summary>
		private static void appendAccessedDateOneDay(FullKeyword targetKeyword, DateTime day, DateTime optimizeLimit, bool countTotal)
		{
			bool limitExceeded = DateTime.Compare(day, optimizeLimit) > 0;

			lock (typeof(KeywordAccessRanking))
			{
				// Dated rankings are keyed by midnight, so every access on the same day lands in
				// one ranking.
				DateTime floorDay = new DateTime(day.Year, day.Month, day.Day);

				if (rankingsByKeyword == null)
					initialize();

				for (int tklen = 0; tklen < targetKeyword.Keywords.Length + 1; tklen++)
				{
					string[] countedParts = new string[tklen];
					for (int i = 0; i < tklen; i++)
						countedParts[i] = targetKeyword.Keywords[i];

					FullKeyword countedKeyword = new FullKeyword(countedParts);

					for (int len = 0; len < countedKeyword.Keywords.Length; len++)
					{
						string[] rankingParts = new string[len];
						for (int i = 0; i < len; i++)
							rankingParts[i] = countedKeyword.Keywords[i];

						FullKeyword rankingKeyword = new FullKeyword(rankingParts);

						if (limitExceeded)
							getRankingByKeyword(rankingKeyword).GetAccessRanking(floorDay).CountUp(countedKeyword);

						if (countTotal)
							getRankingByKeyword(rankingKeyword).GetTotalAccessRanking().CountUp(countedKeyword);
					}
				}
			}
		}

		/// <summary>
		/// Counts the access on day and on the two days after it, but counts it into the totals
		/// only once, for day itself. The inner calls take the same lock again, which a Monitor
		/// allows.
		/// </summary>
		public static void AppendAccessedDate(FullKeyword targetKeyword, DateTime day, DateTime optimizeLimit)
		{
			lock (typeof(KeywordAccessRanking))
			{
				appendAccessedDateOneDay(targetKeyword, day, optimizeLimit, true);
				appendAccessedDateOneDay(targetKeyword, day.AddDays(1.0), optimizeLimit, false);
				appendAccessedDateOneDay(targetKeyword, day.AddDays(2.0), optimizeLimit, false);
			}
		}

		/// <summary>
		/// With DateTime.MinValue as the limit, any later day counts into the dated rankings.
		/// </summary>
		public static void AppendAccessedDate(FullKeyword targetKeyword, DateTime day)
		{
			AppendAccessedDate(targetKeyword, day, DateTime.MinValue);
		}

		/// <summary>
		/// Finds the files whose names end in "_" plus superKeyword, takes the target out of each
		/// dated ranking of superKeyword, and then takes it out of the total.
		/// </summary>
		private static void removeKeywordFromOneKeyword(FullKeyword rankingTargetKeyword, FullKeyword superKeyword)
		{
			string pattern = "_" + superKeyword.ToString();
 
			string[] fileNames =
				Directory.GetFiles(
				Path.GetDirectoryName(FileLayout.GetKeywordAccessRankingWildCard()),
				Path.GetFileName(FileLayout.GetKeywordAccessRankingWildCard()));

			foreach (string fullFileName in fileNames)
			{
				string fileName = Path.GetFileNameWithoutExtension(fullFileName);

				// The length check keeps Substring(0, 14) in range; names whose stamp does not
				// parse land in the catch and are skipped.
				if (fileName.EndsWith(pattern) && fileName.Length >= "yyyyMMddHHmmss".Length)
				{
					try
					{
						DateTime day = DateTime.ParseExact(fileName.Substring(0, "yyyyMMddHHmmss".Length), "yyyyMMddHHmmss", null);

						getRankingByKeyword(superKeyword).GetAccessRanking(day).RemoveTarget(rankingTargetKeyword);
					}
					catch (FormatException)
					{
					}
				}
			}

			getRankingByKeyword(superKeyword).GetTotalAccessRanking().RemoveTarget(rankingTargetKeyword);
		}

		/// <summary>
		/// Uses the same file scan, but empties the target keyword's own dated and total rankings.
		/// </summary>
		private static void removeKeywordrankingFileForOneKeyword(FullKeyword rankingTargetKeyword)
		{
			string pattern = "_" + rankingTargetKeyword.ToString();
 
			string[] fileNames =
				Directory.GetFiles(
				Path.GetDirectoryName(FileLayout.GetKeywordAccessRankingWildCard()),
				Path.GetFileName(FileLayout.GetKeywordAccessRankingWildCard()));

			foreach (string fullFileName in fileNames)
			{
				string fileName = Path.GetFileNameWithoutExtension(fullFileName);

				if (fileName.EndsWith(pattern) && fileName.Length >= "yyyyMMddHHmmss".Length)
				{
					try
					{
						DateTime day = DateTime.ParseExact(fileName.Substring(0, "yyyyMMddHHmmss".Length), "yyyyMMddHHmmss", null);

						getRankingByKeyword(rankingTargetKeyword).GetAccessRanking(day).Clear();
					}
					catch (FormatException)
					{
					}
				}
			}

			getRankingByKeyword(rankingTargetKeyword).GetTotalAccessRanking().Clear();
		}

		/// <summary>
		/// Takes the keyword out of the rankings of every prefix, the whole keyword included; [a,b]
		/// is removed from [], [a] and [a,b]. It then clears the keyword's own rankings.
		/// </summary>
		public static void RemoveKeyword(FullKeyword rankingTargetKeyword)
		{
			lock (typeof(KeywordAccessRanking))
			{
				if (rankingsByKeyword == null)
					initialize();

				for (int tklen = 0; tklen < rankingTargetKeyword.Keywords.Length + 1; tklen++)
				{
					string[] superParts = new string[tklen];
					for (int i = 0; i < tklen; i++)
						superParts[i] = rankingTargetKeyword.Keywords[i];

					FullKeyword superKeyword = new FullKeyword(superParts);

					removeKeywordFromOneKeyword(rankingTargetKeyword, superKeyword);
				}

				removeKeywordrankingFileForOneKeyword(rankingTargetKeyword);
			}
		}
	}
}
