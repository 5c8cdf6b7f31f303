/*
 * Holds the two process-wide ItemList instances, one over content files and one over
 * system-message files. Each is built on first access from the FileLayout name and search-mask
 * functions, which scans the matching files.
 */
namespace MagSiteLib
{
	/// <summary>
	/// ItemListのインスタンスを管理するクラス
	/// </summary>
	public class ItemListManager
	{
		public static ItemList ContentList
        {
            get {
                if (contentList == null) {
                    contentList = new ItemList(new GetItemFileName(FileLayout.GetContentFileName),
                        new GetItemSearchMask(FileLayout.GetContentSearchMask));
                }
                return contentList;
            }
        }
        private static ItemList contentList;

		public static ItemList SystemMessageList
        {
            get {
                if (systemMessageList == null) {
                    systemMessageList = new ItemList(new GetItemFileName(FileLayout.GetSystemMessageFileName),
                        new GetItemSearchMask(FileLayout.GetSystemMessageSearchMask));
                }
                return systemMessageList;
            }
        }
        private static ItemList systemMessageList;

        /// <summary>
        /// インスタンスを更新します。
        /// </summary>
        public static void Reset()
        {
            // Later reads of either property rebuild the list from disk. References already handed
            // out keep pointing to the old lists.
            contentList = null;
            systemMessageList = null;
        }
	}
}
