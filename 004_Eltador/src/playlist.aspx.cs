/*
 * Manages the playlist files under Global.PLAYLIST_PATH, subfolders included, through a DataGrid
 * that first requires a login. Each grid action changes grid state and then calls UpdateView to
 * rescan the folder and rebind, with rows keyed by their path relative to PLAYLIST_PATH. btnCreate
 * builds a new .ems playlist from a name that client script places in a hidden field. Rows link
 * out to verify and edit pages, and btnRefresh sends a refresh command through Global.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.IO;
using System.Collections.Generic;

namespace Eltador
{
	public class playlist : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.DataGrid MyGrid;
		protected System.Web.UI.WebControls.Label lblError;
    protected System.Web.UI.WebControls.Button btnCreate;
    protected System.Web.UI.HtmlControls.HtmlInputHidden txtNewFilename;
    protected System.Web.UI.WebControls.Button btnRefresh;
    protected System.Web.UI.WebControls.Button btnAdd;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
      // verify that the user has logged in
      if (!Global.VerifyLogin())
      {
        // The URL-only Redirect ends the response, so nothing below runs after a failed login
        // check.
        Response.Redirect("logout.aspx");        
      }

      // initialize our grid on the first load
			if (!Page.IsPostBack)
			{
				UpdateView();
			}

      // Clicking Create runs the page script getNewFilename before posting back; btnCreate_Click
      // then reads the hidden txtNewFilename.
      btnCreate.Attributes.Add("onclick", "javascript:getNewFilename()");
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
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
      this.btnCreate.Click += new System.EventHandler(this.btnCreate_Click);
			this.MyGrid.ItemCreated += new System.Web.UI.WebControls.DataGridItemEventHandler(this.MyGrid_ItemCreated);
			this.MyGrid.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.MyGrid_ItemCommand);
			this.MyGrid.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.MyGrid_PageIndexChanged);
			this.MyGrid.CancelCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.MyGrid_CancelCommand);
			this.MyGrid.EditCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.MyGrid_EditCommand);
			this.MyGrid.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.MyGrid_SortCommand);
			this.MyGrid.UpdateCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.MyGrid_UpdateCommand);
			this.MyGrid.DeleteCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.MyGrid_DeleteCommand);
      this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

    /// <summary>
    /// True only if path, once made absolute, starts with root's absolute form plus a separator,
    /// compared without case. For example, root D:\Lists accepts D:\Lists\a.ems but rejects
    /// D:\ListsOld\a.ems and D:\Lists\..\a.ems. A null or empty root means the current directory.
    /// </summary>
    private static bool IsInsideFolder(string root, string path)
    {
      string basePath = Path.GetFullPath(string.IsNullOrEmpty(root) ? "." : root);
      if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
        basePath += Path.DirectorySeparatorChar;
      return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Walks root depth-first, adding a folder's files before its subfolders. relative grows by one
    /// folder name and a backslash per level, so FileName is the path below PLAYLIST_PATH, such as
    /// show\day1.ems.
    /// </summary>
    private void LoadFiles(List<FileData> arrFiles, string root, string relative = "")
    {
      string[] fileEntries = Directory.GetFiles(root);
      foreach(string fileName in fileEntries)
      {
        FileInfo fInfo = new FileInfo(fileName);
        FileData fData = new FileData();

        fData.FileName = relative + fInfo.Name;
        fData.PathName = fInfo.FullName;
        fData.FileSize = fInfo.Length;
        fData.LastModified = fInfo.LastWriteTime;
        arrFiles.Add(fData);
      }

      string[] subdirs = Directory.GetDirectories(root);
      foreach(string dirName in subdirs)
        LoadFiles(arrFiles, dirName, relative + Path.GetFileName(dirName) + @"\");
    }

		private void UpdateView()
		{
			try
			{
        List<FileData> arrFiles = new List<FileData>();
        LoadFiles(arrFiles, Global.PLAYLIST_PATH);

        Eltador.CompareFileData fc = new Eltador.CompareFileData();
				// No stored key, or an unrecognised one, sorts by filename through the default
				// label.
				switch ((string)ViewState["SortExpression"])
				{
					case "Filename":
					default:
						fc.SortField = CompareFileData.SortOrder.sFilename;
						break;
					case "Size":
						fc.SortField = CompareFileData.SortOrder.sSize;
						break;
					case "LastModified":
						fc.SortField = CompareFileData.SortOrder.sLastModified;
						break;
				}
        arrFiles.Sort(fc);

				MyGrid.DataSource = arrFiles;
				MyGrid.DataKeyField = "FileName";
				MyGrid.DataBind();
			}
			catch (Exception ex)
			{
				lblError.Text = ex.Message;
			}
		}
		
		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("file_upload.aspx?Type=Playlist&Ref=playlist.aspx");
		}

		private void MyGrid_SortCommand(object source, System.Web.UI.WebControls.DataGridSortCommandEventArgs e)
		{
			ViewState["SortExpression"] = e.SortExpression;
			UpdateView();
		}

		private void MyGrid_EditCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			MyGrid.EditItemIndex = e.Item.ItemIndex;
			UpdateView();
		}

		private void MyGrid_UpdateCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			try
			{
        string curFilename = (string)MyGrid.DataKeys[e.Item.ItemIndex];
        TextBox newFilename = (TextBox)e.Item.FindControl("editFileName");

				string curPath = Path.Combine(Global.PLAYLIST_PATH, curFilename);
				// A rooted typed name makes Path.Combine drop PLAYLIST_PATH, and .. segments climb
				// out of it; the check below rejects both before anything is moved.
				string newPath = Path.Combine(Global.PLAYLIST_PATH, newFilename.Text);

        // the new filename must stay within the playlist folder
        if (!IsInsideFolder(Global.PLAYLIST_PATH, curPath) || !IsInsideFolder(Global.PLAYLIST_PATH, newPath))
        {
          lblError.Text = "The filename you have entered is not valid.";
          return;
        }

        // check if the filename already exists... if so, display an error
        if (System.IO.File.Exists(newPath))
        {
          // Returning here keeps the row in edit mode so another name can be typed.
          lblError.Text = "The filename you have enter already exists.";
          return;
        }

        // move (rename) the file to the new filename
        System.IO.File.Move(curPath, newPath);

        // update the display
        lblError.Text = "File renamed successfully.";
        MyGrid.EditItemIndex = -1;
        UpdateView();
			}
			catch(Exception ex)
			{
				lblError.Text = ex.Message;
			}
		}
		
		private void MyGrid_CancelCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			MyGrid.EditItemIndex = -1;
			UpdateView();
		}

		private void MyGrid_DeleteCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
      try
      {
        String path = Path.Combine(Global.PLAYLIST_PATH, (String)MyGrid.DataKeys[e.Item.ItemIndex]);
        // Only the file is removed; UpdateView then rescans so the row disappears.
        System.IO.File.Delete(path);

        // regenerate the file list again
        lblError.Text = "Playlist file has been deleted.";
        UpdateView();
      }
      catch (Exception ex)
      {
        lblError.Text = ex.Message;
      }
		}

		private void MyGrid_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			MyGrid.CurrentPageIndex = e.NewPageIndex;
			UpdateView();
		}

		private void MyGrid_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
      switch (e.CommandName)
      {
        // handles re-uploading playlist files
        case "ReUpload":
          string cur_filename = MyGrid.DataKeys[e.Item.ItemIndex] as string;
          Response.Redirect("file_upload.aspx?Type=Playlist&File=" + cur_filename + "&Ref=playlist.aspx");
          break;

        // handles verifying playlist files
        case "Verify":
          // The as operator applies to the whole concatenation, which is already a string, so the
          // key's text goes into the URL as is.
          Response.Redirect("playlist_verify.aspx?File=" + MyGrid.DataKeys[e.Item.ItemIndex] as string);
          break;

        // handles the downloading of playlist files
        case "Download":
          // first read in the filename to download
          String strFilename = Convert.ToString(MyGrid.DataKeys[e.Item.ItemIndex]);

          // fforcing IIS to download the specified file, instead of displaying it
          String strFilepath = Path.Combine(Global.PLAYLIST_PATH, strFilename);
          // Octet-stream plus an attachment disposition makes the browser save the playlist rather
          // than show it. Response.End keeps page HTML from being appended after the file bytes.
          Response.ContentType = "application/octet-stream";
          Response.AppendHeader("Content-Disposition", "attachment; filename=" + strFilename);
          Response.TransmitFile(strFilepath);
          Response.End();
          break;

        default:
          break;
      }
		}

    public string FormatFileName(object FileName)
    {
      try
      {
        // Builds an anchor to playlist_edit.aspx that uses the name as both the File query value
        // and the link text; a null name becomes an empty string through Convert.ToString.
        return String.Format(@"<a href=""playlist_edit.aspx?File={0}"">{0}</a>", Convert.ToString(FileName));
      }
      catch
      {
        return "";
      }
    }

    public string FormatFileSize(object FileSize)
    {
      try
      {
        // Unlike the media page, a value that is not a boxed long yields an empty cell and no
        // error message.
        return Global.FormatFileSize((long) FileSize);
      }
      catch
      {
        return "";
      }
    }

    /// <summary>
    /// Adds a pop-up confirmation dialog to the filename delete button
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MyGrid_ItemCreated(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
    {
      if ((e.Item.ItemType == ListItemType.Item) ||
          (e.Item.ItemType == ListItemType.AlternatingItem) ||
          (e.Item.ItemType == ListItemType.EditItem))
      {
        ((LinkButton) e.Item.Cells[7].Controls[0]).Attributes.Add("OnClick", "return confirm('Are you sure you want to delete this Playlist file?');");
      }
    }

    private void btnCreate_Click(object sender, System.EventArgs e)
    {
      try
      {
        // The literal text null counts as no request and ends quietly, while an empty value is
        // reported through lblError.
        if (txtNewFilename.Value == "null")
          return;
        else if (txtNewFilename.Value == "")
          throw new Exception("You did not specify a filename.");

        // The extension test is case-sensitive: list and a.txt become list.ems and a.ems, and
        // list.EMS is also rewritten to list.ems.
        String newFilename = txtNewFilename.Value;

        // force file extension to EMS
        if (Path.GetExtension(newFilename) != ".ems")
          newFilename = Path.ChangeExtension(newFilename, ".ems");

        // validate that the specified filename does not exist
        String path = Path.Combine( Global.PLAYLIST_PATH, newFilename );
        // Both checks run on the final .ems name, so a rewritten name that matches an existing
        // file is refused.
        if (!IsInsideFolder(Global.PLAYLIST_PATH, path))
          throw new Exception("Filename " + newFilename + " is not valid.");
        if (File.Exists(path))
          throw new Exception("Filename " + newFilename + " already exists.");

        // create a new EMS file, and assign its author to the name of the logged in user
        var emsDocument = EMSFormat.CreateNewEmsFile( Path.GetFileName(newFilename), Convert.ToString( Session["Me_Name"]) );

        // now save the new file
        emsDocument.WriteXml(path);

        // display a confirmation and display the files again
        lblError.Text = "New Playlist file " + newFilename + " created successfully.";
        UpdateView();
      }
      catch (Exception ex)
      {
        lblError.Text = ex.Message;
      }
    }

    private void btnRefresh_Click(object sender, System.EventArgs e)
    {
      // Sends the fixed text REFRESH_SCREEN through Global.SendCmdToScr; the grid is not reloaded
      // here.
      Global.SendCmdToScr("REFRESH_SCREEN");
    }
	}
}
