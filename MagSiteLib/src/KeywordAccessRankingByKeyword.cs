/*
 * Counts accesses to items for one keyword, both in a running total ranking and in one
 * AccessRanking per day, each stored under a file name from FileLayout. Day rankings are created
 * the first time a day is requested or counted, then kept in rankingTable. Every AccessRanking
 * receives fromString as its FromString delegate, which builds a FullKeyword from a string.
 */
using System;
using System.Collections;
using System.Web.UI.HtmlControls;

namespace MagSiteLib
{
	/// <summary>
	/// キーワードに割り当てられた項目へのアクセスランキングを算出するための情報。
    /// 全体でのランキングと日別のランキングを保持する。
	/// </summary>
	public class KeywordAccessRankingByKeyword
	{
        /// <summary>
        /// キーワード
        /// </summary>
        FullKeyword keyword;

        /// <summary>
        /// トータルアクセスランキング
        /// </summary>
        AccessRanking totalAccessRanking;

        /// <summary>
        /// 日別アクセスランキング：キー DateTime、バリューAccessRanking の Hashtable
        /// </summary>
        private Hashtable rankingTable = new Hashtable();

        /// <summary>
        /// Rankingのための文字列→キーワードのデリゲート
        /// </summary>
        private object fromString(string s)
        {
            return new FullKeyword(s);
        }

        /// <summary>
        /// トータルアクセスランキングを取得する
        /// </summary>
        /// <returns>トータルアクセスランキング</returns>
        public AccessRanking GetTotalAccessRanking()
        {
            return totalAccessRanking;
        }

        /// <summary>
        /// 特定の日付の項目アクセスランキングを取得する
        /// </summary>
        /// <param name="day">取得対象の日付</param>
        /// <returns>アクセスランキング</returns>
		public AccessRanking GetAccessRanking(DateTime day)
		{
			lock (this) {
                // The DateTime is used as the key exactly as given, so two values on the same date
                // with different times of day get separate rankings and files.
                if (rankingTable[day] == null) {
                    rankingTable[day] = new AccessRanking(
                        FileLayout.GetKeywordAccessRankingFileName(keyword, day), 
                        new FromString(fromString));
                }

                return (AccessRanking)rankingTable[day];
            }
		}

        /// <summary>
        /// アクセス日を追加する
        /// </summary>
        public void AppendAccessedDate(ItemID id, DateTime day)
        {
            lock (this) {
                // ランキングがいずれ超重くなる可能性を考慮して、アクセスのあった日だけが
                // メモリ上に残るようにしようかな
                if (rankingTable[day] == null) {
                    // A day is created on its first access, in the same way as in
                    // GetAccessRanking.
                    rankingTable[day] = new AccessRanking(
                        FileLayout.GetKeywordAccessRankingFileName(keyword, day), 
                        new FromString(fromString));
                }

                ((AccessRanking)rankingTable[day]).CountUp(id);
                // The day count and the total are both raised under the same lock, so they change
                // together.
                totalAccessRanking.CountUp(id);
            }
        }

        /// <summary>
        /// アクセスランキング情報を構築する
        /// </summary>
        /// <param name="keyword">キーワード</param>
        public KeywordAccessRankingByKeyword(FullKeyword keyword)
        {
            this.keyword = keyword;
            // The total ranking is created once here, while the day rankings are created lazily.
            totalAccessRanking = new AccessRanking(FileLayout.GetKeywordAccessTotalRankingFileName(keyword),
                new FromString(fromString));
        }
    }
}
