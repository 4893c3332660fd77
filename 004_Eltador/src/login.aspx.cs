/*
 * Checks a user name and password against either the XML user file or the OleDb User table,
 * depending on the Database setting. On a match it stores the user's ID, user name and full name
 * in the session, which other pages check through Global.VerifyLogin.
 */
namespace Eltador
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.OleDb;

	/// <summary>
	///		Summary description for WebForm1.
	/// </summary>
	public class WebForm1 : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox txtUsername;
		protected System.Web.UI.WebControls.TextBox txtPasswd;
		protected System.Web.UI.WebControls.Button btnLogin;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.Label lblError;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// In Export mode each load of this page refreshes the XML user file from the database;
			// Export also checks the mode itself.
			if(Global.Database == Global.DataMode.Export)
			{
				Global.Export();
			}
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void btnLogin_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(txtUsername.Text == "" || txtPasswd.Text == "")
				{
					return; // ignore login attempt with empty username or password
				}
		
				if(Login(txtUsername.Text, txtPasswd.Text))
				{
					Response.Redirect("screen.aspx");
				}
				else
				{
					lblError.Text = "Invalid username and/or password.";
				}
			}
			catch(Exception exc)
			{
				lblError.Text = exc.Message;
			}
		}

		public bool Login(string username, string password)
		{
			DataRow dr;
			// Export mode falls into the OleDb branch, just as OleDb mode does.
			if(Global.Database == Global.DataMode.Xml) 
			{
				DataSet ds = new DataSet();
				ds.ReadXml(Global.DB_FILE, XmlReadMode.ReadSchema);
				// Quotes are doubled so names containing an apostrophe stay inside the DataTable
				// filter literal.
				DataRow[] foundrows = ds.Tables[0].Select(string.Format("Username = '{0}' AND Passwd = '{1}'", username.Replace("'", "''"), password.Replace("'", "''")));
				if (foundrows.Length < 1) 
				{
					return false;
				}
				dr = foundrows[0];
			} 
			else 
			{
				using (OleDbConnection conn = new OleDbConnection(Global.DB_CONN_STRING)) 
				{
					string strCommand = "SELECT * FROM [User] WHERE (Username = @Username AND Passwd = @Passwd)";
					OleDbCommand cmd = new OleDbCommand(strCommand, conn);
					// OleDb binds parameters by position, so they must be added in the order they
					// appear in the query.
					cmd.Parameters.Add(new OleDbParameter("@Username", username));
					cmd.Parameters.Add(new OleDbParameter("@Passwd", password));
			
					OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
					DataSet ds = new DataSet();
					int rows = adapter.Fill(ds);
					if(rows < 1) 
					{
						return false;
					}
					dr = ds.Tables[0].Rows[0];
				}
			}
			// A row without UserID stores 0, which VerifyLogin treats as not logged in even though
			// this method returns true.
			HttpContext.Current.Session["Me_UserID"] = dr["UserID"] != DBNull.Value ? (int) dr["UserID"] : 0;
			HttpContext.Current.Session["Me_Username"] = dr["Username"] != DBNull.Value ? (string) dr["Username"] : "<user>";
			HttpContext.Current.Session["Me_Name"] = dr["FullName"] != DBNull.Value ? (string) dr["FullName"] : "<name>";
			return true;
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			Global.RedirectOutOfApp();
		}
	}
}
