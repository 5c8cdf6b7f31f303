/*
 * Writes scaled-down copies of an attached image at fixed widths, keeping the aspect ratio, into
 * one subfolder per width of the item's resize cache.
 */
using System.Drawing;
using System.IO;

namespace MagSiteLib
{
	/// <summary>
	/// 添付画像の縮小版を作る。縮小版は リサイズキャッシュフォルダ/幅/ファイル名 に置く。
	/// </summary>
	public class ResizeManager
	{
		/// <summary>
		/// 作成する縮小版の幅。元の幅より小さいものだけを作る。
		/// </summary>
		private static readonly int[] widths = { 160, 320, 640 };

		/// <summary>
		/// 画像でないファイル (幅0) には何もしない。
		/// </summary>
		public static void GenerateResizedPictures(ItemID itemID, string fileName, int width)
		{
			if (width == 0)
				return;
			using (Image image = Image.FromFile(FileLayout.GetAttachedFileName(itemID, fileName))) {
				foreach (int newWidth in widths) {
					// Widths at or above the original are skipped, so a 500-pixel-wide image gets
					// only the 160 and 320 copies.
					if (newWidth >= width)
						continue;
					string dir = Path.Combine(FileLayout.GetResizeCacheDirectoryNameWithoutMkDir(itemID), newWidth.ToString());
					Directory.CreateDirectory(dir);
					// Height is scaled with integer division: a 640-wide, 480-high image at width
					// 160 gives 480*160/640 = 120.
					using (Bitmap resized = new Bitmap(image, newWidth, image.Height * newWidth / width)) {
						// Saved in the original's format under the same file name.
						resized.Save(Path.Combine(dir, fileName), image.RawFormat);
					}
				}
			}
		}
	}
}
