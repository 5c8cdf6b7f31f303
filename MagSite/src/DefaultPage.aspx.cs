/*
 * Writes no markup itself. On load, ModulaFRedirector.Redirect receives the response and request
 * and handles the visitor. Init calls the empty designer hook before the base class.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using MagSiteLib;

namespace MagSite
{
    /// <summary>
    /// Summary description for DefaultPage.
    /// </summary>
    public partial class DefaultPage : System.Web.UI.Page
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
