namespace MagSiteLib
{
	/// <summary>
	/// 正規コンテンツとドラフトを区別せずに扱う。
	/// </summary>
	public class GeneralContentsHandler
	{
		/// <summary>
		/// ドラフトのIDならドラフトを、それ以外は正規コンテンツを返す。なければ Item.DummyItem。
		/// </summary>
		public static Item GetItem(ItemID itemID)
		{
			if (itemID.IsDraftItemID())
				return DraftManager.GetItem(itemID);
			return ItemListManager.ContentList.GetItem(itemID);
		}

		/// <summary>
		/// キーワードにコンテンツが1つもない (作成中のドラフトも含めて) なら真。
		/// </summary>
		public static bool IsNoItemKeyword(FullKeyword keyword)
		{
			return ItemListManager.ContentList.GetItemIDs(keyword).Length == 0
				&& DraftManager.GetList(keyword).Length == 0;
		}
	}
}
