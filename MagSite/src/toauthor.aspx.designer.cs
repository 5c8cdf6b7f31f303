using System;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using MagSiteLib;

namespace MagSite {
	public partial class toauthor : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState {
		protected System.Web.UI.WebControls.Label LabelMessage;
		protected System.Web.UI.WebControls.Label LabelAbout;
		protected System.Web.UI.WebControls.Label LabelAuthorName;
		protected System.Web.UI.WebControls.TextBox TextBoxA01;
		protected System.Web.UI.WebControls.TextBox TextBoxA02;
		protected System.Web.UI.WebControls.TextBox TextBoxA03;
		protected System.Web.UI.WebControls.Button ButtonB01;
		protected System.Web.UI.WebControls.TextBox TextBoxID;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;

		protected System.Web.Profile.DefaultProfile Profile {
			get {
				return (System.Web.Profile.DefaultProfile)Context.Profile;
			}
		}

		protected System.Web.HttpApplication ApplicationInstance {
			get {
				return Context.ApplicationInstance;
			}
		}
	}
}
