/*
 * Pairs an item ID with that item's attached-file entries in one read-only holder.
 */
namespace MagSiteLib
{
	public class MagAttachedFileInformations
	{
		public readonly ItemID ItemID;
		public readonly Item.AttachedFile[] AttachedFiles;

		public MagAttachedFileInformations(ItemID itemID, Item.AttachedFile[] attachedFiles)
		{
			this.ItemID = itemID;
			this.AttachedFiles = attachedFiles;
		}
	}
}
