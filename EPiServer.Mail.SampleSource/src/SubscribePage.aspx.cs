using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace EPiServer.Mail.SampleSource
{
    public class SubscribePage : TemplatePage
	{
        /// <summary>
        /// ASP.NET assigns this from the markup control whose ID matches the field name; otherwise
        /// it stays null.
        /// </summary>
        protected SubscribeControl subscribeControl;

        private void Page_Load(object sender, System.EventArgs e)
		{
		}
		
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: Required by ASP.NET Web Form Designer
			//
			InitializeComponent();
			// The Load handler is attached before the base Init runs, so it is in place before the
			// Load phase.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}

	}
}
