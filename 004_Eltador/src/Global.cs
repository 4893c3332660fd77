/*
 * Shared helpers for the web console: file locations derived from the current request, the data
 * source choice from app settings, the session login check, size formatting, messaging a player
 * screen over TCP, and script snippets written into the response. Most members read
 * HttpContext.Current, so they work only while a request is being handled.
 */
namespace Eltador
{
	using System;
	using System.IO;
	using System.Net.Sockets;
	using System.Data;
	using System.Web;
	using System.Text;
	using System.Web.Configuration;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Configuration;
	using System.Data.OleDb;

	/// <summary>
	///		Summary description for Global.
	///	</summary>
	public class Global
	{
		/// <summary>
		/// Appended to every message SendMsgToScr sends, marking where it ends.
		/// </summary>
		public const string EMS_EOT = "<EMS_EOT>";
		public static string EMS_ROOT
		{
			get
			{
				// Parent of the folder the current request maps to; every path below is built from
				// it, so pages in another folder would resolve another root.
				return Path.GetFullPath(Path.Combine(HttpContext.Current.Server.MapPath("."), ".."));
			}
		}
		public static string WEBCON_ROOT
		{
			get
			{
				return Path.GetFullPath(HttpContext.Current.Server.MapPath("."));
			}
		}
		public static string DB_FILE
		{
			get
			{
				return Path.Combine(EMS_ROOT, "DB\\EmsPlayWeb.xml");
			}
		}
		public static string SCHEDULE_DB_FILE
		{
			get
			{
				return Path.Combine(EMS_ROOT, "DB\\EmsPlay.xml");
			}
		}
		public static string MEDIA_PATH
		{
			get
			{
				return Path.Combine(EMS_ROOT, "Media\\");
			}
		}
		public static string PLUGIN_PATH
		{
			get
			{
				return Path.Combine(EMS_ROOT, "Plugin\\");
			}
		}
		public static string PLAYLIST_PATH
		{
			get
			{
				return Path.Combine(EMS_ROOT, "Playlist\\");
			}
		}
		public static string SCREEN_FILE
		{
			get
			{
				return Path.Combine(EMS_ROOT, "Player\\ems_screen.xml");
			}
		}
		public static string LED_MSG_FILE
		{
			get
			{
				return Path.Combine(EMS_ROOT, "Player\\ledmsg.xml");
			} 
		}
		public static string STORAGE_MSG_FILE
		{
			get
			{
				return Path.Combine(EMS_ROOT, "Player\\storagemsg.xml");
			} 
		}
		public static string PREVIEW_FILE
		{
			get
			{
				return Path.Combine(WEBCON_ROOT, "preview.jpg");
			} 
		}
        public static string DB_CONN_STRING
        {
            get
            {
				// The DataSource setting is appended directly to the mapped folder path with no
				// separator added, and the whole path is quoted.
				string result = "PROVIDER=" + ConfigurationManager.AppSettings["Provider"]+ ";" +
					"DATA SOURCE=\"" + HttpContext.Current.Server.MapPath(".") + ConfigurationManager.AppSettings["DataSource"] + "\"";
                return result;
            }
        }

		public enum DataMode 
		{
			OleDb,
			Xml,
			Export
		}

		public static DataMode Database 
		{
			get 
			{
				// Exact, case-sensitive match: XML and Export choose their modes, and any other
				// value, including a missing setting, falls back to OleDb.
				string Setting = ConfigurationManager.AppSettings["Database"];
				if (Setting == "XML") 
				{	
					return DataMode.Xml;
				}
				if (Setting == "Export") 
				{
					return DataMode.Export;
				}
				return DataMode.OleDb;
			}
		}

		/// <summary>
		/// In Export mode, copies the User table from the OleDb source into DB_FILE together with
		/// its schema, the file the XML mode reads; other modes return at once.
		/// </summary>
		public static void Export()
		{
			if (Database != DataMode.Export) 
			{
				return;
			}
			using (OleDbConnection conn = new OleDbConnection(DB_CONN_STRING)) 
			{
				DataSet ds = new DataSet();
				OleDbDataAdapter adapter = new OleDbDataAdapter(new OleDbCommand("SELECT * FROM [User];", conn));
				adapter.Fill(ds);
				ds.WriteXml(DB_FILE, XmlWriteMode.WriteSchema);
			}
		}

		public static string GetPptCacheFolder(string strFile) 
		{
			return MEDIA_PATH + "__" + strFile;
		}

		public static void RedirectOutOfApp()
		{
			HttpContext.Current.Response.Redirect(ConfigurationManager.AppSettings["RedirectOut"], true);
		}

		public static bool VerifyLogin()
		{
			// Me_UserID is set by the login page; a stored 0, used there when the row has no
			// UserID, counts as logged out.
			if(HttpContext.Current.Session["Me_UserID"] != null &&
			   (int) HttpContext.Current.Session["Me_UserID"] != 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		
		/// <summary>
		/// Thresholds are decimal but divisors binary: 1500 is over 1000, so 1500/1024 = 1.46
		/// prints as 1.5 KB, and exactly 1,000,000 stays in KB as 976.6 KB. The #.# format drops a
		/// zero integer part, so 0 prints as " bytes".
		/// </summary>
		public static string FormatFileSize(long nSize)
		{
			string sizeunit;
			double displaysize;

			// dynamically format the size unit
			if (nSize > 1000000000) // gigabytes
			{
				displaysize = nSize/(1024.0*1024.0*1024.0);
				sizeunit = "GB";
			}
			else if(nSize > 1000000) // megabytes
			{
				displaysize = nSize/(1024.0*1024.0);
				sizeunit = "MB";
			}
			else if(nSize > 1000) // kilobytes
			{
				displaysize = nSize/(1024.0);
				sizeunit = "KB";
			}
			else // bytes
			{
				displaysize = nSize;
				sizeunit = "bytes";
			}

			return String.Format("{0:#.#} {1}", displaysize, sizeunit);
		}

		public static void SendCmdToScr(string command)
		{
			SendCmdToScr(command,
						 (string) HttpContext.Current.Session["App_ScrName"],
						 Convert.ToString(HttpContext.Current.Session["App_TcpHostname"]),
						 Convert.ToInt32(HttpContext.Current.Session["App_TcpPortNo"]));
		}

		public static void SendCmdToScr(string command, string screenName, string tcpHostname, int tcpPortNo)
		{
			// For screen lobby and command PLAY this sends TO:EMSSCREEN;SCRNAME:LOBBY;CMD:PLAY;
			// only the screen name is upper-cased.
			SendMsgToScr(string.Format("TO:EMSSCREEN;SCRNAME:{0};CMD:{1}", screenName.ToUpper(), command), tcpHostname, tcpPortNo);
		}
		public static void SendMsgToScr(string message)
		{
			SendMsgToScr(message,
				Convert.ToString(HttpContext.Current.Session["App_TcpHostname"]),
				Convert.ToInt32(HttpContext.Current.Session["App_TcpPortNo"]));
		}

		/// <summary>
		/// Opens a new connection per message, sends it ASCII-encoded with the end marker, waits
		/// for one read of up to 256 bytes and logs both to the console. Only argument-null and
		/// socket exceptions are caught and logged; others reach the caller.
		/// </summary>
		public static void SendMsgToScr(string message, string tcpHostname, int tcpPortNo)
		{
			try 
			{
				message += EMS_EOT;
				TcpClient client = new TcpClient(tcpHostname, tcpPortNo);
				Byte[] data = System.Text.Encoding.ASCII.GetBytes(message);

				// get stream and send message
				NetworkStream stream = client.GetStream();
				stream.Write(data, 0, data.Length);
				Console.WriteLine("Sent: {0}", message);

				// receive response
				data = new Byte[256];
				String @out = String.Empty;
				int bytes = stream.Read(data, 0, data.Length);
				@out = Encoding.ASCII.GetString(data, 0, bytes);
				Console.WriteLine("Received: {0}", @out);

				// disconnect
				client.Close();
			}
			catch (ArgumentNullException e)
			{
				Console.WriteLine("ArgumentNullException: {0}", e);
			}
			catch (SocketException e) 
			{
				Console.WriteLine("SocketException: {0}", e);
			}
		}

		public static void MessageBox(string strMsg, string strRedir) 
		{
			// The message is HTML-encoded before being placed in the alert string; an empty
			// strRedir skips the redirect.
			string tempscript = "<script language=\"javascript\">alert('" + HttpContext.Current.Server.HtmlEncode(strMsg) + "');";
			if (strRedir != "")
			{
				tempscript += "window.location=\"" + strRedir + "\";";
			}
			tempscript += "</script>";
			HttpContext.Current.Response.Write(tempscript);
		}

		public static void ClosePopup(string strMsg) 
		{
			string tempscript = "<script language=\"javascript\">alert('" + HttpContext.Current.Server.HtmlEncode(strMsg) + "');";
			tempscript += "window.opener.location.reload();window.close();";
			tempscript += "</script>";
			HttpContext.Current.Response.Write(tempscript);
		}
	}
}
