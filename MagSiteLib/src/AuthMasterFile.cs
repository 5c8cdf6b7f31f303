/*
 * Supplies the master ID and holds a newly set value in memory until Update writes it to the
 * master file as a single line.
 */
using System;
using System.IO;

namespace MagSiteLib
{
	/// <summary>
	/// マスターID。FileLayout.GetAuthMasterFileName() のテキストファイルの1行目に置く。
	/// ファイルがなければ(または空なら) "master"。ファイルを書き換えればマスターIDを戻せる。
	/// </summary>
	public class AuthMasterFile
	{
		private static string newID = null;

		public static string ID
		{
			get
			{
				if (newID != null) return newID;
				string fileName = FileLayout.GetAuthMasterFileName();
				// Only the first line counts. Surrounding spaces are trimmed, and a missing file
				// or a blank line falls back to master.
				string line = File.Exists(fileName) ? new StringReader(File.ReadAllText(fileName)).ReadLine() : null;
				return String.IsNullOrWhiteSpace(line) ? "master" : line.Trim();
			}
			set { newID = value; }
		}

		/// <summary>
		/// 設定したIDをファイルに書く
		/// </summary>
		public static void Update()
		{
			if (newID == null) return;
			File.WriteAllText(FileLayout.GetAuthMasterFileName(), newID + "\n");
			newID = null;
		}
	}
}
