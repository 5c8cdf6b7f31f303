/*
 * Checks whether a signed-in user ID may run administrative operations by comparing it with the
 * master ID and, for keyword operations, with the keyword's section definition.
 */
using System;

namespace MagSiteLib
{
	/// <summary>
	/// 管理機能の権限確認。IDは大文字小文字を区別しない。匿名(空のID)には権限がない。
	/// </summary>
	public class Authorization
	{
		public static bool TestAccessPermission(string requestedID, string authorizedID)
		{
			// A null or empty value on either side denies access, so an anonymous user never
			// matches, not even a blank master ID.
			if (String.IsNullOrEmpty(requestedID) || String.IsNullOrEmpty(authorizedID)) return false;
			// Case is ignored ordinally, so Admin and admin match.
			return String.Compare(requestedID, authorizedID, StringComparison.OrdinalIgnoreCase) == 0;
		}

		public static bool HasMasterAccessPermission(string user)
		{
			return TestAccessPermission(user, AuthMasterFile.ID);
		}

		public static void ConfirmMasterAccessPermission(string user)
		{
			if (!HasMasterAccessPermission(user))
				throw new NotPermittedException("この操作はマスターIDでサインインしている場合のみ行えます。");
		}

		/// <summary>
		/// マスターか、キーワード(またはその上位キーワード)のライターIDでなければ例外を投げる
		/// </summary>
		public static void ConfirmAccessPermission(string user, FullKeyword keyword)
		{
			// The master is let through first; only other users reach the section definition
			// check.
			if (HasMasterAccessPermission(user)) return;
			if (!SectionDefManager.GetSectionDef(keyword).IsGeneralAuthrizationID(user))
				throw new NotPermittedException("このキーワードを操作する権限がありません。");
		}
	}
}
