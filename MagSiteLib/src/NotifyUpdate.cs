/*
 * Defines a callback receiving an item ID plus its old and new keywords.
 */
namespace MagSiteLib
{
	public delegate void NotifyUpdate(ItemID itemID, FullKeyword oldKeyword, FullKeyword newKeyword);
}
