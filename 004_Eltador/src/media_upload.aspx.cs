/*
 * Uploads into the media or playlist folder, chosen by the Type query value. Without a File value
 * it adds a new file and refuses to overwrite one; with File it re-uploads that file, showing its
 * current details and accepting only a posted file of the same name. The info table's Visible
 * flag, set on first load, is what the upload handler uses to tell the two modes apart.
 */
using System;
using System.ComponentModel;
using System.Data.OleDb;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Eltador
{
	/// <summary>
	/// Summary description for WebForm1.
	/// </summary>
	public class media_upload : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Button btnUpload;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Label lblFilename;
		protected System.Web.UI.WebControls.Label lblFileSize;
		protected System.Web.UI.WebControls.Label lblLastModified;
		protected System.Web.UI.HtmlControls.HtmlTable tblFileInfo;
		protected System.Web.UI.HtmlControls.HtmlInputFile MyFile;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.Label lblTitle;

		protected string strPath = "";

		private void Page_Load(object sender, System.EventArgs e)
		{
			if(!Global.VerifyLogin())
			{
				Response.Redirect("logout.aspx");
			}

			// Any Type other than media or playlist, in any letter case, sends the user back to
			// the referring page.
			switch(Request.QueryString["Type"].ToLower())
			{
				case "media":
					strPath = Global.MEDIA_PATH;
					break;
				case "playlist":
					strPath = Global.PLAYLIST_PATH;
					break;
				default:
					ReturnToRef();
					return;
			}

			if(!Page.IsPostBack)
			{
				lblTitle.Text = Request.QueryString["Type"] + " File Upload";
				if (Request.QueryString["File"] != null && Request.QueryString["File"] != "")
				{
					tblFileInfo.Visible = true;					
					lblTitle.Text += " - Re-Upload";
				}
				else
				{
					tblFileInfo.Visible = false;
					lblTitle.Text += " - New";
				}

				if(tblFileInfo.Visible)
				{
					UpdateView();
				}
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
			this.btnUpload.Click += new EventHandler(this.btnUpload_Click);
			this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void UpdateView()
		{
			try
			{
				string Filename = Request.QueryString["File"];
				// File is joined to the folder path unchanged; an unknown name only reports file
				// not found, with the name HTML-encoded for display.
				string PathName = strPath + Filename;

				if(File.Exists(PathName))
				{
					// read file list
					FileInfo fi = new FileInfo(PathName);
					lblFilename.Text = fi.Name;
					lblFileSize.Text = Global.FormatFileSize(fi.Length);
					lblLastModified.Text = fi.LastWriteTime.ToString("dd/MM/yyyy HH:mm");
					// Adds a browser confirmation before posting, since a re-upload overwrites the
					// existing file.
					btnUpload.Attributes.Add("OnClick", "return confirm('Are you sure you want overwrite the existing " + Request.QueryString["Type"] + " file?');");
				}
				else
				{
					lblFilename.Text = HttpUtility.HtmlEncode(Filename) + " (file not found)";
				}
			}
			catch(Exception exc)
			{
				lblError.Text = exc.Message;
			}
		}

		private void btnUpload_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(MyFile.PostedFile.FileName == null || MyFile.PostedFile.FileName == "")
				{
					lblError.Text = "No file selected";
					return;
				}

				// extract the filename out from something \\like\\this\\into\\something.like.this
				string strFile = Path.GetFileName(MyFile.PostedFile.FileName.Substring(MyFile.PostedFile.FileName.LastIndexOf('\\') + 1));

				string basepath = Path.GetFullPath(strPath);
				string fullsavepath = Path.GetFullPath(strPath + strFile);
				// The resolved save path must lie strictly inside the chosen folder: with base
				// C:\EMS\Media\, a.jpg resolves to C:\EMS\Media\a.jpg and passes, while ..
				// resolves to C:\EMS and fails both the length and prefix tests.
				if(strFile == "" || fullsavepath.Length <= basepath.Length ||
					!fullsavepath.StartsWith(basepath, StringComparison.OrdinalIgnoreCase))
				{
					lblError.Text = "Invalid filename";
					return;
				}

				// we don't allow to upload a file with the different filename
				if(tblFileInfo.Visible && strFile != Request.QueryString["File"])
				{
					// this is the reupload file, not new file
					lblError.Text = "The file you are trying to re-upload has a different filename." +
						"<br>If you are trying to add a new file rather than re-upload an existing file," +
						"<br>please utilize the Add button on the respective pages.";
					return;
				}

				// we don't allow to upload a file with the different filename
				string savepath = strPath + strFile;
				if(!tblFileInfo.Visible && File.Exists(savepath))
				{
					// this is new file, not file to be re-uploaded
					lblError.Text = "There is already another file present with the same name." +
						"<br>If you are trying to re-upload an existing file rather than add a new one," +
						"<br>please utilize the Re-Upload button on the respective pages.";
					return;
				}

				// save the file
				MyFile.PostedFile.SaveAs(savepath);
				lblError.Text = Request.QueryString["Type"] + " file <b>" + strFile + "</b> uploaded successfully.";
			}
			catch(Exception exc)
			{
				lblError.Text = exc.Message;
			}			
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			ReturnToRef();
		}

		protected void ReturnToRef()
		{
			// Falls back to default.aspx when no Ref value is given.
			string refpage = !string.IsNullOrEmpty(Request.QueryString["Ref"]) ? Request.QueryString["Ref"] : "default.aspx";
			Response.Redirect(refpage);
		}		
	}
}
