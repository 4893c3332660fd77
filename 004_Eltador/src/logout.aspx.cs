using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace Eltador
{
	public class logout : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Abandon drops all session state at the end of this request, so whatever the session
			// held is gone before default.aspx is loaded.
			Session.Abandon();
			Response.Redirect("default.aspx");
		}

		#region Web Form Designer generated code
		/// <summary>
		/// This method is required for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Windows Form Designer.
			//
			InitializeComponent();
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
		#endregion
	}
}
