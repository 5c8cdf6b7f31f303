/*
 * Moves a folder to a new path by passing the call to Directory.Move.
 */
using System.IO;

namespace MagSiteLib
{
	/// <summary>
	/// フォルダの移動。
	/// </summary>
	public class AlternativeDirectory
	{
		public static void Move(string sourceDirName, string destDirName)
		{
			Directory.Move(sourceDirName, destDirName);
		}
	}
}
