/*
 * Hands every request straight to ModulaFRedirector.Redirect from Page_Load, passing the response
 * and request, so the outcome of each request is decided there; the page keeps no state and its
 * designer hook wires no handlers.
 */
using System;
using System.Web;
using System.Web.Profile;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using MagSiteLib;

namespace MagSite
{
	/// <summary>
	/// リダイレクタ。
	/// </summary>
	public class List : System.Web.UI.Page, IRequiresSessionState
	{
		protected DefaultProfile Profile{ get{ return (DefaultProfile)Context.Profile; } }
		protected HttpApplication ApplicationInstance{ get{ return Context.ApplicationInstance; } }
		protected void Page_Load(object sender, System.EventArgs e)
		{
			ModulaFRedirector.Redirect(Response,Request);
		}

		#region Web フォーム デザイナで生成されたコード 
		/// <summary>
		/// InitializeComponent is empty here, so only base.OnInit does work.
		/// </summary>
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
