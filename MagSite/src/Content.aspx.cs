/*
 * Serves no page content of its own: on load it hands the response and request to
 * ModulaFRedirector.Redirect, which decides where the visitor goes. Init only calls the empty
 * designer hook.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;


using MagSiteLib;

namespace MagSite
{
	/// <summary>
	/// Summary description for Content.
	/// </summary>
    public partial class Content : System.Web.UI.Page
    {

        protected void Page_Load(object sender, System.EventArgs e)
        {
            ModulaFRedirector.Redirect(this.Response, Request);
        }

        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
        }

    }
}
