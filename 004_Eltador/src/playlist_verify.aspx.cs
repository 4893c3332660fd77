/*
 * Serves a read-only check of one playlist file, reached after login with a non-empty File query
 * value. It shows the file's size and date and lists each play item's media file with its size,
 * date and status. ReadEmsFile parses the XML into EScreen, EFrame and PlayItem objects held in
 * this page's fields. UpdateView then looks for each play item's file name in the media folder,
 * then the plugin folder, and binds the results to MyGrid. The public Format methods turn a row's
 * values into display text, using FileSize -1 and a year-1 date as the not-found markers.
 */
namespace Eltador
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	public class playlist_verify : System.Web.UI.Page
	{		
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Label lblFilename;
		protected System.Web.UI.WebControls.Label lblFileSize;
		protected System.Web.UI.WebControls.Label lblLastModified;
		protected System.Web.UI.WebControls.DataGrid MyGrid;
		protected System.Web.UI.HtmlControls.HtmlTable tblFileInfo;		
		protected EScreen escreen;		

		/// <summary>
		/// Filled by ReadEmsFile during a request; only the play item list feeds the grid.
		/// </summary>
		protected System.Collections.ArrayList efrm_arr = new System.Collections.ArrayList();
		protected System.Collections.ArrayList plylst_arr = new System.Collections.ArrayList();
		protected System.Collections.ArrayList plyitm_arr = new System.Collections.ArrayList();	
		
		protected System.Web.UI.WebControls.Button btnBack;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if(!Global.VerifyLogin())
			{
				Response.Redirect("logout.aspx");
			}

			// An empty and an absent File value both send the user back to the playlist list
			// before any file access.
			if((Request.QueryString["File"] == "") || (Request.QueryString["File"]==null))
			{
				Response.Redirect("playlist.aspx");
			}
			
			if(!Page.IsPostBack)
			{				
				UpdateView();
			}			
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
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
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void UpdateView()
		{
			try
			{
				// Check the filename
				string strEmsFilename = Request.QueryString["File"];
				string strEmsPath = GetPlaylistFilePath(strEmsFilename);
				if(!System.IO.File.Exists(strEmsPath))
				{
					lblError.Text = "File <b>"+HttpUtility.HtmlEncode(strEmsFilename)+"</b> not found"; 
					return;
				}

				// Retrieve filesize and last modification date.
				System.IO.FileInfo rowFile = new System.IO.FileInfo(strEmsPath);
				lblFilename.Text = rowFile.Name;
				lblFileSize.Text = Global.FormatFileSize(rowFile.Length);
				lblLastModified.Text = rowFile.LastWriteTime.ToString("dd/MM/yyyy HH:mm");

				// Read EMS file
				if(!ReadEmsFile(strEmsPath)) return;

				// Convert PlayItem to FileData first.

				System.Collections.ArrayList arrPlaylist = new System.Collections.ArrayList();			
				// Lookup order matters: a name found in the media folder is reported from there
				// even if the plugin folder holds the same name.
				foreach(PlayItem itemPlayItem in plyitm_arr)
				{
					FileData fileData = new FileData();
					
					// Retrieve media filename size and last modified date					
					if(System.IO.File.Exists(System.IO.Path.Combine(Global.MEDIA_PATH, itemPlayItem.FileName)))
					{				
						System.IO.FileInfo rowItem = new System.IO.FileInfo(System.IO.Path.Combine(Global.MEDIA_PATH, itemPlayItem.FileName));
						fileData.FileName = rowItem.Name;
						fileData.PathName = rowItem.FullName;
						fileData.FileSize = rowItem.Length;
						fileData.LastModified = rowItem.LastWriteTime;
					}
					else if(System.IO.File.Exists(System.IO.Path.Combine(Global.PLUGIN_PATH, itemPlayItem.FileName)))
					{				
						System.IO.FileInfo rowItem = new System.IO.FileInfo(System.IO.Path.Combine(Global.PLUGIN_PATH, itemPlayItem.FileName));
						fileData.FileName = rowItem.Name;
						fileData.PathName = rowItem.FullName;
						fileData.FileSize = rowItem.Length;
						fileData.LastModified = rowItem.LastWriteTime;
					}
					else
					{
						// Not found
						fileData.FileName = itemPlayItem.FileName;
						// A missing file keeps its stored name and gets FileSize -1 and year 1,
						// which the Format methods render as Missing and N/A.
						fileData.FileSize = -1;
						fileData.PathName = "";
						fileData.LastModified = new System.DateTime(1,1,1);
					}

					arrPlaylist.Add(fileData);
				}

				MyGrid.DataSource = arrPlaylist;
				// DataKeyField names the FileData property used as each grid row's key.
				MyGrid.DataKeyField = "FileName";
				MyGrid.DataBind();				
			}
			catch(Exception ex) 
			{
				lblError.Text = ex.Message;
			}	
		}


		/// <summary>
		/// Resolves the same way as in the editor page: any name that resolves outside the playlist
		/// folder gives null, which File.Exists then reports as not found.
		/// </summary>
		private string GetPlaylistFilePath(string strFile)
		{
			string strBase = System.IO.Path.GetFullPath(string.IsNullOrEmpty(Global.PLAYLIST_PATH) ? "." : Global.PLAYLIST_PATH);
			string strPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(strBase, strFile));
			if(!strBase.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
				strBase += System.IO.Path.DirectorySeparatorChar;
			if(!strPath.StartsWith(strBase, StringComparison.OrdinalIgnoreCase))
				return null;
			return strPath;
		}

		/// <summary>
		/// Chooses the status by the sign of FileSize. A non-negative size means the file was
		/// found: .plugin names read Plugin Valid and others Media File Valid. A negative size
		/// yields a red Missing marker and an upload link carrying the file name and the
		/// URL-encoded current playlist name. A wrongly typed boxed value makes a cast throw,
		/// giving Unable to verify.
		/// </summary>
		public string FormatFileStatus(object FileName, Object FileSize)
		{
			try
			{
				string strFilename = ((string)FileName);

				if((long)FileSize >= 0)
				{
					if(strFilename.EndsWith(".plugin"))
					{
						return "Plugin Valid";
					}
					else
					{
						return "Media File Valid";
					}
				}
				else
				{
					// Apostrophes are percent-encoded because the href attribute is single-quoted.
					return string.Format("<FONT color=\"#FF0000\">Missing</FONT> - <A HREF='file_upload.aspx?Type=Media&File={0}&Ref=playlist_verify.aspx?File={1}'>Upload Now</A>", strFilename, HttpUtility.UrlEncode(Request.QueryString["File"]).Replace("'", "%27"));
				}
			}
			catch
			{
				return "Unable to verify";
			}
		}

		public string FormatFileSize(Object FileSize)
		{
			try
			{
				// Unboxing needs an exact Int64, so any other boxed type falls to the catch and
				// returns an empty string.
				Int64 intItemSize = (Int64)FileSize;

				if(intItemSize >= 0)
				{
					return Global.FormatFileSize(intItemSize);
				}
				else
				{
					return "N/A";				
				}
				
			}
			catch
			{
				return "";
			}
		}

		public string FormatLastModified(object LastModified)
		{
			try
			{
				System.DateTime dateLastModified = (System.DateTime)LastModified;
				// Year 1 is the not-found marker set in UpdateView.
				if(dateLastModified.Year!=1)
				{
					return dateLastModified.ToString("dd/MM/yyyy HH:mm");
				}
				else
				{
					return "N/A";				
				}
				
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Returns false, with a message in lblError, on a missing file or any parse failure. The
		/// string casts depend on ReadXml inferring text columns, which Convert then parses. Frames
		/// and play items are appended to the list fields, not replacing earlier entries.
		/// </summary>
		public bool ReadEmsFile(string strEmsFile)
		{			
			try
			{
				if(!System.IO.File.Exists(strEmsFile))
				{				
					lblError.Text = "EMS file not found.";
					return false;
				}
			
				System.Data.DataSet dsEms = new DataSet("EMSScreenFile");
				dsEms.ReadXml(strEmsFile);

				DataRow rowEScreen = dsEms.Tables["EScreen"].Rows[0];
				escreen.Wide = Convert.ToBoolean((string)rowEScreen["Wide"]);			
				escreen.Resizable = Convert.ToBoolean((string)rowEScreen["Resizable"]);			
				escreen.Width = Convert.ToInt32((string)rowEScreen["Width"]);			
				escreen.Height = Convert.ToInt32((string)rowEScreen["Height"]);			
				escreen.BackColorR = Convert.ToInt32((string)rowEScreen["BackColorR"]);			
				escreen.BackColorG = Convert.ToInt32((string)rowEScreen["BackColorG"]);			
				escreen.BackColorB = Convert.ToInt32((string)rowEScreen["BackColorB"]);			

				foreach( DataRow rowEFrame in dsEms.Tables["EFrame"].Rows)
				{
					EFrame frameItem = new EFrame();
					frameItem.FrameID = Convert.ToInt32((string)rowEFrame["FrameID"]);
					frameItem.Left = Convert.ToInt32((string)rowEFrame["Left"]);
					frameItem.Top = Convert.ToInt32((string)rowEFrame["Top"]);
					frameItem.Width = Convert.ToInt32((string)rowEFrame["Width"]);
					frameItem.Height = Convert.ToInt32((string)rowEFrame["Height"]);
					frameItem.Delay = Convert.ToInt32((string)rowEFrame["Delay"]);
					frameItem.Shuffle = Convert.ToBoolean((string)rowEFrame["Shuffle"]);
					frameItem.Repeat = Convert.ToInt32((string)rowEFrame["Repeat"]);
					efrm_arr.Add(frameItem);
				}
								
				foreach( DataRow rowPlayItem in dsEms.Tables["PlayItem"].Rows)
				{
					PlayItem playitemItem = new PlayItem();
					playitemItem.PlayItemID = Convert.ToInt32((string)rowPlayItem["PlayItemID"]);
					playitemItem.FrameID = Convert.ToInt32((string)rowPlayItem["FrameID"]);
					playitemItem.FileName = (string)rowPlayItem["FileName"];
					playitemItem.Delay = Convert.ToInt32((string)rowPlayItem["Delay"]);
					playitemItem.Order = Convert.ToInt32((string)rowPlayItem["Order"]);
					plyitm_arr.Add(playitemItem);
				}
			}
			catch
			{
				lblError.Text = "There was an error while decoding the EMS file.";
				return false;
			}
			return true;	
		}

		private void btnBack_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("playlist.aspx");
		}
	}
}
