/*
 * Writes an HTML page for one picture attached to an item, chosen by the ID and number parameters
 * of the request. Page_Load finds the attachment by number, then writes through MyOutputDocument a
 * heading with its name and an img whose source WriteLib builds from the item ID, file name and
 * requested width. It follows these with a back link when one can be found, a size menu, and the
 * section footer.
 */
using System;
using System.Web;
using System.Web.Profile;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using AWebProcedureFramework;

using NestedHtmlWriter;
using MagSiteLib;

namespace MagSite
{
	/// <summary>
	/// 添付ピクチャを表示するページ
	/// </summary>
	public class Pic : System.Web.UI.Page, IRequiresSessionState
	{
		protected DefaultProfile Profile{ get{ return (DefaultProfile)Context.Profile; } }
		protected HttpApplication ApplicationInstance{ get{ return Context.ApplicationInstance; } }
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// ID および、添付ファイル番号を取得
			int pictureNumber =  URIQueryParser.ParseNumber(Request.Params);

			// 画像のファイル名を取得する
			Item item = GeneralContentsHandler.GetItem( URIQueryParser.ParseID( Request.Params ) );
			Item.AttachedFile  attachedFile = null;
			// The first attachment whose Number matches wins; if none does, an
			// ApplicationException naming the number ends the request before any HTML is written.
			foreach(Item.AttachedFile  oneAttachedFile in item.AttachedFiles)
			{
				if( oneAttachedFile.Number == pictureNumber )
				{
					attachedFile = oneAttachedFile;
					break;
				}
			}
			if( attachedFile == null )
			{
				throw new ApplicationException("指定番号["+ pictureNumber.ToString() + "]の添付ファイルが見つかりません。");
			}

			SectionDef  sectionDef = SectionDefManager.GetSectionDef(item.Keyword);

			// html表示
			using( NhQuickDocument  doc = new MyOutputDocument(
					   Response.Output,attachedFile.Name,item.Keyword) )
			{
				// H1
				doc.B.WriteHxText(1,attachedFile.Name);
			
				// 本体
				using( NhP  p = doc.B.CreateP() )
				{
					using( NhImg  img = p.CreateImg() )
					{
						int width = URIQueryParser.ParseWidth(Request.Params);
						// For a picture 640 pixels wide requested at width 640, the URI is built
						// with width 0 instead.
						if( width == attachedFile.PixelSize.Width ) width = 0;			// 「最大」へのリダイレクタドキュメントを回避

						img.WriteClassAttr("attachedPicture");
						img.WriteAttribute("src",
							WriteLib.CreateAttachedFileURI(item.ItemID,attachedFile.FileName,width));
						img.WriteAttribute("alt",attachedFile.Name);
					}
				}

				// 戻るリンク
				using( NhP p = doc.B.CreateP() )
				{
					string  gotoUrl = string.Empty;
					// An explicit ret parameter takes priority; otherwise only normal,
					// about-keyword and common-notice items get a default link back to their
					// Content.modf page, and other items get none.
					if( URIQueryParser.ParseRet(Request.Params).Length > 0 )
					{
						gotoUrl = URIQueryParser.ParseRet(Request.Params);
					}
					else
					{
						if( item.ItemID.IsNormalItemID()
							|| item.ItemID.IsAboutKeywordItemID()
							|| item.ItemID.IsCommonNoticeItemID() )
						{
							gotoUrl = @"Content.modf?id=" + item.ItemID;
						}
					}
					// The link is written only for targets without '/', '<' or ':', so a value
					// such as Content.modf?id=X is linked while a path, a scheme or markup is left
					// out.
					if( gotoUrl != string.Empty && gotoUrl.IndexOf('/') < 0 && gotoUrl.IndexOf('<') < 0 && gotoUrl.IndexOf(':') < 0 )
					{
						p.WriteText("[");
						p.WriteAText(gotoUrl,"戻る");
						p.WriteText("]");
					}
				
					WriteLib.CreatePictureSizeMenuItem(p,item.ItemID,attachedFile,gotoUrl);
				}
			
				// フッタ
				WriteLib.WriteHorizontalLine(doc.B);
				WriteLib.WriteNormalFooter(doc.B,item.Keyword);
			}
		}

		#region Web フォーム デザイナで生成されたコード 
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: この呼び出しは、ASP.NET Web フォーム デザイナで必要です。
			//
			InitializeComponent();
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
	}
}
