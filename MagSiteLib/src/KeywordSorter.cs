/*
 * Sorts keywords in place so that the keyword holding the greatest item ID comes first. Each
 * comparison asks ItemListManager.ContentList for the latest ID of both keywords.
 */
using System;
using System.Collections;

namespace MagSiteLib
{
	/// <summary>
	/// キーワードを並び変えるためのクラス。
	/// メインメニュー作成で使われます。
	/// </summary>
	public class KeywordSorter
	{
        /// <summary>
        /// キーワードを更新が新しい物から順に並び替える。
        /// </summary>
        /// <param name="keywords"></param>
        public static void SortByNewerFirst(FullKeyword[] keywords)
        {
            Array.Sort(keywords, byNewerFirstComparer);
        }

        /// <summary>
        /// A single shared comparer instance. It holds no state, so it can be reused for every
        /// sort.
        /// </summary>
        private static KeywordNewerFirst byNewerFirstComparer = new KeywordNewerFirst();

        private class KeywordNewerFirst : IComparer
        {
            #region IComparer メンバ

            public int Compare(object x, object y)
            {
                FullKeyword keyword1 = (FullKeyword)x;
                FullKeyword keyword2 = (FullKeyword)y;

                ItemID maxID1 = ItemListManager.ContentList.GetLatestItemID(keyword1);
                ItemID maxID2 = ItemListManager.ContentList.GetLatestItemID(keyword2);

                // The arguments are reversed, which gives descending order. Keywords without items
                // compare by ItemID.NoItem.
                return maxID2.CompareTo(maxID1); // 新しい物が先
            }

            #endregion
        }
    }
}
