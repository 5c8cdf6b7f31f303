/*
 * Removes an item from every content ranking file by opening each file as a new AccessRanking. The
 * rewrite, or the deletion if the ranking becomes empty, happens later through DelayedUpdater.
 */
using System.IO;

namespace MagSiteLib
{
	/// <summary>
	/// コンテンツのアクセスランキング(対象はアイテムID)。
	/// </summary>
	public class ContentAccessRanking
	{
		/// <summary>
		/// すべてのコンテンツランキングからアイテムを取り除く。
		/// </summary>
		public static void RemoveItem(ItemID itemID)
		{
			string mask = FileLayout.GetContentAccessRankingWildCard();
			foreach (string fileName in Directory.GetFiles(Path.GetDirectoryName(mask), Path.GetFileName(mask)))
				new AccessRanking(fileName, delegate(string s) { return new ItemID(s); }).RemoveTarget(itemID);
		}
	}
}
