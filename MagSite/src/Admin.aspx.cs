/*
 * Renders the admin page for one keyword as HTML. Page_Load checks the user's access to the
 * keyword read from the request, then writes every section into one MyOutputDocument over
 * Response.Output in a fixed order: heading and add-content link, child keywords, draft and
 * published content tables, keyword operations and the new-keyword form. Master users also get ID
 * management, plus special links and the master ID form at the root. The writers share only the
 * document and the keyword. Each action link or GET form targets AdminFn.aspx or AdminWrite.aspx,
 * and on AdminFn.aspx an `fn` value picks the operation.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;


using NestedHtmlWriter;
using MagSiteLib;

namespace MagSite
{
	public partial class Admin : System.Web.UI.Page
	{
		/// <summary>
		/// Writes the bracketed notice that goes before each refusal reason in
		/// writeFunctionsForThisKeyword; the caller adds the reason text to the same paragraph.
		/// </summary>
		private void writeCommonKeywordDeletingWarn(NestedHtmlWriter.NhInline inline)
		{
			inline.WriteText("[このキーワードの削除機能は現在使用できません]");
		}

        //references dynamic values.
        private void writeTopMenu(NhBlock block, FullKeyword keyword)
        {
            // The keyword inside the heading is rendered by WriteLib.WriteKeyword against
            // Admin.aspx for the signed-in user name.
            using (NhHx hx = block.CreateHx(1)) {
                hx.WriteText("【");
                WriteLib.WriteKeyword(hx, keyword, "Admin.aspx", User.Identity.Name);
                hx.WriteText("】の管理ページ");
            }

            using (NhP p = block.CreateP()) {
                p.WriteText("[");
                using (NhA a = p.CreateA()) {
                    WriteLib.WriteHrefAttr(a, keyword, "AdminWrite.aspx");
                    a.WriteText("このキーワードに新しいコンテンツを追加する");
                }
                p.WriteText("]");
            }
        }

		/// <summary>
		/// Sorts the caller's array in place, then writes a heading and a five-column table: date,
		/// title, edit, trackback, delete. Draft rows differ from published ones: their date comes
		/// from DraftManager and their title is plain text instead of a Content.modf link.
		/// </summary>
		private void writeContentsListSub(FullKeyword keyword, NhQuickDocument doc, ItemID[] list, string title)
		{
			// Array.Sort needs ItemID to be comparable; the loop below relies on this ascending
			// order.
			Array.Sort(list);
			SectionDef sec = SectionDefManager.GetSectionDef(keyword);
		
			doc.B.WriteHxText(2, title);
			
			using (NhTable tb = doc.B.CreateTable()) {
				using (NhTr tr = tb.CreateTr()) {
					using (NhThInline th = tr.CreateThInline()) {
						th.WriteText("日付");
					}
					using (NhThInline th = tr.CreateThInline()) {
						th.WriteText("タイトル");
					}
					using (NhThInline th = tr.CreateThInline()) {
						th.WriteText("編集");
					}
					using (NhThInline th = tr.CreateThInline()) {
						th.WriteText("トラックバック");
					}
					using (NhThInline th = tr.CreateThInline()) {
						th.WriteText("削除");
					}
				}

				// Walks the sorted array backwards, so rows come out in descending order: sorted
				// [a, b, c] gives rows c, b, a.
				for (int i = list.Length - 1; i >=0; i--)
				{
					DateTime d = list[i].GetDateOnly();
					
					Item c = GeneralContentsHandler.GetItem(list[i]);
					
					using (NhTr tr = tb.CreateTr()) {
						using (NhTdInline td = tr.CreateTdInline()) {
							// A draft's date comes from DraftManager's timestamp instead of the
							// date in its ID.
							if(list[i].IsDraftItemID()){
                                td.WriteText(DraftManager.GetItemTimeStamp(list[i]).ToString("yyyy年MM月dd日"));
							}else{
                                td.WriteText(d.ToString("yyyy年MM月dd日"));
							}
						}
						using (NhTdInline td = tr.CreateTdInline()) {
							{
                                if (list[i].IsDraftItemID())
								{
                                    // A title that is empty after trimming shows a placeholder, so
                                    // the cell is never blank.
                                    if (c.SubjectFull.Trim().Length == 0)
									{
										td.WriteText("(タイトル未入力)");
									}
									else
									{
                                        td.WriteText(c.SubjectFull);
									}
								} else {
									td.WriteAText("Content.modf?id=" + HttpUtility.UrlEncode(c.ItemID.ToString()),
                                        c.SubjectFull);
								}
							}
						}

						using (NhTdInline td = tr.CreateTdInline()) {
							{
							    // The edit link encodes the list entry itself, while the other
							    // links use the ItemID of the fetched item.
							    td.WriteAText("AdminWrite.aspx?id="+HttpUtility.UrlEncode(list[i].ToString()),
							        "編集");
							}
						}
						using (NhTdInline td = tr.CreateTdInline())
						{
                            // The trackback list link appears only when at least one record
                            // exists; otherwise a "not received" note is shown.
                            if (TrackBackRecordManager.GetRecords(c.ItemID).Length > 0) {
                                td.WriteAText("AdminFn.aspx?fn=tblist&id="+
                                    HttpUtility.UrlEncode(c.ItemID.ToString()),
                                    "リスト"
                                    );
                            } else {
                                td.WriteText("(未受信)");
                            }

						}
						using (NhTdInline td = tr.CreateTdInline()) {
							td.WriteAText("AdminFn.aspx?fn=delcontconf&id=" + HttpUtility.UrlEncode(c.ItemID.ToString()),
								"削除");
						}

					}
				}
			}
		}
	
	
		private void writeDraftContentsList(FullKeyword keyword ,NhQuickDocument doc)
		{
			// HouseKeep runs before the list is read, so the list reflects whatever the
			// housekeeping left.
			DraftManager.HouseKeep();
			ItemID[] list = DraftManager.GetList(keyword);
			// An empty list writes nothing, not even the heading.
			if(list.Length == 0) return;

			writeContentsListSub(keyword, doc, list, "このキーワードの作成中コンテンツ一覧");
		}
	
		private void writeContentsList(FullKeyword keyword ,NhQuickDocument doc)
		{
			ItemID[] list =	ItemListManager.ContentList.GetItemIDs(keyword);
			// Same as the draft list: no published items means no heading and no table.
			if(list.Length == 0) return;

			writeContentsListSub(keyword, doc, list, "このキーワードのコンテンツ一覧");
		}

		private void writeFunctionsForThisKeyword(NhBlock block, FullKeyword keyword)
		{
			block.WriteHxText(2, "このキーワードへの操作");

			using (NhP p1 = block.CreateP()) {
				p1.WriteText("[");
				using (NhA a = p1.CreateA()) {
					WriteLib.WriteHrefAttr(a, keyword, "AdminEditDef.aspx");
					a.WriteText("このキーワードの表示をカスタマイズする");
				}
				p1.WriteText("]");
			}
			using (NhP p2 = block.CreateP()) {
				// Deletion checks run in order: root keyword, then child keywords, then contained
				// items. Only the first failure is reported, and the delete link (fn=delkwconf)
				// appears only when all three pass.
				if (keyword.IsRootKeyword())
				{
                    writeCommonKeywordDeletingWarn(p2);
					p2.WriteText(" 最上位キーワードは削除できません。");
				}
                else if (!ItemListManager.ContentList.IsTerminalKeyword(keyword))
				{
                    writeCommonKeywordDeletingWarn(p2);
					p2.WriteText(" 子キーワードを持つキーワードは削除できません。");
					p2.WriteText("たとえば、▲→A→Bというキーワードがあるとき、Aを削除するには、先にBを削除する必要があります。");
				}
                else if (!GeneralContentsHandler.IsNoItemKeyword(keyword))
				{
                    writeCommonKeywordDeletingWarn(p2);
					p2.WriteText(" コンテンツが含まれるキーワードを削除することはできません。");
                    // Per the message, drafts count as contents here, so a keyword holding only
                    // drafts still blocks deletion.
                    p2.WriteText("コンテンツには、作成中のドラフトコンテンツを含みます。");
					p2.WriteText("このキーワードを削除するには、先にこのキーワードに属するコンテンツを削除して下さい。");
				}
				else
				{
					p2.WriteText("[");
					using (NhA a = p2.CreateA()) {
						WriteLib.WriteHrefAttr(a, keyword, ItemID.NoItem, "AdminFn.aspx", "delkwconf");
						a.WriteText("このキーワードを削除する");
					}
					p2.WriteText("]");
				}

				
			}
		}

		private void writeNewKeywordForm(NhBlock block, FullKeyword keyword)
		{
			// The hidden fields fn=addkw and kw carry the operation and the encoded parent
			// keyword. The user fills `new` with the child name and `sk` with the short name.
			using (NhForm form = block.CreateForm("AdminFn.aspx")) {
				form.WriteGetMethod();
				form.WriteHxText(3, "新しい下位キーワードの追加");

				using (NhP p = form.CreateP()) {
					p.WriteText("新しい下位キーワード");
					using (NhInput input1 = p.CreateInput()) {
						input1.WriteAttribute("type","hidden");
						input1.WriteAttribute("name","fn");
						input1.WriteAttribute("value","addkw");
					}
					using (NhInput input2 = p.CreateInput()) {
						input2.WriteAttribute("type","hidden");
						input2.WriteAttribute("name","kw");
						input2.WriteAttribute("value", keyword.EncodedKeyword);
					}
					using (NhInput input = p.CreateInput()) {
						input.WriteAttribute("type","text");
						input.WriteAttribute("name","new");
						input.WriteAttribute("value","");
					}

					p.WriteBr();
					p.WriteText(" URLで使う短い名前(半角アルファベット推奨)");
					using (NhInput input = p.CreateInput()) {
						input.WriteAttribute("type","text");
						input.WriteAttribute("name","sk");
						// The short-name field is prefilled at render time with a fresh value from
						// ShortKeywordFinder; the user may overwrite it.
						input.WriteAttribute("value",ShortKeywordFinder.GetNewShortKeyword());
					}
					
					using (NhInput input = p.CreateInput()) {
						input.WriteAttribute("type","submit");
						input.WriteAttribute("value","追加実行");
					}
				}
			}
		}

		private void writeSpecialAdmins(NhBlock block, FullKeyword keyword)
		{
			// Writes site-wide maintenance links that carry no keyword; Page_Load calls this only
			// at the root keyword.
			block.WriteHxText(2, "特殊な管理用");
			
			using (NhP p = block.CreateP()) {
				p.WriteText("[");
				p.WriteAText("AdminFn.aspx?fn=fillShortKW", "短い名前が登録されていない全てのキーワードについて短い名前を割り当てる");
				p.WriteText("]");
			}
			using (NhP p = block.CreateP()) {
				p.WriteText("[");
				p.WriteAText("AdminFn.aspx?fn=reCreateCat", "カテゴリのインデクスを全面的に再作成する");
				p.WriteText("]");
			}
		}

		private void writeChangeMasterIDForm(NhBlock block)
		{
			block.WriteHxText(3, "マスターIDの変更");

			using (NhForm form = block.CreateForm("AdminFn.aspx")) {
				form.WriteGetMethod();

				using (NhP p = form.CreateP()) {
					p.WriteText("変更するマスターID");
					using (NhInput input1 = p.CreateInput()) {
						input1.WriteAttribute("type","hidden");
						input1.WriteAttribute("name","fn");
						// The submit only leads to the changemasteridconf step; the new ID is sent
						// in the `new` field.
						input1.WriteAttribute("value","changemasteridconf");
					}
					using (NhInput input = p.CreateInput()) {
						input.WriteAttribute("type","text");
						input.WriteAttribute("name","new");
						input.WriteAttribute("value","");
					}
					using (NhInput input = p.CreateInput()) {
						input.WriteAttribute("type","submit");
						input.WriteAttribute("value","変更実行");
					}
				}
			}

			block.WritePText("　マスターIDは、マスター権限の認証の対象となるIDです。一般の書き込み用のIDとは異なるものです。");
			block.WritePText("　認証可能なIDの中から、1つのID名を指定してください。");
            block.WritePText("　注意! マスターIDを存在しないIDに変更することができます。その場合、マスターIDで認証することが不可能になります。変更は慎重に行ってください。誤ったIDを設定した場合の回復の手順は、readme.txtを参照してください。");
		}

		private void writeGeneralIDTableForUpperKeywords(NhBlock block, FullKeyword keyword)
		{
			// With no keyword there are no ancestors to walk, so nothing is written.
			if (keyword.IsNoKeyword()) return;

			Hashtable h = new Hashtable();

			// 上位キーワードから見て行って、IDリストをマージします。
			FullKeyword k = keyword;
			// Walks from this keyword up through its parents and keeps each ID once, compared
			// case-insensitively. The first keyword where an ID turns up is kept, which is the
			// nearest one. Example: parent A lists "carol" and the root lists "Carol", so h holds
			// carol→A.
			while(!k.IsNoKeyword())
			{
				SectionDef sec = SectionDefManager.GetSectionDef(k);
				foreach(string id in sec.GetRawSectionDef().GeneralAuthrizationIDs)
				{
					bool same = false;
					foreach(string str in h.Keys)
					{
						if (id.ToLower() == str.ToLower())
						{
							same = true;
							break;	
						}
					}
					if (!same)
					{
						// Because of the case-insensitive check above, Add never meets a key it
						// already holds, even when a section lists the same ID twice.
						h.Add(id, k);
					}
				}
				k = k.GetParentKeyword();
			}
			
			// 自らのキーワードで定義している権限を取り除きます。
			foreach(string s in ((Hashtable)h.Clone()).Keys)
			{
				// Only IDs first found at this keyword are dropped. The walk starts at this keyword, so
				// an upper entry that matches one of its IDs in any case was never added and is not
				// shown either.
				if (keyword.CompareTo(h[s]) == 0)
				{
					// Removal works on the live table while the loop enumerates a clone, which
					// avoids changing a collection during its own enumeration.
					h.Remove(s);	
				}
			}

			
			// Rows follow Hashtable enumeration order, which does not match the order of the walk.
			if (h.Count > 0)
			{
				// HTMLを書き出します。
				block.WriteHxText(3, "このキーワードを管理できる一般ライター権限を持つID (上位キーワード)");
				using (NhTable tb = block.CreateTable()) {
					using (NhTr tr = tb.CreateTr()) {
						using (NhThInline th = tr.CreateThInline()) {
							th.WriteText("ID名");
						}
						using (NhThInline th = tr.CreateThInline()) {
							th.WriteText("このIDが登録されているキーワード");
						}
					}
					foreach(string s in h.Keys)
					{
						using (NhTr tr = tb.CreateTr()) {
							using (NhTdInline td = tr.CreateTdInline()) {
								td.WriteText(s);
							}
							using (NhTdInline td = tr.CreateTdInline()) {
								td.WriteText("【");
								WriteLib.WriteKeyword(td, (FullKeyword)h[s], "Admin.aspx", User.Identity.Name);
								td.WriteText("】");
							}
						}
					}
				}
			}
		}

		private void writeGeneralIDTableForThisKeyword(NhBlock block, FullKeyword keyword)
		{
			SectionDef sec = SectionDefManager.GetSectionDef(keyword);
			// Clone returns object, so the cast is needed; the table is built from this copy of
			// the section's ID list.
			ArrayList l = (ArrayList) sec.GetRawSectionDef().GeneralAuthrizationIDs.Clone();
			
			
			if (l.Count > 0)
			{
				// HTMLを書き出します。
				block.WriteHxText(3, "このキーワードを管理できる一般ライター権限を持つID (このキーワード)");
				using (NhTable tb = block.CreateTable()) {

					using (NhTr tr = tb.CreateTr()) {
						using (NhThInline th = tr.CreateThInline()) {
							th.WriteText("ID名");
						}
						using (NhThInline th = tr.CreateThInline()) {
							th.WriteText("削除");
						}
					}
					// Each row's delete link carries the keyword, fn=delgeneralidconf and the ID
					// as generalid.
					foreach(string s in l)
					{
						using (NhTr tr = tb.CreateTr()) {
							using (NhTdInline td = tr.CreateTdInline()) {
								td.WriteText(s);
							}
							using (NhTdInline td = tr.CreateTdInline()) {
								using (NhA a = td.CreateA()) {
									WriteLib.WriteHrefAttr(a, keyword, ItemID.NoItem, "AdminFn.aspx", "delgeneralidconf", "generalid", s);
									a.WriteText("削除");
								}
							}
						}
					}
				}
			}
		}
	
		private void writeAddGeneralIDForm(NhBlock block, FullKeyword keyword)
		{
			block.WriteHxText(3, "一般ライターIDの追加");
			block.WritePText("　このキーワードとその下位キーワードを管理できる一般ライターIDを追加します。");

			using (NhForm form = block.CreateForm("AdminFn.aspx")) {
				// Sends fn=addgeneralid, the encoded keyword as kw and the typed ID as `new`.
				form.WriteGetMethod();

				using (NhP p = form.CreateP()) {
					p.WriteText("追加する一般ライターID");
					using (NhInput input1 = p.CreateInput()) {
						input1.WriteAttribute("type","hidden");
						input1.WriteAttribute("name","fn");
						input1.WriteAttribute("value","addgeneralid");
					}
					using (NhInput input2 = p.CreateInput()) {
						input2.WriteAttribute("type","hidden");
						input2.WriteAttribute("name","kw");
						input2.WriteAttribute("value", keyword.EncodedKeyword);
					}
					using (NhInput input3 = p.CreateInput()) {
						input3.WriteAttribute("type","text");
						input3.WriteAttribute("name","new");
						input3.WriteAttribute("value","");
					}
					using (NhInput input = p.CreateInput()) {
						input.WriteAttribute("type","submit");
						input.WriteAttribute("value","追加実行");
					}
				}
			}

			block.WritePText("　一般ライターIDは、一般ライター権限の認証の対象となるIDです。通常のコンテンツ書き込み用のIDです。");
			block.WritePText("　認証可能なIDの中から、1つのID名を指定してください。");
			block.WritePText("　注意! 存在しないIDを一般ライターIDとして追加することができます。存在しないIDを追加した場合、そのIDで使用することはできません。");
		}
		
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// The access check runs before any output is written, using the same keyword that is
			// parsed again on the next lines.
			Authorization.ConfirmAccessPermission(User.Identity.Name, URIQueryParser.ParseKeyword(Request.Params));

			// The sitemap URI passed here is built from the current request URL.
			SiteMapLib.ConfirmRobotsTxtFile(WriteLib.CreateMyUri(Request.Url, "SiteMap.aspx", ""));


			FullKeyword keyword = URIQueryParser.ParseKeyword(Request.Params);
			SectionDef sec = SectionDefManager.GetSectionDef(keyword);
			
			string title = WriteLib.KeywordToHumanReadableString(keyword) + "管理ページ";
			// All section writers run inside this using block, so the document is disposed after
			// the footer is written.
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, title, keyword)) {
				writeTopMenu(doc.B, keyword);
			
				WriteLib.WriteChildKeywordsList(keyword, doc, "このキーワードの下位キーワード", "Admin.aspx", User.Identity.Name);
			
				writeDraftContentsList(keyword, doc);
			
				writeContentsList(keyword, doc);
			
				writeFunctionsForThisKeyword(doc.B, keyword);

				writeNewKeywordForm(doc.B, keyword);

				// Master-only tools; ordinary writers see just the sections above and the footer.
				if (Authorization.HasMasterAccessPermission(User.Identity.Name))
				{
					WriteLib.WriteHorizontalLine(doc.B);
					doc.B.WriteHxText(2, "マスターID権限の管理機能");

					// Site-wide maintenance and the master ID change are offered only at the root
					// keyword.
					if (keyword.IsRootKeyword())
					{
						writeSpecialAdmins(doc.B, keyword);
						writeChangeMasterIDForm(doc.B);
					}
					
					writeGeneralIDTableForUpperKeywords(doc.B, keyword);

					writeGeneralIDTableForThisKeyword(doc.B, keyword);

					writeAddGeneralIDForm(doc.B, keyword);
				}

				WriteLib.WriteHorizontalLine(doc.B);
				WriteLib.WriteAdminFooter(doc.B, keyword);

			
			}


		}

		protected override void OnInit(EventArgs e)
		{
			// InitializeComponent is empty, so this only forwards to the base OnInit.
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
		}
	}
}
