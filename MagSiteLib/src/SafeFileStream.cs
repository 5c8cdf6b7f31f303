/*
 * Opens a FileStream by passing all four arguments straight to the FileStream constructor.
 */
using System.IO;

namespace MagSiteLib
{
	/// <summary>
	/// データファイルを開く。ファイルがなければ FileNotFoundException。
	/// </summary>
	public class SafeFileStream
	{
		public static FileStream CreateFileStream(string path, FileMode mode, FileAccess access, FileShare share)
		{
			return new FileStream(path, mode, access, share);
		}
	}
}
