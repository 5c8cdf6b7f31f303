// SKELETON: to be replaced by the real class
using System;
using System.Collections;
using System.Collections.Generic;
using NestedHtmlWriter;

namespace MagSiteLib
{
	public class WriteLib
	{
		public static string BuildContentAbsoluteUrl(Uri requestUrl, ItemID id) { throw new NotImplementedException(); }
		public static string BuildKeywordParameter(FullKeyword keyword) { throw new NotImplementedException(); }
		public static string BuildPreviewXhtmlFragment(ItemID id, string subject, DateTime date, FullKeyword keyword, string body, Item.AttachedFile[] files, List<string> asins, bool isXhtml) { throw new NotImplementedException(); }
		public static string BuildSubject(string subject, string additionalTitle) { throw new NotImplementedException(); }
		public static string BuildUrlToAdminMainPage(FullKeyword keyword) { throw new NotImplementedException(); }
		public static string BuildUrlToSendingTrackBackProcedure(AWebProcedureFramework.WebProcItem proc, ItemID id) { throw new NotImplementedException(); }
		public static string CreateAttachedFileURI(ItemID id, string fileName, int width) { throw new NotImplementedException(); }
		public static ArrayList CreateCategoryFullList(Item item, ArrayList names) { throw new NotImplementedException(); }
		public static string CreateMyUri(Uri requestUrl, string page, string query) { throw new NotImplementedException(); }
		public static void CreatePictureSizeMenuItem(NhP p, ItemID id, Item.AttachedFile file, string returnUrl) { throw new NotImplementedException(); }
		public static string GetAdditionalTitle(Item item, string peruAssociateID) { throw new NotImplementedException(); }
		public static string KeywordToHumanReadableString(FullKeyword keyword) { throw new NotImplementedException(); }
		public static string KeywordToShortHumanReadableString(FullKeyword keyword) { throw new NotImplementedException(); }
		public static void WriteAdminFooter(NhBlock b, FullKeyword keyword) { throw new NotImplementedException(); }
		public static void WriteNormalFooter(NhBlock b, FullKeyword keyword) { throw new NotImplementedException(); }
		public static void WriteHorizontalLine(NhBlock b) { throw new NotImplementedException(); }
		public static void WriteChildKeywordsList(FullKeyword keyword, NhQuickDocument doc, string title, string linkPage, string userName) { throw new NotImplementedException(); }
		public static void WriteKeyword(NhInline i, FullKeyword keyword, string linkPage, string userName) { throw new NotImplementedException(); }
		public static void WriteHrefAttr(NhA a, FullKeyword keyword, string page) { throw new NotImplementedException(); }
		public static void WriteHrefAttr(NhA a, FullKeyword keyword, ItemID id, string page, string fn) { throw new NotImplementedException(); }
		public static void WriteHrefAttr(NhA a, FullKeyword keyword, ItemID id, string page, string fn, string extraName, string extraValue) { throw new NotImplementedException(); }
	}
}
