/*
 * Decides whether a path names a bitmap image from its extension alone.
 */
using System;
using System.IO;

namespace MagSiteLib
{
	/// <summary>
	/// ファイルの種類を拡張子で判定する。
	/// </summary>
	public class FileExtentionManager
	{
		/// <summary>
		/// System.Drawing で読める画像形式の拡張子
		/// </summary>
		private static readonly string[] bitmapExtentions = { ".bmp", ".gif", ".jpg", ".jpeg", ".png", ".tif", ".tiff" };

		public static bool IsBitmap(string path)
		{
			// Lower-casing lets .JPG match. A path without an extension yields an empty string and
			// false.
			return Array.IndexOf(bitmapExtentions, Path.GetExtension(path).ToLower()) >= 0;
		}
	}
}
