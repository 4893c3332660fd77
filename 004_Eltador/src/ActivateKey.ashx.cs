/*
 * Activates a key for a player screen over HTTP: it checks a user, a SHA-256 hash and a time stamp
 * from the query string, then sends the key over TCP to the host and port read from the screen
 * file. Each failure writes one code and stops: 1 missing user or hash, 2 unparsable time, 6 or 5
 * screen file unread or throwing, 3 unknown user or wrong hash, 4 time out of range; success
 * writes OK.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.SessionState;


namespace Eltador
{
	/// <summary>
	/// Summary description for ActivateKey.
	/// </summary>
	public class ActivateKey : IHttpHandler
	{
		public void ProcessRequest(HttpContext context)
		{
			context.Response.ContentType = "text/plain";

			string sKey = (string) context.Request.QueryString["Key"] ?? "";
			string sUser = context.Request.QueryString["User"];
			string sHash = context.Request.QueryString["Hash"];
			string sTime = context.Request.QueryString["Time"];

			if (string.IsNullOrEmpty(sUser) || string.IsNullOrEmpty(sHash)) {
				context.Response.Write("1"); return;
			}
			int iTime;
			if (!int.TryParse(sTime, out iTime)) {
				context.Response.Write("2"); return;
			}

			ScreenDescriptor Scr = new ScreenDescriptor();

			try {
				// Runs before any user check, so screen file problems are reported even for
				// callers with bad credentials; on an exception the message text is written before
				// code 5.
				if (!screen.ReadScreenFile(Scr, Global.SCREEN_FILE)) {
					context.Response.Write("6"); return;
				}
			} catch (Exception e) {
				context.Response.Write(e.Message);
				context.Response.Write("5"); return;
			}

			// retrieve user's password from database
			string sPassword = "";
			if (Global.Database == Global.DataMode.Xml) 
			{
				DataSet ds = new DataSet();
				ds.ReadXml(Global.DB_FILE, XmlReadMode.ReadSchema);
				// When several rows match the user name, the loop keeps the last one's password.
				foreach (DataRow dr in ds.Tables[0].Select(string.Format("Username = '{0}'", sUser.Replace("'", "''"))))
				{
					sPassword = dr["Passwd"].ToString();
				}
			}
			else 
			{
				using (OleDbConnection con = new OleDbConnection(Global.DB_CONN_STRING)) 
				{
					OleDbCommand cmd = new OleDbCommand("SELECT [Passwd] FROM [User] WHERE [Username] = @Username", con);
					cmd.Parameters.AddWithValue("@Username", sUser);
					con.Open();
					sPassword = cmd.ExecuteScalar() as string;
				}
			}

			if (string.IsNullOrEmpty(sPassword)) {
				context.Response.Write("3"); return;
			}

			// retrieve server time
			TimeSpan ServerTime = System.DateTime.Now.ToUniversalTime().TimeOfDay;

			// verify hash
			string sData = sKey + "HASH_SALT_PLACEHOLDER" + sPassword + sTime;
			// The hash covers the raw Time text, not the parsed number, so 0360 and 360 parse
			// alike but need different hashes.
			string sHashHere = Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(sData)));
			if (sHash != sHashHere) {
				context.Response.Write("3"); return;
			}
			// Compares seconds since midnight UTC: Time 3600 passes while the server clock reads
			// 00:55 to 01:05 UTC.
			if (iTime < ServerTime.TotalSeconds - 300 || iTime > ServerTime.TotalSeconds + 300) {
				context.Response.Write("4"); return;
			}

			// send key to instance
			if (!string.IsNullOrEmpty(sKey)) {
				Global.SendMsgToScr("KEY " + sKey, Scr.TcpHostname, Scr.TcpPortNo);
			}
			context.Response.Write("OK");
		}
		
		public bool IsReusable 
		{
			get 
			{
				return true;
			}
		}
	}
}
