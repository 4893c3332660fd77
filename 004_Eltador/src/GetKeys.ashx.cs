/*
 * Lists the playlists named in trigger.xml, which is read as plain text with one file name per
 * line, each resolved under the playlist folder. Each line yields two output lines: the name and
 * the first EMSFile row's Comments; a missing playlist yields two blank lines, keeping the output
 * in pairs.
 */
using System.Data;
using System.Web;
using System.IO;

namespace Eltador
{
	/// <summary>
	/// Summary description for GetKeys.
	/// </summary>
	public class GetKeys : IHttpHandler
	{
		public void ProcessRequest(HttpContext context)
		{
			context.Response.ContentType = "text/plain";

			string f = Path.Combine(Global.PLAYLIST_PATH, "trigger.xml");
			if (File.Exists(f)) {
				foreach(string file in File.ReadAllLines(f)) {
					string s = Path.Combine(Global.PLAYLIST_PATH, file);
					if (File.Exists(s)) {
						DataSet ds = new DataSet("EMSApp");
						ds.ReadXml(s);

						context.Response.Write(file);
						context.Response.Write('\n');

						DataRow dr = ds.Tables["EMSFile"].Rows[0];
						context.Response.Write(dr["Comments"]);
						context.Response.Write('\n');
					} else {
						context.Response.Write('\n');
						context.Response.Write('\n');
					}
				}
			}
		}

		public bool IsReusable 
		{
			get {
				return false;
			}
		}
	}
}
