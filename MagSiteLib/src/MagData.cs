namespace MagSiteLib
{
	/// <summary>
	/// Returns the file name for an item, possibly differing per keyword section.
	/// </summary>
	public delegate string GetItemFileName(ItemID contentItemID, FullKeyword keyword);
	/// <summary>
	/// Supplies the mask used to find item files.
	/// </summary>
	public delegate string GetItemSearchMask();
	/// <summary>
	/// delegate type convert string s to code object
	/// </summary>
	/// <param name="s">user friendly string</param>
	/// <returns>code object</returns>
	public delegate object FromString(string s);
}
