/*
 * Serves an administration page that reads the "fn" request parameter and runs one operation:
 * managing keywords and their short names, rebuilding category indexes, deleting content, changing
 * the master ID and general writer IDs, or handling pending and received TrackBack entries.
 * Page_Load first fills the shared fields keyword and itemID from the request, letting an existing
 * item's keyword win and falling back to the root keyword, then checks access and dispatches.
 * Destructive operations take two requests: a "…conf" handler checks the input and writes a link
 * carrying the same parameters to the executing fn, and that handler checks everything again
 * before it changes stored data. Each handler sets myName first so that error() can name the
 * failing operation. errorPageException and NotPermittedException thrown inside a handler are
 * caught in Page_Load and shown as an error report.
 */
namespace MagSite
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using System.Text;
	using System.Web;
	using System.Web.Profile;
	using System.Web.Security;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using MagSiteLib;
	using AWebProcedureFramework;
	using NestedHtmlWriter;

	/// <summary>
	/// マガジンサイトのための管理用ウェブページ
	/// </summary>
	public class AdminFn : System.Web.UI.Page, IRequiresSessionState
	{
		/// <summary> 機能名 </summary>
		private string myName = "機能実行";
		/// <summary> キーワード </summary>
		private FullKeyword keyword = FullKeyword.NoKeyword;
		/// <summary> ID </summary>
		private ItemID itemID = ItemID.NoItem;

		/// <summary> TrackBack ping URL送信情報削除時の警告 </summary>
		private const string deletingTrackBackUrlWarnText
			= "Webブラウザの、進む、戻る、お気に入りなどの操作は行わないよう、お願いいたします。これを行うと、これ以後のTrackBack ping送信が行われなくなります。送信が行われなかったTrackBack ping URLは「過去に送信エラーでペンディング指定されたトラックバック一覧」に残ります。再度コンテンツの編集を選び、URLを「トラックバック送信対象となるトラックバックURL」に移動させた後に、「書き込む」ボタンをクリックすると再送信できます。";

		/// <summary>
		/// DefaultProfileを返す
		/// </summary>
		protected DefaultProfile Profile { get { return (DefaultProfile)this.Context.Profile; } }

		/// <summary>
		/// アプリケーションのHttpApplicationオブジェクトを返す
		/// </summary>
		protected HttpApplication ApplicationInstance { get { return this.Context.ApplicationInstance; } }

		/// <summary>
		/// 日付の文字列形式
		/// </summary>
		private const string dateTimeFormatForHuman = "yyyy年MM月dd日HH時mm分ss秒";

		/// <summary>
		/// 日付の文字列形式
		/// </summary>
		private const string dateTimeFormatForID = "yyyyMMddHHmmss";

		/// <summary>
		/// ページで、メッセージを表示する共通サブ
		/// </summary>
		/// <param name="messages">メッセージ文字列配列</param>
		private void showMesssageSub(string[] messages)
		{
			// Writes a complete report page: an h1, one paragraph per entry in order, a horizontal
			// rule, and the admin footer linked to the current keyword field. Each
			// NestedHtmlWriter element is bounded by its own using block, so elements are closed
			// in reverse order of opening.
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, "処理結果のレポート", keyword))
			{
				using (NhHx h = doc.B.CreateHx(1))
					h.WriteText("処理結果のレポート");
				foreach (string message in messages)
					doc.B.WritePText(message);
				WriteLib.WriteHorizontalLine(doc.B);
				WriteLib.WriteAdminFooter(doc.B, keyword);
			}
		}

		/// <summary>
		/// ページで、メッセージ文字列を表示する共通サブ
		/// </summary>
		/// <param name="message">メッセージ文字列</param>
		private void showMesssageSub(string message)
		{
			// Splits the text at line breaks so that each line becomes its own paragraph. For
			// example, "a\nb" gives two paragraphs. An empty string gives no lines at all, so the
			// page shows only the heading.
			ArrayList lines = new ArrayList();
			StringReader sr = new StringReader(message);
			while (true)
			{
				string line = sr.ReadLine();
				if (line == null)
					break;
				lines.Add(line);
			}
			showMesssageSub((string[])lines.ToArray(typeof(string)));
		}

		/// <summary>
		/// ページでメッセージを表示する
		/// </summary>
		private void showMesssage()
		{
			// The HttpRequest indexer searches query string, form, cookies and server variables,
			// so "msg" can arrive from any of them. If it is absent, a fixed placeholder text is
			// shown.
			string message = "(メッセージはありません)";
			if (Request["msg"] != null)
				message = Request["msg"];
			showMesssageSub(message);
		}

		/// <summary>
		/// エラーメッセージ表示をする
		/// </summary>
		/// <param name="message">エラーを表すメッセージ</param>
		private void error(string message)
		{
			// The first paragraph names the operation through myName. Handlers therefore set
			// myName before any check that can fail; otherwise the default text "機能実行" appears.
			string[] messages = new string[]{"エラー報告 (" + myName + ")", message};
			showMesssageSub(messages);
		}

		// ここから特定の機能スペースのための関数 (普通は通常の機能フローにする)

		/// <summary>
		/// キーワードを追加する
		/// </summary>
		private void addKeyword()
		{
			// Both "new" (the keyword text) and "sk" (the short name) must be present and
			// non-blank after trimming. The short name must also not already be known to
			// ShortKeywordFinder. The first failing check reports an error and returns before
			// anything is stored.
			myName = "キーワードの追加";

			if (Request["new"] == null)
			{
				error("作成するキーワードが指定されていません。追加は行われません。");
				return;
			}
			if (Request["new"].Trim().Length == 0)
			{
				error("作成するキーワードが指定されていません。追加は行われません。");
				return;
			}
			if (Request["sk"] == null)
			{
				error("作成する短い名前が指定されていません。追加は行われません。");
				return;
			}
			if (Request["sk"].Trim().Length == 0)
			{
				error("作成する短い名前が指定されていません。追加は行われません。");
				return;
			}
			if (ShortKeywordFinder.IsShortKeyword(Request["sk"].Trim()))
			{
				error("指定された短い名前は既に使われています。追加は行われません。");
				return;
			}

			// Builds the new keyword path by copying the current keyword's elements and appending
			// the trimmed "new" value, so the new keyword becomes a child of the current one. For
			// example, a current path ["A","B"] with new "C" gives ["A","B","C"].
			string[] s = new string[keyword.Keywords.Length + 1];
			for (int i = 0; i < keyword.Keywords.Length; i ++)
				s[i] = keyword.Keywords[i];
			s[keyword.Keywords.Length] = Request["new"].Trim();
			FullKeyword fkw = new FullKeyword(s);
			// The combined path is rejected if the content list already knows it. This check can
			// only happen here, because it needs the full path and not just the new element.
			if (ItemListManager.ContentList.IsKeyword(fkw))
			{
				error("指定されたキーワードは既に存在します。追加は行われません。");
				return;
			}
			string skey = Request["sk"].Trim();

			// The section definition is created first; the short name is then set on its raw
			// definition and persisted by Update.
			SectionDef sectionDef = SectionDefManager.AddKeyword(fkw);
			sectionDef.GetRawSectionDef().ShortKeyword = skey;
			sectionDef.Update();

			// Switching the shared keyword to the new one makes the report footer point at the
			// keyword just created.
			keyword = fkw;

			showMesssageSub("キーワード:" + WriteLib.KeywordToHumanReadableString(fkw) + "の新規作成が完了しました。");
		}

		/// <summary>
		/// キーワードに対して、短い名前を割り当てる
		/// </summary>
		private void fillShortKeyword()
		{
			// Visits every keyword known to the content list and assigns a fresh short name only
			// where the stored one is empty. Each assignment is saved at once and adds its own
			// line to the report.
			ArrayList msgList = new ArrayList();
			msgList.Add("短い名前が登録されていない全てのキーワードについて短い名前を割り当てます。");
			FullKeyword[] kwds = ItemListManager.ContentList.GetKeywordList();
			foreach (FullKeyword kwd in kwds)
			{
				// Root and no-keyword entries never receive short names.
				if (kwd.IsRootKeyword() || kwd.IsNoKeyword())
					continue;
				SectionDef sectionDef = SectionDefManager.GetSectionDef(kwd);
				if (sectionDef.ShortKeyword == "")
				{
					sectionDef.GetRawSectionDef().ShortKeyword = ShortKeywordFinder.GetNewShortKeyword();
					sectionDef.Update();
					// Reads the short name back from the definition after Update, so the report
					// shows the stored value.
					msgList.Add( String.Format("キーワード{0}に短い名前{1}を割り当てました。", WriteLib.KeywordToHumanReadableString(kwd), sectionDef.ShortKeyword) ) ;
				}
			}
			msgList.Add("完了しました。");
			showMesssageSub((string[])(msgList.ToArray(typeof(string))));
		}

		/// <summary>
		/// カテゴリのインデックスを再構築する
		/// </summary>
		private void reCreateCategories()
		{
			// Empties the shared category cache and rebuilds it from every content item's full
			// category list. Each item's ID is added to every category in that list.
			ArrayList msgList = new ArrayList();
			msgList.Add("カテゴリのインデクスを全て破棄して再作成します。");
			CategoryManager.OnlyOneCache.Clear();
			// Used only as a set of the categories touched, so that each one is written once at
			// the end instead of once per item.
			Dictionary<Category, object> keys = new Dictionary<Category, object>();
			foreach (ItemID id in ItemListManager.ContentList.GetItemIDs())
			{
				Item item = ItemListManager.ContentList.GetItem(id);
				ArrayList cat = item.GetCategoryNames();
				ArrayList catFull = WriteLib.CreateCategoryFullList(item, cat);
				foreach (String s in catFull)
				{
					Category c = CategoryManager.OnlyOneCache.GetCategory(s);
					c.Add(item.ItemID.ID);
					if (! keys.ContainsKey(c))
						keys.Add(c, null);
				}
				// The item's stored category names are rewritten and saved only when the full list
				// has more entries than the stored one.
				if (cat.Count < catFull.Count)
				{
					item.SetCategoryNames(catFull);
					item.Update();
				}
			}
			// Persists every category collected above, after all items have been added.
			foreach (Category c in keys.Keys)
				c.Update();
			msgList.Add("完了しました。");
			showMesssageSub((string[])(msgList.ToArray(typeof(string))));
		}

		/// <summary>
		/// マガジンページのキーワード削除時の共通チェックを行う
		/// </summary>
		/// <param name="keyword">確認対象キーワード</param>
		/// <param name="block">メッセージ出力ブロック</param>
		/// <returns>削除可能なら真</returns>
		private bool deleteKeywordCheckSub(FullKeyword keyword, NhBlock block)
		{
			// Runs three checks in order and stops at the first one that fails: the root keyword,
			// a keyword with child keywords, and a keyword that still has items, drafts included.
			// Reasons go into the given block. It returns true only when all three checks pass.
			// Both the confirm step and the delete step call it, so the state is checked again at
			// execution time.
			if (keyword.IsRootKeyword())
			{
				block.WritePText("このキーワードは削除できません。");
				block.WritePText( "最上位キーワードは削除できません。");
				return false;
			}
			if (! ItemListManager.ContentList.IsTerminalKeyword(keyword))
			{
				block.WritePText("このキーワードは削除できません。");
				block.WritePText( "子キーワードを持つキーワードは削除できません。");
				block.WritePText( "たとえば、▲→A→Bというキーワードがあるとき、Aを削除するには、先にBを削除する必要があります。");
				return false;
			}
			if (! GeneralContentsHandler.IsNoItemKeyword(keyword))
			{
				block.WritePText("このキーワードは削除できません。");
				block.WritePText( "コンテンツが含まれるキーワードを削除することはできません。");
				block.WritePText( "コンテンツには、作成中のドラフトコンテンツを含みます。");
				block.WritePText( "このキーワードを削除するには、先にこのキーワードに属するコンテンツを削除して下さい。");
				return false;
			}
			return true;
		}

		/// <summary>
		/// キーワード削除の確認に入る
		/// </summary>
		private void deleteKeywordConfirm()
		{
			// If the checks pass, it writes a link to fn "delkw" for the same keyword. If they
			// fail, only the reasons and the footer are written.
			myName = "キーワード削除確認";
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, keyword))
			{
				doc.B.WriteHxText(1, myName);
				if (deleteKeywordCheckSub(keyword, doc.B))
				{
					doc.B.WritePText( "キーワードを削除しようとしています。");
					doc.B.WritePText( "本当に削除する場合は、下記の「本当に削除する」のリンクをクリックしてください。");
					doc.B.WritePText( "削除しない場合は他のページへ移動してください。");
					using (NhP p = doc.B.CreateP())
					{
						p.WriteText("[");
						using (NhA a = p.CreateA())
						{
							WriteLib.WriteHrefAttr(a, keyword, ItemID.NoItem, "AdminFn.aspx", "delkw");
							a.WriteText("本当に削除する");
						}
						p.WriteText("]");
					}
					using (NhP p = doc.B.CreateP())
					{
						p.WriteText("削除対象のキーワード: ");
						p.WriteText(WriteLib.KeywordToHumanReadableString(keyword));
					}
				}
				WriteLib.WriteHorizontalLine(doc.B);
				WriteLib.WriteAdminFooter(doc.B, keyword);
			}
		}

		/// <summary>
		/// キーワードを削除する機能に入る
		/// </summary>
		private void deleteKeyword()
		{
			myName = "キーワード削除実行";
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, keyword))
			{
				doc.B.WriteHxText(1, myName);
				if (deleteKeywordCheckSub(keyword, doc.B))
				{
					// Removes the keyword from the access ranking, the section definitions, the
					// content indexes and the short-name table, in that order.
					KeywordAccessRanking.RemoveKeyword(keyword);
					// まず、ディレクトリ情報を消す
					SectionDefManager.RemoveByKeyword(keyword);
					// インデックスを消す
					ItemListManager.ContentList.RemoveKeywordFromIndexes(keyword);
					// 短いキーワード情報を消す
					ShortKeywordFinder.RemoveByKeyword(keyword);
					doc.B.WritePText("キーワードは削除されました。");
					using (NhP p = doc.B.CreateP())
					{
						p.WriteText("削除されたキーワード: ");
						p.WriteText(WriteLib.KeywordToHumanReadableString(keyword));
					}
				}
				WriteLib.WriteHorizontalLine(doc.B);
				// The footer uses NoKeyword because the current keyword no longer exists after a
				// successful deletion.
				WriteLib.WriteAdminFooter(doc.B, FullKeyword.NoKeyword);
			}
		}

		/// <summary>
		/// コンテンツ削除機能の確認画面に入る
		/// </summary>
		private void deleteContentConfirm()
		{
			// Requires an ID in the request that resolves to a real item. A dummy item means no
			// match, and only an error is shown. The page is titled under the item's own keyword.
			myName = "コンテンツ削除確認";
			if (itemID.IsNoItem())
			{
				error("IDが指定されていません。処理は行われません。");
				return;
			}
			Item item = GeneralContentsHandler.GetItem(itemID);
			if (item.IsDummyItem())
			{
				error("指定IDに該当するコンテンツはありません。処理は行われません。");
				return;
			}
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, item.Keyword))
			{
				doc.B.WriteHxText(1, myName);
				doc.B.WritePText("コンテンツを削除しようとしています。");
				doc.B.WritePText("本当に削除する場合は、下記の「本当に削除する」のリンクをクリックしてください。");
				doc.B.WritePText("削除しない場合は他のページへ移動してください。");
				using (NhP p = doc.B.CreateP())
					p.WriteAText("AdminFn.aspx?fn=delcont&id=" + itemID.ID, "本当に削除する");
				doc.B.WriteHxText(2, "削除対象のコンテンツ");
				using (NhP p = doc.B.CreateP())
				{
					p.WriteText("キーワード: ");
					p.WriteText(WriteLib.KeywordToHumanReadableString(item.Keyword));
				}
				using (NhP p = doc.B.CreateP())
				{
					p.WriteText("日付: ");
					// Drafts show the timestamp held by DraftManager; published items show
					// item.Date.
					if (itemID.IsDraftItemID())
						p.WriteText( DraftManager.GetItemTimeStamp(itemID).ToString(dateTimeFormatForHuman));
					else
						p.WriteText(item.Date.ToString(dateTimeFormatForHuman));
				}
				using (NhP p = doc.B.CreateP())
				{
					p.WriteText("タイトル: ");
					p.WriteText(item.SubjectFull);
				}
				using (NhP p = doc.B.CreateP())
				{
					p.WriteText("ダイジェスト: ");
					p.WriteText(item.GetDigestText());
				}
				WriteLib.WriteHorizontalLine(doc.B);
				WriteLib.WriteAdminFooter(doc.B, item.Keyword);
			}
		}

		/// <summary>
		/// コンテンツを削除する機能に入る
		/// </summary>
		private void deleteContent()
		{
			myName = "コンテンツ削除実行";
			if (itemID.IsNoItem())
			{
				error("IDが指定されていません。処理は行われません。");
				return;
			}
			Item item = GeneralContentsHandler.GetItem(itemID);
			if (item.IsDummyItem())
			{
				error("指定IDに該当するコンテンツはありません。処理は行われません。");
				return;
			}
			// A draft is removed only from DraftManager. A published item is first removed from
			// each of its categories, with each category saved, and then removed from the content
			// list.
			if (itemID.IsDraftItemID())
				DraftManager.Remove(itemID);
			else
			{
				foreach (string cat in item.GetCategoryNames())
				{
					CategoryManager.OnlyOneCache.GetCategory(cat).Remove(itemID.ID);
					CategoryManager.OnlyOneCache.GetCategory(cat).Update();
				}
				ItemListManager.ContentList.Remove(itemID);
			}
			// Clears the shared ID after deletion. The footer below uses keyword, which Page_Load
			// took from the item before it was deleted.
			itemID = ItemID.NoItem;
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, keyword))
			{
				doc.B.WriteHxText(1, myName);
				doc.B.WritePText("コンテンツの削除は完了しました。");
				WriteLib.WriteHorizontalLine(doc.B);
				WriteLib.WriteAdminFooter(doc.B, keyword);
			}
		}

		/// <summary>
		/// マスターIDの説明を書き出す
		/// </summary>
		/// <param name="block">ブロック</param>
		private void writeMasterIDInfo(NhBlock block)
		{
			// Shows the requested new master ID as received, followed by the fixed notes about
			// master authentication and re-logon.
			using (NhP p = block.CreateP())
			{
				p.WriteText("新しいのマスターID: ");
				p.WriteText(Request["new"]);
			}
			block.WriteHxText(2, "ご注意 (必ずお読み下さい)");
			block.WritePText("　マスターIDは、マスター権限の認証の対象となるIDです。一般の書き込み用のIDとは異なるものです。");
			block.WritePText("　認証可能なIDの中から、1つのID名を指定してください。");
			block.WritePText("　マスターIDを存在しないIDに変更することができます。その場合、マスターIDで認証することが不可能になります。変更は慎重に行ってください。誤ったIDを設定した場合の回復の手順は、readme.txtを参照してください。");
			block.WritePText("　マスターIDの変更に成功すると、認証情報が無効になり、再度ログオンが要求されます。これは正常な動作ですので、新しいIDでログオンし直してください。");
		}

		/// <summary>
		/// マスターID変更の確認を行う
		/// </summary>
		private void changeMasterIDConfirm()
		{
			myName = "マスターID変更確認";
			// Requires master permission in addition to the per-keyword check in Page_Load, and
			// this check comes before any input validation.
			Authorization.ConfirmMasterAccessPermission(User.Identity.Name);
			if (Request["new"] == null || Request["new"].Trim().Length == 0)
			{
				error("新しいマスターIDが指定されていません。変更は行われません。");
				return;
			}
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, FullKeyword.NoKeyword))
			{
				doc.B.WriteHxText(1, myName);
				doc.B.WritePText("マスターIDを変更しようとしています。");
				doc.B.WritePText("本当に変更する場合は、下記の「本当に変更する」のリンクをクリックしてください。");
				doc.B.WritePText("変更しない場合は他のページへ移動してください。");
				using (NhP p = doc.B.CreateP())
				{
					// The new ID is URL-encoded so that it survives as a query value in the link
					// to fn "changemasterid".
					StringBuilder sb = new StringBuilder();
					sb.Append("AdminFn.aspx");
					sb.Append("?fn=changemasterid&new=");
					sb.Append(Server.UrlEncode(Request["new"]));
					p.WriteText("[");
					p.WriteAText(sb.ToString(), "本当に変更する");
					p.WriteText("]");
				}
				using (NhP p = doc.B.CreateP())
				{
					p.WriteText("現在のマスターID: ");
					// Shows the ID stored now, so it can be compared with the requested one.
					p.WriteText(AuthMasterFile.ID);
				}
				writeMasterIDInfo(doc.B);
				WriteLib.WriteHorizontalLine(doc.B);
				WriteLib.WriteAdminFooter(doc.B, FullKeyword.NoKeyword);
			}
		}

		/// <summary>
		/// マスターIDを変更し、再認証を求めるためサインアウトする
		/// </summary>
		private void changeMasterID()
		{
			myName = "マスターID変更";
			Authorization.ConfirmMasterAccessPermission(User.Identity.Name);
			if (Request["new"] == null || Request["new"].Trim().Length == 0)
			{
				error("新しいマスターIDが指定されていません。変更は行われません。");
				return;
			}
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, FullKeyword.NoKeyword))
			{
				doc.B.WriteHxText(1, myName);
				// Stores the trimmed ID and persists it before the confirmation text is written.
				AuthMasterFile.ID = Request["new"].Trim();
				AuthMasterFile.Update();
				doc.B.WritePText("マスターIDを変更しました。");
				writeMasterIDInfo(doc.B);
				WriteLib.WriteHorizontalLine(doc.B);
				WriteLib.WriteAdminFooter(doc.B, FullKeyword.NoKeyword);
			}
			// Forms sign-out clears the authentication ticket after the page body has been
			// written. The next request then requires logging on again, as the notes on the page
			// explain.
			FormsAuthentication.SignOut();
		}

		/// <summary>
		/// 一般ライターIDを追加する
		/// </summary>
		private void addGeneralID()
		{
			myName = "一般ライターIDの追加";
			// This step needs master permission as well as non-blank "new" text.
			Authorization.ConfirmMasterAccessPermission(User.Identity.Name);
			if (Request["new"] == null || Request["new"].Trim().Length == 0)
			{
				error("新しい一般ライターIDが指定されていません。指定は行われません。");
				return;
			}
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, keyword))
			{
				doc.B.WriteHxText(1, myName);
				// Adds the trimmed ID to the general authorization list of the current keyword's
				// section definition and persists it.
				SectionDef sectionDef = SectionDefManager.GetSectionDef(keyword);
				sectionDef.GetRawSectionDef().GeneralAuthrizationIDs.Add(Request["new"].Trim());
				sectionDef.Update();
				doc.B.WritePText("一般ライターIDを追加しました。");
				doc.B.WritePText( "追加されたID:");
				doc.B.WritePText(Request["new"].Trim());
				WriteLib.WriteHorizontalLine(doc.B);
				WriteLib.WriteAdminFooter(doc.B, keyword);
			}
		}

		/// <summary>
		/// 一般ライターID削除の確認に入る
		/// </summary>
		private void deleteGeneralIDConfirm()
		{
			myName = "一般ライターID削除確認";
			// Both the confirm step and the delete step require master permission, a non-blank
			// "generalid", and that ID being present in the current keyword's list.
			SectionDef sectionDef = SectionDefManager.GetSectionDef(keyword);
			Authorization.ConfirmMasterAccessPermission(User.Identity.Name);
			if (Request["generalid"] == null || Request["generalid"].Trim().Length == 0)
			{
				error("削除する一般ライターIDが指定されていません。削除は行われません。");
				return;
			}
			if (! sectionDef.GetRawSectionDef().GeneralAuthrizationIDs.Contains(Request["generalid"].Trim()))
			{
				error("指定された一般ライターIDが見つかりません。削除は行われません。");
				return;
			}
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, keyword))
			{
				doc.B.WriteHxText(1, myName);
				doc.B.WritePText("一般ライターIDを削除しようとしています。");
				doc.B.WritePText("本当に削除する場合は、下記の「本当に削除する」のリンクをクリックしてください。");
				doc.B.WritePText("削除しない場合は他のページへ移動してください。");
				using (NhP p = doc.B.CreateP())
				{
					p.WriteText("[");
					using (NhA a = p.CreateA())
					{
						// The extra name/value pair carries the trimmed "generalid" into the link
						// to fn "delgeneralid".
						WriteLib.WriteHrefAttr(a, keyword, ItemID.NoItem, "AdminFn.aspx", "delgeneralid", "generalid", Request["generalid"].Trim());
						a.WriteText("本当に削除する");
					}
					p.WriteText("]");
				}
				using (NhP p = doc.B.CreateP())
				{
					p.WriteText("削除対象の一般ライターID: ");
					p.WriteText(Request["generalid"].Trim());
				}
				WriteLib.WriteHorizontalLine(doc.B);
				WriteLib.WriteAdminFooter(doc.B, keyword);
			}
		}

		/// <summary>
		/// 一般ライターIDを削除する機能に入る
		/// </summary>
		private void deleteGeneralID()
		{
			myName = "一般ライターID削除実行";
			SectionDef sectionDef = SectionDefManager.GetSectionDef(keyword);
			Authorization.ConfirmMasterAccessPermission(User.Identity.Name);
			if (Request["generalid"] == null || Request["generalid"].Trim().Length == 0)
			{
				error("削除する一般ライターIDが指定されていません。削除は行われません。");
				return;
			}
			if (! sectionDef.GetRawSectionDef().GeneralAuthrizationIDs.Contains(Request["generalid"].Trim()))
			{
				error("指定された一般ライターIDが見つかりません。削除は行われません。");
				return;
			}
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, keyword))
			{
				doc.B.WriteHxText(1, myName);
				// Removes the trimmed ID from the list and persists the section definition.
				sectionDef.GetRawSectionDef().GeneralAuthrizationIDs.Remove(Request["generalid"].Trim());
				sectionDef.Update();
				doc.B.WritePText("一般ライターIDが削除されました。");
				using (NhP p = doc.B.CreateP())
				{
					p.WriteText("削除された一般ライターID: ");
					p.WriteText(Request["generalid"].Trim());
				}
				WriteLib.WriteHorizontalLine(doc.B);
				WriteLib.WriteAdminFooter(doc.B, keyword);
			}
		}

		/// <summary>
		/// TrackBack ping URLを削除する機能の共通サブ
		/// </summary>
		/// <returns>削除対象URL</returns>
		private string getTrackBackUrlToDelete()
		{
			// Throws errorPageException instead of returning on bad input, so the caller stops and
			// Page_Load shows the message. The URL must be non-blank and must appear among the
			// current item's pending TrackBack URLs.
			if (Request["url"] == null || Request["url"].Trim().Length == 0)
				throw new errorPageException("削除するTrackBack ping URLが指定されていません。削除は行われません。");
			string url = Request["url"].Trim();
			Item item = GeneralContentsHandler.GetItem(itemID);
			if (! item.GetPendingTrackBackUrls().Contains(url))
				throw new errorPageException("指定されたTrackBack ping URLが見つかりません。削除は行われません。");
			return url;
		}

		/// <summary>
		///  コンテンツからTrackBack ping URLを削除する機能の確認画面に入る
		/// </summary>
		private void deleteTrackBackRequestConfirm()
		{
			myName = "TrackBack ping URL削除確認";
			// Offers two paths: delete the pending URL, or go back to the TrackBack sending
			// procedure for the same item and leave the URL pending.
			Item item = GeneralContentsHandler.GetItem(itemID);
			string url = getTrackBackUrlToDelete();
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, item.Keyword))
			{
				doc.B.WriteHxText(1, myName);
				doc.B.WritePText("削除するURL: " + url);
				doc.B.WritePText("本当に削除する場合は、以下の[本当に削除する]をクリックして下さい。");
				doc.B.WritePText("削除しない場合は、以下の[削除しないでTrackBack ping送信を続ける]をクリックして下さい。これを選択した場合、このURLは、「過去に送信エラーでペンディング指定されたトラックバック一覧」に残されます。");
				using (NhP p = doc.B.CreateP())
				{
					p.WriteText("[");
					// HttpUtility.UrlEncode keeps characters such as & and = in the URL from
					// breaking the link's query string.
					p.WriteAText("AdminFn.aspx?fn=deltbreq&id=" + item.ItemID + "&url=" + HttpUtility.UrlEncode(url), "本当に削除する");
					p.WriteText("][");
					p.WriteAText(WriteLib.BuildUrlToSendingTrackBackProcedure(TrackBackProcedure.TrackBackSendWebProcItem, item.ItemID), "削除しないでTrackBack ping送信を続ける");
					p.WriteText("]");
				}
				doc.B.WritePText(deletingTrackBackUrlWarnText);
			}
		}

		/// <summary>
		/// コンテンツからTrackBack ping URLを削除する機能に入る
		/// </summary>
		private void deleteTrackBackRequest()
		{
			myName = "TrackBack ping URL削除実行";
			Item item = GeneralContentsHandler.GetItem(itemID);
			string url = getTrackBackUrlToDelete();
			// Locking the item instance makes removal and Update run under one lock, shared with
			// any other code in this process that locks the same object.
			lock (item)
			{
				item.RemovePendingTrackBackUrl(url);
				item.Update();
			}
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, item.Keyword))
			{
				doc.B.WriteHxText(1, myName);
				doc.B.WritePText("TrackBack ping URLは正常に削除されました。。");
				doc.B.WritePText("削除されたURL: " + url);
				doc.B.WritePText("下記の[TrackBack ping送信を続ける]をクリックして作業を続けて下さい。");
				using (NhP p = doc.B.CreateP())
				{
					p.WriteText("[");
					p.WriteAText(WriteLib.BuildUrlToSendingTrackBackProcedure(TrackBackProcedure.TrackBackSendWebProcItem, item.ItemID), "TrackBack ping送信を続ける");
					p.WriteText("]");
				}
				doc.B.WritePText(deletingTrackBackUrlWarnText);
			}
		}

		/// <summary>
		/// TableのTh要素にテキストを書き出す
		/// </summary>
		/// <param name="tr">親Tr</param>
		/// <param name="text">テキスト</param>
		private void writeThText(NhTr tr, string text)
		{
			using (NhThInline th = tr.CreateThInline())
				th.WriteText(text);
		}

		/// <summary>
		/// TableのTd要素にテキストを書き出す
		/// </summary>
		/// <param name="tr">親Tr</param>
		/// <param name="text">テキスト</param>
		private void writeTdText(NhTr tr, string text)
		{
			using (NhTdInline td = tr.CreateTdInline())
				td.WriteText(text);
		}

		/// <summary>
		/// 受信トラックバックを一覧表示にかかる
		/// </summary>
		private void trackBackList()
		{
			// Lists the item's received TrackBacks in a GET form. Each row has a checkbox, and the
			// form submits to the received-TrackBack confirm step.
			myName = "受信トラックバック一覧";
			Item item = GeneralContentsHandler.GetItem(itemID);
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, item.Keyword))
			{
				doc.B.WriteHxText(1, myName);
				doc.B.WriteHxText(2, "対象コンテンツ");
				doc.B.WritePText("キーワード: " + WriteLib.KeywordToHumanReadableString(item.Keyword));
				doc.B.WritePText("日付: " + item.Date.ToString(dateTimeFormatForHuman));
				doc.B.WritePText("タイトル: " + item.SubjectFull);
				doc.B.WritePText("ダイジェスト: " + item.GetDigestText());
				using (NhForm form = doc.B.CreateForm("AdminFn.aspx"))
				{
					form.WriteGetMethod();
					form.WriteHxText(2, "受信トラックバック");
					using (NhTable table = form.CreateTable())
					{
						using (NhTr tr = table.CreateTr())
						{
							writeThText(tr, "受信日付");
							writeThText(tr, "タイトル");
							writeThText(tr, "概要");
							writeThText(tr, "URL");
							writeThText(tr, "サイト名");
							writeThText(tr, "IPアドレス");
							writeThText(tr, "削除");
						}
						TrackBackRecord[] records = TrackBackRecordManager.GetRecords(item.ItemID);
						for (int i = 0; i < records.Length; i ++)
						{
							// Walks the records from last to first, so the order is reversed. With
							// three records, i = 0 shows index 2.
							TrackBackRecord r = records[records.Length - i - 1];
							using (NhTr tr = table.CreateTr())
							{
								writeTdText(tr, r.RecievedDateTime.ToString(dateTimeFormatForHuman));
								writeTdText(tr, r.Title);
								writeTdText(tr, r.Excerpt);
								using (NhTdInline td = tr.CreateTdInline())
									td.WriteAText(r.Url, r.Url);
								writeTdText(tr, r.SiteName);
								writeTdText(tr, r.IpAddress.ToString());
								using (NhTdInline td = tr.CreateTdInline())
									using (NhInput input = td.CreateInput())
									{
										input.WriteAttribute("type", "checkbox");
										// The checkbox name is "rtb" followed by the receive time
										// as 14 digits (yyyyMMddHHmmss). A checked box submits as
										// that name with value "on", and getRecievedTrackBackList
										// reads it back. Records received in the same second share
										// one name.
										input.WriteAttribute("id", "rtb" + r.RecievedDateTime.ToString(dateTimeFormatForID));
										input.WriteAttribute("name", "rtb" + r.RecievedDateTime.ToString(dateTimeFormatForID));
									}
							}
						}
					}
					// The hidden fields "id" and "fn" make a submission arrive as fn
					// "deltbrcvconf" for this item.
					using (NhP p = form.CreateP())
					{
						using (NhInput input = p.CreateInput())
						{
							input.WriteAttribute("type", "hidden");
							input.WriteAttribute("id", "id");
							input.WriteAttribute("name", "id");
							input.WriteAttribute("value", item.ItemID.ID);
						}
						using (NhInput input = p.CreateInput())
						{
							input.WriteAttribute("type", "hidden");
							input.WriteAttribute("id", "fn");
							input.WriteAttribute("name", "fn");
							input.WriteAttribute("value", "deltbrcvconf");
						}
						using (NhInput input = p.CreateInput())
						{
							input.WriteAttribute("type", "submit");
							input.WriteAttribute("id", "ButtonSubmit");
							input.WriteAttribute("name", "ButtonSubmit");
							input.WriteAttribute("value", "チェックした受信トラックバックを削除する");
						}
					}
				}
				WriteLib.WriteHorizontalLine(doc.B);
				WriteLib.WriteAdminFooter(doc.B, keyword);
			}
		}

		/// <summary>
		/// 要求されてきた受信トラックバックの情報リストを返す
		/// </summary>
		/// <param name="request">変数要求</param>
		/// <param name="trackBackRecords">実際の受信トラックバック情報配列</param>
		/// <returns></returns>
		private ArrayList getRecievedTrackBackList(HttpRequest request, TrackBackRecord[] trackBackRecords)
		{
			// Reads only the query string, which matches the GET form. For each key starting with
			// "rtb", it parses the rest with the ID format and skips keys that do not parse. The
			// date is added once for every record with exactly that receive time, so an unknown
			// time adds nothing and two records in the same second add the date twice. The result
			// holds DateTime values, not records.
			ArrayList dates = new ArrayList();
			foreach (string key in request.QueryString.Keys)
			{
				if (key.StartsWith("rtb"))
				{
					DateTime d;
					try
					{
						d = DateTime.ParseExact(key.Substring(3), dateTimeFormatForID, null);
					}
					catch (FormatException)
					{
						continue;
					}
					foreach (TrackBackRecord r in trackBackRecords)
						if (r.RecievedDateTime == d)
							dates.Add(d);
				}
			}
			return dates;
		}

		/// <summary>
		/// 受信トラックバックの一覧を書き出す
		/// </summary>
		/// <param name="block">ブロック</param>
		/// <param name="list">受信トラックバック情報リスト</param>
		/// <param name="trackBackRecords">実際の受信トラックバック情報配列</param>
		/// <param name="doRemove">真なら削除も行う</param>
		private void writeRecievedTrackBackList(NhBlock block, ArrayList list, TrackBackRecord[] trackBackRecords, bool doRemove)
		{
			// For each requested date, it writes every record with that receive time. When
			// doRemove is set, it also removes that record for the shared itemID. The records
			// array was taken before any removal, so removals do not change what is listed.
			foreach (DateTime d in list)
			{
				foreach (TrackBackRecord r in trackBackRecords)
				{
					if (r.RecievedDateTime == d) // 指定者発見
					{
						block.WriteHxText(3, r.Title);
						block.WritePText("受信日付: " + r.RecievedDateTime.ToString(dateTimeFormatForHuman));
						block.WritePText("サイト名: " + r.SiteName);
						block.WritePText("概要: " + r.Excerpt);
						if (doRemove)
						{
							TrackBackRecordManager.RemoveRecord(itemID, d);
							block.WritePText("結果: 削除されました");
						}
					}
				}
			}
		}

		/// <summary>
		/// 受信トラックバックを削除する機能の確認画面に入る
		/// </summary>
		private void deleteTrackBackRecievedConfirm()
		{
			myName = "受信トラックバック削除確認";
			Item item = GeneralContentsHandler.GetItem(itemID);
			TrackBackRecord[] trackBackRecords = TrackBackRecordManager.GetRecords(item.ItemID);
			ArrayList list = getRecievedTrackBackList(Request, trackBackRecords);
			// An empty list, whether nothing was checked or nothing matched, ends with an error
			// and no link.
			if (list.Count == 0)
			{
				error("削除指定された有効な受信トラックバックが1つも見つかりません。");
				return;
			}
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, item.Keyword))
			{
				doc.B.WriteHxText(1, myName);
				doc.B.WritePText("受信トラックバックを削除しようとしています。");
				doc.B.WritePText("本当に削除する場合は、下記の「本当に削除する」のリンクをクリックしてください。");
				doc.B.WritePText("削除しない場合は他のページへ移動してください。");
				doc.B.WritePText("削除した受信トラックバックは戻りません。十分に注意して操作して下さい。");
				using (NhP p = doc.B.CreateP())
				{
					// Rebuilds the same "rtb…=on" keys that the form submits, so the execute step
					// parses the link exactly like a form submission.
					StringBuilder sb = new StringBuilder();
					p.WriteText("[");
					using (NhA a = p.CreateA())
					{
						sb.Append("AdminFn.aspx");
						sb.Append("?fn=deltbrcv&id=");
						sb.Append(item.ItemID);
						foreach (DateTime d in list)
						{
							sb.Append("&rtb");
							sb.Append(d.ToString(dateTimeFormatForID));
							sb.Append("=on");
						}
						a.WriteAttribute("href", sb.ToString());
						a.WriteText("本当に削除する");
					}
					p.WriteText("]");
				}
				doc.B.WriteHxText(2, "削除対象の受信トラックバック");
				// With doRemove false the list is only displayed.
				writeRecievedTrackBackList(doc.B, list, trackBackRecords, false);
				WriteLib.WriteHorizontalLine(doc.B);
				WriteLib.WriteAdminFooter(doc.B, keyword);
			}
		}

		/// <summary>
		/// 受信トラックバックを削除する機能に入る
		/// </summary>
		private void deleteTrackBackRecieved()
		{
			myName = "受信トラックバックの削除";
			Item item = GeneralContentsHandler.GetItem(itemID);
			TrackBackRecord[] trackBackRecords = TrackBackRecordManager.GetRecords(item.ItemID);
			ArrayList list = getRecievedTrackBackList(Request, trackBackRecords);
			if (list.Count == 0)
			{
				error("削除指定された有効な受信トラックバックが1つも見つかりません。");
				return;
			}
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, item.Keyword))
			{
				doc.B.WriteHxText(1, myName);
				doc.B.WriteHxText(2, "削除対象の受信トラックバック");
				// The same listing with doRemove true, so each matched record is removed as it is
				// shown.
				writeRecievedTrackBackList(doc.B, list, trackBackRecords, true);
				WriteLib.WriteHorizontalLine(doc.B);
				WriteLib.WriteAdminFooter(doc.B, keyword);
			}
		}

		/// <summary>
		/// TrackBack ping送信の開始を待つ
		/// 本当ならクライアントプルなんかしなくても、最後に必要なまとめページを書き出した後で送信すればいいんだけども、トラックバック送信で若干の時間がかかることがあり、この間Webブラウザがリンクをクリックされたり、ナゼか戻るボタンが押されたりするとTrackBack ping送信に悪さをすることがあったので、そういう無期限待ちモジュールを作っておくことが必要と判断した
		/// もちろんキャッシュ最適化で同じようなことをすればある程度回避できるかもしれないが、browserによっていろいろ設定上の問題がある (IE6, NN4, N7, Moz, Safari)
		/// 結局、IE系の場合、ローカルキャッシュを、常に(?)チェックすると仕様を勘違いするらしい。しかしNN系はそういうわけにはいかない。Safariは未テストなのでよくわからない。
		/// 個別の処理を入れるよりどのwebブラウザにも有効なこの方法を今の所選択
		/// </summary>
		private void trackBackWait()
		{
			// Builds the link to the "tbgo" step for the current item.
			string url = "AdminFn.aspx?fn=tbgo&id=" + itemID;
			// Compared case-insensitively. When the external document root differs from the
			// application path, it redirects to "tbgo" at once and shows no waiting page.
			// Response.Redirect(string) ends the response, so nothing after it runs.
			if (FileLayout.ExternalDocumentRootDirectory.ToLower() != HttpRuntime.AppDomainAppPath.ToLower())
				// サーバーファイルとデータファイルが別場所にあるなんてどうかしてる
				// serverとdataの別ディレクトリの区別があるのとタイミング的な問題からあえて実装しない
				Response.Redirect(url);
			else
			{
				// Parses the ID again from the request, with the same call Page_Load uses.
				itemID = URIQueryParser.ParseID(Request.Params);
				const int delay = 15;
				// The REFRESH header makes the browser load the "tbgo" URL after 15 seconds, while
				// the page tells the user not to navigate.
				Response.AppendHeader("REFRESH", delay.ToString() + "; URL=" + url);
				using (NhQuickDocument doc = new MyOutputDocument(Response.Output, "TrackBack ping送信待ち", FullKeyword.NoKeyword))
				{
					doc.B.WriteHxText(1, "TrackBack ping送信待ち");
					doc.B.WritePText("TrackBack ping送信待ち……");
					using (NhP p = doc.B.CreateP())
					{
						p.WriteClassAttr("error");
						p.WriteText("送信終了までWebブラウザを操作しないでお待ち下さい。Webブラウザの進む、戻るなどのボタンや、お気に入りを操作しないようにお願いいたします。");
					}
					WriteLib.WriteHorizontalLine(doc.B);
				}
			}
		}

		/// <summary>
		/// TrackBack ping送信の開始を許可する
		/// </summary>
		private void trackBackGo()
		{
			// Sends the browser to the sending procedure for the item; this step does no other
			// work.
			itemID = URIQueryParser.ParseID(Request.Params);
			Response.Redirect(WriteLib.BuildUrlToSendingTrackBackProcedure(TrackBackProcedure.TrackBackSendWebProcItem, itemID));
		}

		// ここまで特定の機能スペースのための関数

		/// <summary>
		/// ページロード処理
		/// </summary>
		/// <param name="sender">イベントの送信元</param>
		/// <param name="e">イベントデータ</param>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// GETパラメータのキーワードを得る
			keyword = URIQueryParser.ParseKeyword(Request.Params);
			// The ID is parsed independently of the keyword. When it resolves to a real item, the
			// item's keyword replaces the one from the request.
			itemID = URIQueryParser.ParseID(Request.Params);

			// IDからキーワードを見つけられる場合、上書きする
			// (ドラフトIDの場合はここでハンドリングが行われない)
			Item item = GeneralContentsHandler.GetItem(itemID);
			// A dummy item leaves the keyword from the request unchanged. A keyword the content
			// list does not know becomes the root keyword.
			if (! item.IsDummyItem())
				keyword = item.Keyword;

			// 与えられたものが存在しない場合はRootをキーワードにする
			if (! ItemListManager.ContentList.IsKeyword(keyword))
				keyword = FullKeyword.RootKeyword;

			// Only errorPageException and NotPermittedException are turned into error pages; any
			// other exception leaves Page_Load.
			try
			{
				// "signout" and an empty fn are handled before the access check, so they need no
				// permission on the keyword.
				switch (URIQueryParser.ParseFn(Request.Params))
				{
					case "signout":
						// サインアウトする
						FormsAuthentication.SignOut();
						Response.Redirect("default.modf");
						return; // 処理終了
					case "": // 機能の指定がない場合
						showMesssage();
						return; // 処理終了
				}
				// アクセス権限の確認
				Authorization.ConfirmAccessPermission(User.Identity.Name, keyword);

				// The fn value is parsed again. Every operation below runs only after
				// ConfirmAccessPermission has returned without throwing.
				switch (URIQueryParser.ParseFn(Request.Params))
				{
					case "proc":
						// Hands the request to the procedure framework, which receives the
						// header-append delegate, the output writer and this page.
						WebProcedure.ProcessProcedurePage(
							Request, new AppendHttpResponseHeader(Response.AppendHeader), Response.Output, this);
						break;
					case "delcontconf":
						deleteContentConfirm();
						break;
					case "delcont":
						deleteContent();
						break;
					case "addkw":
						addKeyword();
						break;
					case "fillShortKW":
						fillShortKeyword();
						break;
					case "reCreateCat":
						reCreateCategories();
						break;
					case "delkwconf":
						deleteKeywordConfirm();
						break;
					case "delkw":
						deleteKeyword();
						break;
					case "changemasteridconf":
						changeMasterIDConfirm();
						break;
					case "changemasterid":
						changeMasterID();
						break;
					case "addgeneralid":
						addGeneralID();
						break;
					case "delgeneralidconf":
						deleteGeneralIDConfirm();
						break;
					case "delgeneralid":
						deleteGeneralID();
						break;
					case "deltbreqconf":
						deleteTrackBackRequestConfirm();
						break;
					case "deltbreq":
						deleteTrackBackRequest();
						break;
					case "tblist":
						trackBackList();
						break;
					case "deltbrcvconf":
						deleteTrackBackRecievedConfirm();
						break;
					case "deltbrcv":
						deleteTrackBackRecieved();
						break;
					case "tbwait":
						trackBackWait();
						break;
					case "tbgo":
						trackBackGo();
						break;
					default:
						// An unknown fn becomes an error report through the catch below.
						throw new errorPageException("未知の機能が指定されました。処理は行われません。");
				}
			}
			catch (errorPageException ex)
			{
				// Shows the message of a validation failure thrown by a handler.
				error(ex.Message);
			}
			catch (NotPermittedException ex)
			{
				// Shows the message of a permission failure from either Authorization check.
				error(ex.Message);
			}
		}

		#region Web フォーム デザイナで生成されたコード
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: この呼び出しは、ASP.NET Web フォーム デザイナで必要です。
			//
			InitializeComponent();
			// InitializeComponent has an empty body, so this override only adds that call before
			// the base page initialization.
			base.OnInit(e);
		}
		
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{    

		}
		#endregion

		/// <summary>
		/// 管理用ページ異常終了の例外
		/// </summary>
		private class errorPageException : ApplicationException
		{
    		/// <summary> コンストラクタ </summary>
			public errorPageException()
			{}

   			/// <summary> コンストラクタ </summary>
			/// <param name="message">Exception.Messageプロパティに格納する文字列</param>
			public errorPageException(string message) : base(message)
			{}

   			/// <summary> オブジェクトをシリアライズするために必要な情報を格納します</summary>
			/// <param name="info">オブジェクトのシリアル化に必要なすべてのデータを格納します。</param>
			/// <param name="context">シリアル化された発生源または宛先に関する情報を格納します。</param>
			protected errorPageException(
				System.Runtime.Serialization.SerializationInfo info,
				System.Runtime.Serialization.StreamingContext context) : base(info, context)
			{}
			
   			/// <summary> コンストラクタ </summary>
 			/// <param name="message">Exception.Messageプロパティに格納する文字列</param>
 			/// <param name="innerException">この例外の原因となったException例外。InnerExceptionプロパティに格納されます。</param>
			public errorPageException(string message, Exception innerException) : base(message, innerException)
			{
			}
		}
	}
}
