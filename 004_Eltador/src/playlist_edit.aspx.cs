/*
 * Serves an editor page for one playlist XML file, named by the File query value and resolved
 * under Global.PLAYLIST_PATH. UpdateView reads the file into a DataSet and rebuilds a four-level
 * tree of file, screen, frames and play items. Selecting a node shows the matching property table,
 * filled from a fresh read of the file. Each button handler rereads the file, changes the rows for
 * the selected node and writes the whole DataSet back. It then rebuilds the tree, reselects a node
 * and reruns the selection handler so the form matches what was saved. No DataSet is kept between
 * requests; the file on disk is the only shared state.
 */
namespace Eltador
{
	using System;
	using System.Data;
	using System.Drawing;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	public class playlist_edit : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label lblLastModified;
		protected System.Web.UI.WebControls.Label lblFileSize;
		protected System.Web.UI.WebControls.Label lblFilename;
		protected System.Web.UI.HtmlControls.HtmlTable tblFileInfo;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Label lblDateCreated;
		protected System.Web.UI.WebControls.Label lblFile;
		protected System.Web.UI.WebControls.CheckBox chkWide;
		protected System.Web.UI.WebControls.CheckBox chkResizable;
		protected System.Web.UI.HtmlControls.HtmlTable tblEScreen;
		protected System.Web.UI.HtmlControls.HtmlTable tblEFrame;
		protected System.Web.UI.HtmlControls.HtmlTable tblPlayItem;
		protected System.Web.UI.HtmlControls.HtmlTable tblEmsFile;
		protected System.Web.UI.WebControls.TextBox txtContent;
		protected System.Web.UI.WebControls.TextBox txtComments;
		protected System.Web.UI.WebControls.Label lblFrameID;
		protected System.Web.UI.WebControls.CheckBox chkShuffle;
		protected System.Web.UI.WebControls.Label lblFrameID2;
		protected System.Web.UI.WebControls.Label lblPlayItemID;
		/// <summary>
		/// Item values are file paths relative to the media or plugin folder, with a "-"
		/// placeholder first; a play item's stored file name is matched against these values.
		/// </summary>
		protected System.Web.UI.WebControls.DropDownList dropMediaFile;
		protected System.Web.UI.WebControls.Button btnSave;
		protected System.Web.UI.WebControls.TextBox txtSWidth;
		protected System.Web.UI.WebControls.TextBox txtSHeight;
		protected System.Web.UI.WebControls.TextBox txtR;
		protected System.Web.UI.WebControls.TextBox txtG;
		protected System.Web.UI.WebControls.TextBox txtB;
		protected System.Web.UI.WebControls.TextBox txtLeft;
		protected System.Web.UI.WebControls.TextBox txtTop;
		protected System.Web.UI.WebControls.TextBox txtWidth;
		protected System.Web.UI.WebControls.TextBox txtHeight;
		protected System.Web.UI.WebControls.TextBox txtFDelay;
		protected System.Web.UI.WebControls.TextBox txtOrder;
		protected System.Web.UI.WebControls.TextBox txtDelay;
		/// <summary>
		/// Shown only when a play item's stored file name has no entry in the media list; every
		/// successful write hides it again.
		/// </summary>
		protected System.Web.UI.WebControls.Label lblFileNotFound;
		protected System.Web.UI.WebControls.TextBox txtAuthor;
		protected System.Web.UI.WebControls.Button btnDelete;
		protected System.Web.UI.WebControls.Button btnNewFrame;
		protected System.Web.UI.WebControls.Button btnNewPlayitem;
		protected System.Web.UI.WebControls.TextBox txtRepeat;
		/// <summary>
		/// Node depth decides what the rest of the page shows and edits: 0 is the file, 1 the
		/// screen, 2 a frame and 3 a play item. Frame and play item nodes hold their numeric ids as
		/// values.
		/// </summary>
		protected System.Web.UI.WebControls.TreeView treePlaylist;
	
		#region Page_Load
		/// <summary>
		/// Rejects visitors who fail the login check. On the first request only, it fills the media
		/// list and the tree and shows the file node's properties; on postbacks the button handlers
		/// do the refreshing.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			if(!Global.VerifyLogin())
			{
				// With a single argument, Redirect ends the request, so nothing below runs after a
				// failed login.
				Response.Redirect("logout.aspx");
			}
						
			if(!Page.IsPostBack)
			{
				// The media list has to be filled before any play item selection looks up its file
				// name in it.
				UpdateMediaFile();			
				UpdateView();

				// FindNode takes a value path, and the root's path is just its value, EMSFile, so
				// this selects the file node.
				TreeNode node = treePlaylist.FindNode("EMSFile");
				if(node!=null)
					node.Select();

				// The handler reads the selection itself, so null arguments are enough to populate
				// the property tables.
				treePlaylist_SelectedNodeChanged(null, null);
				dropMediaFile.Attributes.Add("onchange", "dropMedia_change();");
			}			
		}
		#endregion Page_Load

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
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			this.btnNewFrame.Click += new System.EventHandler(this.btnNewFrame_Click);
			this.btnNewPlayitem.Click += new System.EventHandler(this.btnNewPlayitem_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		#region UpdateView
		/// <summary>
		/// Fills the file information labels and rebuilds the tree from the playlist file. The two
		/// steps have separate try blocks, so a file-info failure still lets the tree step run and
		/// set its own message. Node values come from fixed names and row ids (EMSFile, EScreen,
		/// FrameID, PlayItemID), so FindNode can find the same nodes again by path after a rebuild.
		/// </summary>
		private void UpdateView()
		{
			string strEmsPath = "";
			
			try
			{
				// Check the filename			
				strEmsPath = GetPlaylistFilePath(Request.QueryString["File"]);
				// GetPlaylistFilePath returns null for a name outside the playlist folder, and
				// File.Exists(null) is false, so such names are reported as not found.
				if(!System.IO.File.Exists(strEmsPath))
				{
					throw new Exception("File <b>"+HttpUtility.HtmlEncode(Request.QueryString["File"])+"</b> not found"); 
				}

				// Retrieve filesize and last modification date.
				System.IO.FileInfo rowFile = new System.IO.FileInfo(strEmsPath);
				lblFilename.Text = rowFile.Name;
				lblFileSize.Text = Global.FormatFileSize(rowFile.Length);
				lblLastModified.Text = rowFile.LastWriteTime.ToString("dd/MM/yyyy HH:mm");
			}
			catch(Exception ex) 
			{
				lblError.Text = ex.Message;
			}	
			
			try
			{	
				System.Data.DataSet dsEms = new DataSet("EMSApp");
				dsEms.ReadXml(strEmsPath);
		
				// Clearing first keeps the repeated calls made after each save from stacking
				// duplicate nodes.
				treePlaylist.Nodes.Clear();
				
				DataRow rowEmsFile = dsEms.Tables["EMSFile"].Rows[0];

				// Add EMSFile
				TreeNode nodeEmsFile = new TreeNode();
				nodeEmsFile.Value = "EMSFile";
				nodeEmsFile.Text = string.Format("<b>File</b> - {0}", HttpUtility.HtmlEncode(Request.QueryString["File"]));
				treePlaylist.Nodes.Add(nodeEmsFile);

				// Add EScreen
				DataRow rowEScreen = dsEms.Tables["EScreen"].Rows[0];
				TreeNode nodeEScreen = new TreeNode();
				nodeEScreen.Value = "EScreen";
				nodeEScreen.Text = string.Format("<b>Screen</b> - Width:{0} x Height:{1}", rowEScreen["Width"].ToString(), rowEScreen["Height"].ToString());			
				nodeEmsFile.ChildNodes.Add(nodeEScreen);

				// Add EFrame and the PlayItem List									
				foreach(DataRow rowEFrame in dsEms.Tables["EFrame"].Rows)
				{									
					TreeNode nodeEFrame = new TreeNode();
					nodeEFrame.Text = string.Format("<b>Frame</b> - Position ({0},{1}) Size ({2},{3})", 					
																	rowEFrame["Left"].ToString(),
																	rowEFrame["Top"].ToString(),
		                                                            rowEFrame["Width"].ToString(),
		                                                            rowEFrame["Height"].ToString());
					nodeEFrame.Value = rowEFrame["FrameID"].ToString();
					nodeEScreen.ChildNodes.Add(nodeEFrame);

					// List the PlayItems associated with EFrame;
					foreach(DataRow rowPlayItem in dsEms.Tables["PlayItem"].Rows)
					{
						// Play items are matched to frames by numeric FrameID, so "03" and "3"
						// compare equal. Each frame scans every PlayItem row, so items appear in
						// file row order rather than sorted by Order.
						if(Convert.ToInt32(rowPlayItem["FrameID"])== Convert.ToInt32(rowEFrame["FrameID"]))
						{
							TreeNode nodePlayItem = new TreeNode();
							nodePlayItem.Text = string.Format("<b>Media</b> - {0}, {1} seconds", rowPlayItem["FileName"].ToString(), rowPlayItem["Delay"].ToString());
							nodePlayItem.Value = rowPlayItem["PlayItemID"].ToString();		
							nodeEFrame.ChildNodes.Add(nodePlayItem);
						}
					}					
				}
				treePlaylist.ExpandAll();
			}
			catch
			{
				// Any missing table, missing column or malformed XML ends here with one generic
				// message.
				lblError.Text = "The EMS Playlist file may contain errors or is invalid";
			}
		}
		#endregion UpdateView

		#region LoadFiles
		/// <summary>
		/// Appends every file under root to arrFiles, depth first, recording each name relative to
		/// the starting folder. Example: with root media and a file media\promo\a.jpg, the
		/// recursive call passes relative "promo\", so FileName becomes promo\a.jpg while PathName
		/// keeps the full path.
		/// </summary>
		private void LoadFiles(System.Collections.Generic.List<FileData> arrFiles, string root, bool plugin, string relative = "")
		{
			string[] arrFile;

			// In plugin mode only *.plugin files are listed, at every level; otherwise all files
			// are taken.
			arrFile = plugin ? System.IO.Directory.GetFiles(root, "*.plugin") : System.IO.Directory.GetFiles(root);

			foreach (string s in arrFile)
			{
				// Files ending in .db are skipped in both modes.
				if (!s.EndsWith(".db"))
				{
					// Create a new FileInfo object
					System.IO.FileInfo fi = new System.IO.FileInfo(s);

					// Instantiate a FileData
					FileData fd		= new FileData();
					fd.FileName		= relative + fi.Name;
					fd.PathName		= fi.FullName;
					fd.FileSize		= fi.Length;
					fd.LastModified	= fi.LastWriteTime;
					arrFiles.Add(fd);
				}
			}

			foreach (string s in System.IO.Directory.GetDirectories(root))
			{
				// The relative prefix is built with a backslash, which is the form the dropdown
				// values take.
				LoadFiles(arrFiles, s, plugin, relative + System.IO.Path.GetFileName(s) + "\\");
			}
		}
		#endregion LoadFiles

		#region UpdateMediaFile
		/// <summary>
		/// Lists media and plugin files together in the dropdown, sorted by name through
		/// CompareFileData and placed behind a "-" placeholder. A failure in either folder scan,
		/// such as a missing folder, puts its message in lblError before the dropdown is touched.
		/// </summary>
		private void UpdateMediaFile()
		{			
			try
			{		
				System.Collections.Generic.List<FileData> arrFile = new System.Collections.Generic.List<FileData>();

				LoadFiles(arrFile, Global.MEDIA_PATH, false);				
				LoadFiles(arrFile, Global.PLUGIN_PATH, true);			

				// Sort the data
				CompareFileData myFileCompare = new CompareFileData();
				myFileCompare.SortField = CompareFileData.SortOrder.sFilename;
				arrFile.Sort(myFileCompare);

				// Add the filenames to the dropMediaFile
				dropMediaFile.Items.Clear();
				// GetMediaFile treats this "-" value as no selection.
				dropMediaFile.Items.Add(new ListItem("Select Media File", "-"));
				foreach(FileData fileitem in arrFile)
				{
					dropMediaFile.Items.Add(new ListItem(fileitem.FileName, fileitem.FileName));
				}
			}
			catch(Exception ex) 
			{
				lblError.Text = ex.Message;
			}	
		}
		#endregion UpdateMediaFile

		#region SetMediaFile
		/// <summary>
		/// Selects the stored file name in the dropdown. Setting SelectedValue to a value that is
		/// not in the list throws, so an unknown name falls back to the placeholder and shows a
		/// warning instead of failing the whole selection handler.
		/// </summary>
		private void SetMediaFile(string strMediaFile)
		{
			try
			{
				dropMediaFile.SelectedValue = strMediaFile;
				lblFileNotFound.Visible = false;			
			}
			catch
			{
				dropMediaFile.SelectedIndex = 0;						
				lblFileNotFound.Text = "Warning: File " + strMediaFile + " not found.";
				lblFileNotFound.Visible = true;
			}
		}
		#endregion SetMediaFile

		#region GetMediaFile
		/// <summary>
		/// Throws while the placeholder is selected. btnSave calls this before WriteXml, so the
		/// exception aborts the save and leaves the file untouched.
		/// </summary>
		private string GetMediaFile()
		{
			if(dropMediaFile.SelectedValue!="-") return dropMediaFile.SelectedValue;
				else throw new Exception("Please select a valid Media file to proceed.");
		}
		#endregion GetMediaFile

		#region GetPlaylistFilePath
		/// <summary>
		/// Resolves the requested name against the playlist folder, or against the current
		/// directory when none is set, and returns null if the result falls outside that folder.
		/// Example: base C:\lists with File a.xml gives C:\lists\a.xml, while File ..\b.xml
		/// resolves to C:\b.xml, which does not start with C:\lists\ and so yields null.
		/// </summary>
		private string GetPlaylistFilePath(string strFile)
		{
			string strBase = System.IO.Path.GetFullPath(string.IsNullOrEmpty(Global.PLAYLIST_PATH) ? "." : Global.PLAYLIST_PATH);
			string strPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(strBase, strFile));
			// The trailing separator stops a sibling such as C:\lists2\x.xml from passing the
			// prefix test against C:\lists. A rooted File value replaces the base in Combine and
			// is rejected by the same test.
			if(!strBase.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
				strBase += System.IO.Path.DirectorySeparatorChar;
			if(!strPath.StartsWith(strBase, StringComparison.OrdinalIgnoreCase))
				return null;
			return strPath;
		}
		#endregion GetPlaylistFilePath

		#region "EVENTS"
		/// <summary>
		/// Shows the one property table that matches the selected node's depth and fills it from a
		/// fresh read of the file. It also sets which buttons apply: only the screen can gain
		/// frames, only a frame can gain play items, and only frames and play items can be deleted.
		/// A null selection or bad data ends in the catch and shows its message.
		/// </summary>
		protected void treePlaylist_SelectedNodeChanged(object sender, System.EventArgs e)
		{
			try
			{
				// Check the filename			
				string strEmsPath = GetPlaylistFilePath(Request.QueryString["File"]);
				if(!System.IO.File.Exists(strEmsPath))
				{
					throw new Exception("File <b>"+HttpUtility.HtmlEncode(Request.QueryString["File"])+"</b> not found"); 
				}

				// Open the file
				System.Data.DataSet dsEms = new DataSet("EMSApp");
				dsEms.ReadXml(strEmsPath);

				// <List the properties>
				TreeNode treenode = treePlaylist.SelectedNode;
				// Each case toggles the four tables and the buttons before reading rows, so the
				// layout still changes even if a row lookup fails afterwards.
				switch(treenode.Depth)
				{
					case 0:
					{
						tblEmsFile.Visible = true;
						tblEScreen.Visible = false;
						tblEFrame.Visible = false;
						tblPlayItem.Visible = false;
						btnDelete.Enabled = false;
						btnNewFrame.Visible = false;
						btnNewPlayitem.Visible = false;
						
						DataRow rowEmsFile = dsEms.Tables["EMSFile"].Rows[0];
						lblFile.Text = HttpUtility.HtmlEncode(Request.QueryString["File"]);
						txtAuthor.Text = Convert.ToString(rowEmsFile["Author"]);
						lblDateCreated.Text = Convert.ToString(rowEmsFile["DateCreated"]);
						txtComments.Text = Convert.ToString(rowEmsFile["Comments"]);
						txtContent.Text = Convert.ToString(rowEmsFile["ContentType"]);
					}
						break;
					case 1:
					{
						tblEmsFile.Visible = false;
						tblEScreen.Visible = true;
						tblEFrame.Visible = false;
						tblPlayItem.Visible = false;
						btnDelete.Enabled = false;
						btnNewFrame.Visible = true;
						btnNewPlayitem.Visible = false;

						DataRow rowEScreen = dsEms.Tables["EScreen"].Rows[0];
						chkWide.Checked = Convert.ToBoolean(rowEScreen["Wide"]);			
						chkResizable.Checked = Convert.ToBoolean(rowEScreen["Resizable"]);			
						txtSWidth.Text = Convert.ToString(rowEScreen["Width"]);
						txtSHeight.Text = Convert.ToString(rowEScreen["Height"]);
						txtR.Text = Convert.ToString(rowEScreen["BackColorR"]);
						txtG.Text = Convert.ToString(rowEScreen["BackColorG"]);
						txtB.Text = Convert.ToString(rowEScreen["BackColorB"]);
					}
						break;
					case 2:
					{
						tblEmsFile.Visible = false;
						tblEScreen.Visible = false;
						tblEFrame.Visible = true;
						tblPlayItem.Visible = false;
						btnDelete.Enabled = true;
						// The browser cancels the postback when the user declines the confirm
						// prompt.
						btnDelete.Attributes.Add("onclick", "return confirm('Are you sure you want to remove this Frame?');");
						btnNewFrame.Visible = false;
						btnNewPlayitem.Visible = true;

						// Search for the current FrameID
						foreach(DataRow rowEFrame in dsEms.Tables["EFrame"].Rows)
						{
							// Compared as integers because the node value is the FrameID text; the
							// first matching row wins.
							if(Convert.ToInt32(rowEFrame["FrameID"])==Convert.ToInt32(treenode.Value))
							{
								// The direct string cast works because ReadXml without a schema
								// infers every column as text.
								lblFrameID.Text = (string)rowEFrame["FrameID"];
								txtLeft.Text = Convert.ToString(rowEFrame["Left"]);
								txtTop.Text = Convert.ToString(rowEFrame["Top"]);
								txtWidth.Text = Convert.ToString(rowEFrame["Width"]);
								txtHeight.Text = Convert.ToString(rowEFrame["Height"]);
								txtFDelay.Text = Convert.ToString(rowEFrame["Delay"]);
								chkShuffle.Checked = Convert.ToBoolean(rowEFrame["Shuffle"]);
								txtRepeat.Text = Convert.ToString(rowEFrame["Repeat"]);
								break;
							}
						}			
					}
						break;
					case 3:
					{
						tblEmsFile.Visible = false;
						tblEScreen.Visible = false;
						tblEFrame.Visible = false;
						tblPlayItem.Visible = true;						
						btnDelete.Enabled = true;
						btnDelete.Attributes.Add("onclick", "return confirm('Are you sure you want to remove this PlayItem?');");
						btnNewFrame.Visible = false;
						btnNewPlayitem.Visible = false;

						// Search for the current PlayItemID
						foreach(DataRow rowPlayItem in dsEms.Tables["PlayItem"].Rows)
						{
							if(Convert.ToInt32(rowPlayItem["PlayItemID"])==Convert.ToInt32(treenode.Value))
							{
								lblPlayItemID.Text = (string)rowPlayItem["PlayItemID"];
								lblFrameID2.Text = (string)rowPlayItem["FrameID"];
								// Selects the stored file name in the media dropdown, or shows a
								// warning when that name is not listed.
								SetMediaFile(Convert.ToString(rowPlayItem["Filename"]));
								txtDelay.Text = Convert.ToString(rowPlayItem["Delay"]);
								txtOrder.Text = Convert.ToString(rowPlayItem["Order"]);
								break;
							}
						}												
					}
						break;
				}
				// </List the properties>
			}
			catch(Exception ex) 
			{
				lblError.Text = ex.Message;
			}	
		}
		#endregion

		#region Button Events
		/// <summary>
		/// Copies the form for the selected node back into its row and writes the whole DataSet
		/// over the file. Every number is parsed with Convert.ToInt32 before WriteXml, so a
		/// non-numeric entry throws a FormatException and nothing is written. After writing, it
		/// rebuilds the tree and reselects the same node by its value path.
		/// </summary>
		private void btnSave_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Check the filename			
				string strEmsPath = GetPlaylistFilePath(Request.QueryString["File"]);
				if(!System.IO.File.Exists(strEmsPath))
				{
					throw new Exception("File <b>"+HttpUtility.HtmlEncode(Request.QueryString["File"])+"</b> not found"); 
				}

				// Open the file
				System.Data.DataSet dsEms = new DataSet("EMSApp");
				dsEms.ReadXml(strEmsPath);

				// <Save the properties>
				TreeNode node = treePlaylist.SelectedNode;

				switch(node.Depth)
				{
					case 0:
						DataRow rowEmsFile = dsEms.Tables["EMSFile"].Rows[0];
						// The label holds HTML-encoded text, so decoding restores the raw name
						// before it is stored in the FileName column.
						rowEmsFile["FileName"] = HttpUtility.HtmlDecode(lblFile.Text);					
						rowEmsFile["Author"] = txtAuthor.Text;					
						rowEmsFile["Comments"] = txtComments.Text;					
						rowEmsFile["ContentType"] = txtContent.Text;					
						break;
					case 1:
						DataRow rowEScreen = dsEms.Tables["EScreen"].Rows[0];
						rowEScreen["Wide"] = chkWide.Checked;			
						rowEScreen["Resizable"] = chkResizable.Checked;			
						rowEScreen["Width"] = Convert.ToInt32(txtSWidth.Text);			
						rowEScreen["Height"] = Convert.ToInt32(txtSHeight.Text);			
						rowEScreen["BackColorR"] = Convert.ToInt32(txtR.Text);			
						rowEScreen["BackColorG"] = Convert.ToInt32(txtG.Text);			
						rowEScreen["BackColorB"] = Convert.ToInt32(txtB.Text);			
						break;
					case 2:
						// Search for the current FrameID
						foreach(DataRow rowEFrame in dsEms.Tables["EFrame"].Rows)
						{
							if(Convert.ToInt32(rowEFrame["FrameID"])==Convert.ToInt32(node.Value))
							{
								rowEFrame["Left"] = Convert.ToInt32(txtLeft.Text);
								rowEFrame["Top"] = Convert.ToInt32(txtTop.Text);
								rowEFrame["Width"] = Convert.ToInt32(txtWidth.Text);
								rowEFrame["Height"] = Convert.ToInt32(txtHeight.Text);
								rowEFrame["Delay"] = Convert.ToInt32(txtFDelay.Text);
								rowEFrame["Shuffle"] = chkShuffle.Checked;
								rowEFrame["Repeat"] = Convert.ToInt32(txtRepeat.Text);
								break;
							}
						}													
						break;
					case 3:
						// Search for the current PlayItemID
						foreach(DataRow rowPlayItem in dsEms.Tables["PlayItem"].Rows)
						{
							if(Convert.ToInt32(rowPlayItem["PlayItemID"])==Convert.ToInt32(node.Value))
							{
								rowPlayItem["Filename"] = GetMediaFile();
								rowPlayItem["Delay"] = Convert.ToInt32(txtDelay.Text);
								rowPlayItem["Order"] = Convert.ToInt32(txtOrder.Text);															
								break;
							}
						}						
						break;
				}
				// </Save the properties>

				dsEms.WriteXml(strEmsPath);
				lblError.Text = "File was saved on " + System.DateTime.Now.ToString() + ".";
				lblFileNotFound.Visible = false;

				// Ok, I don't know how to get back the current node to refresh the tree, so this is
				// a slightly more complex way of doing this.
				string selectedValue = node.ValuePath;							
				UpdateView();

				TreeNode result = treePlaylist.FindNode(selectedValue);
				if(result!=null)
					result.Select();

				// Rerunning the handler refreshes the form from the file that was just written.
				treePlaylist_SelectedNodeChanged(null, null);
			}
			catch(Exception ex) 
			{
				lblError.Text = ex.Message;
			}	
		}

		/// <summary>
		/// Appends a frame with the next FrameID and fixed defaults: origin 0,0, size 1024 by 768,
		/// delay 10, no shuffle and repeat 0. This happens only when the screen node is selected;
		/// otherwise the thrown message is shown and nothing is written.
		/// </summary>
		private void btnNewFrame_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Check the filename			
				string strEmsPath = GetPlaylistFilePath(Request.QueryString["File"]);
				if(!System.IO.File.Exists(strEmsPath))
				{
					throw new Exception("File <b>"+HttpUtility.HtmlEncode(Request.QueryString["File"])+"</b> not found"); 
				}

				// Open the file
				System.Data.DataSet dsEms = new DataSet("EMSApp");
				dsEms.ReadXml(strEmsPath);

				// <Save the properties>
				TreeNode node = treePlaylist.SelectedNode;

				if(node.Depth==1)	// EScreen
				{
					int intMaxFrameID = 0;
					foreach(DataRow rowEFrame in dsEms.Tables["EFrame"].Rows)
					{
						// Example: existing FrameIDs 1, 2 and 5 give a maximum of 5, so the new
						// frame gets 6; with no frames it gets 1.
						if(Convert.ToInt32(rowEFrame["FrameID"])>intMaxFrameID)
						{
							intMaxFrameID = Convert.ToInt32(rowEFrame["FrameID"]);
						}
					}
					intMaxFrameID = intMaxFrameID + 1;

					DataRow rowNewFrame;							
					rowNewFrame = dsEms.Tables["EFrame"].NewRow();					
					rowNewFrame["FrameID"] = intMaxFrameID;
					rowNewFrame["Left"] = 0;
					rowNewFrame["Top"] = 0;
					rowNewFrame["Width"] = 1024;
					rowNewFrame["Height"] = 768;
					rowNewFrame["Delay"] = 10;
					rowNewFrame["Shuffle"] = false;
					rowNewFrame["Repeat"] = 0;
					dsEms.Tables["EFrame"].Rows.Add(rowNewFrame);
				}
				else
				{
					throw new Exception("New Frame can only be added to a Screen object."); 
				}

				dsEms.WriteXml(strEmsPath);
				lblError.Text = "File was saved on " + System.DateTime.Now.ToString() + ".";
				lblFileNotFound.Visible = false;
			
				// Ok, I don't know how to get back the current node to refresh the tree, so this is
				// a slightly more clumsy way of doing this.
				string selectedValue = node.ValuePath;							
				UpdateView();

				TreeNode result = treePlaylist.FindNode(selectedValue);
				if(result!=null)
					result.Select();

				treePlaylist_SelectedNodeChanged(null, null);
			}
			catch(Exception ex) 
			{
				lblError.Text = ex.Message;
			}	
		}

		/// <summary>
		/// Adds a play item with sample.jpg and a delay of 10 to the selected frame. Its id is one
		/// above the highest PlayItemID in the whole file, while its Order is one above the highest
		/// Order within this frame only.
		/// </summary>
		private void btnNewPlayitem_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Check the filename			
				string strEmsPath = GetPlaylistFilePath(Request.QueryString["File"]);
				if(!System.IO.File.Exists(strEmsPath))
				{
					throw new Exception("File <b>"+HttpUtility.HtmlEncode(Request.QueryString["File"])+"</b> not found"); 
				}

				// Open the file
				System.Data.DataSet dsEms = new DataSet("EMSApp");
				dsEms.ReadXml(strEmsPath);

				// <Save the properties>
				TreeNode node = treePlaylist.SelectedNode;

				if(node.Depth==2)	// EFrame
				{
					int intCurrentFrameID = Convert.ToInt32(node.Value);
					int intMaxPlayItemID = 0;
					int intMaxOrder = 0;
					foreach(DataRow rowPlayItem in dsEms.Tables["PlayItem"].Rows)
					{
						// Example: given rows (id 1, frame 1, order 1), (id 4, frame 2, order 3)
						// and (id 2, frame 1, order 2), adding to frame 1 gives id 5 and order 3.
						if(Convert.ToInt32(rowPlayItem["PlayItemID"])>intMaxPlayItemID)
							intMaxPlayItemID = Convert.ToInt32(rowPlayItem["PlayItemID"]);

						if(Convert.ToInt32(rowPlayItem["FrameID"])==intCurrentFrameID)
							if(Convert.ToInt32(rowPlayItem["Order"])>intMaxOrder)
								intMaxOrder = Convert.ToInt32(rowPlayItem["Order"]);
					}
					intMaxPlayItemID = intMaxPlayItemID + 1;
					intMaxOrder = intMaxOrder + 1;

					DataRow rowNewPlayItem;							
					rowNewPlayItem = dsEms.Tables["PlayItem"].NewRow();					
					rowNewPlayItem["PlayItemID"] = intMaxPlayItemID;
					rowNewPlayItem["FrameID"] = Convert.ToInt32(node.Value);
					// If sample.jpg is not in the media list, selecting the new item shows the
					// not-found warning until another file is chosen and saved.
					rowNewPlayItem["FileName"] = "sample.jpg";
					rowNewPlayItem["Delay"] = 10;
					rowNewPlayItem["Order"] = intMaxOrder;
					dsEms.Tables["PlayItem"].Rows.Add(rowNewPlayItem);
				}
				else
				{
					throw new Exception("New PlayItem can only be added to a Frame object."); 
				}

				dsEms.WriteXml(strEmsPath);
				lblError.Text = "File was saved on " + System.DateTime.Now.ToString() + ".";
				lblFileNotFound.Visible = false;
			
				// Ok, I don't know how to get back the current node to refresh the tree, so this is
				// a slightly more clumsy way of doing this.
				string selectedValue = node.ValuePath;							
				UpdateView();

				TreeNode result = treePlaylist.FindNode(selectedValue);
				if(result!=null)
					result.Select();

				treePlaylist_SelectedNodeChanged(null, null);
			}
			catch(Exception ex) 
			{
				lblError.Text = ex.Message;
			}	
		}
		
		/// <summary>
		/// Removes either the selected frame together with all its play items, or the selected play
		/// item, then writes the file. Selection returns to the file node, because the deleted
		/// node's path no longer exists. The screen and file nodes reach the default case and
		/// throw.
		/// </summary>
		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Check the filename			
				string strEmsPath = GetPlaylistFilePath(Request.QueryString["File"]);
				if(!System.IO.File.Exists(strEmsPath))
				{
					throw new Exception("File <b>"+HttpUtility.HtmlEncode(Request.QueryString["File"])+"</b> not found"); 
				}

				// Open the file
				System.Data.DataSet dsEms = new DataSet("EMSApp");
				dsEms.ReadXml(strEmsPath);

				TreeNode node = treePlaylist.SelectedNode;

				switch(node.Depth)
				{
					case 2:	// EFrame
						// Refuses when this is the only frame in the file.
						if(dsEms.Tables["EFrame"].Rows.Count<=1) // Make sure that there is at least 1 TableFrame
						{
							throw new Exception("You cannot delete the last Frame."); 
						}
						int intCurrentFrameID = Convert.ToInt32(node.Value);

						// Delete EFrame
						foreach(DataRow rowEFrame in dsEms.Tables["EFrame"].Rows)
						{
							if(Convert.ToInt32(rowEFrame["FrameID"])==intCurrentFrameID)
							{
								// The break follows the removal at once, so the enumeration never
								// advances over the changed collection.
								dsEms.Tables["EFrame"].Rows.Remove(rowEFrame);
								break;
							}
						}

						// Delete the associated PlayItem where the FrameID matches
						System.Collections.ArrayList arrPlayItem = new System.Collections.ArrayList();
						foreach(DataRow rowPlayItem in dsEms.Tables["PlayItem"].Rows)
						{
							if(Convert.ToInt32(rowPlayItem["FrameID"])==intCurrentFrameID)
							{
								arrPlayItem.Add(rowPlayItem);			
							}
						}													
						foreach(DataRow rowPlayItem in arrPlayItem)	// Delete PlayItem that has been marked earlier
						{
							dsEms.Tables["PlayItem"].Rows.Remove(rowPlayItem);
						}
						break;
					case 3:	// PlayItem
						// The count covers play items across all frames, so the last item of one
						// frame can still be deleted while other frames have items.
						if(dsEms.Tables["PlayItem"].Rows.Count<=1) // Make sure that there is at least 1 PlayItem
						{
							throw new Exception("You cannot delete the last Media file."); 
						}
						int intCurrentPlayItemID = Convert.ToInt32(node.Value);

						// Delete PlayItem
						foreach(DataRow rowPlayItem in dsEms.Tables["PlayItem"].Rows)
						{
							if(Convert.ToInt32(rowPlayItem["PlayItemID"])==intCurrentPlayItemID)
							{
								dsEms.Tables["PlayItem"].Rows.Remove(rowPlayItem);
								break;
							}
						}
						break;
					default:
						throw new Exception("This item cannot be deleted."); 
				}

				dsEms.WriteXml(strEmsPath);
				lblError.Text = "File was saved on " + System.DateTime.Now.ToString() + ".";
				lblFileNotFound.Visible = false;
			
				// Refresh the tree and select the file node again.
				UpdateView();

				TreeNode result = treePlaylist.FindNode("EMSFile");
				if(result!=null)
					result.Select();

				treePlaylist_SelectedNodeChanged(null, null);
			}
			catch(Exception ex) 
			{
				lblError.Text = ex.Message;
			}	
		}	
		#endregion

	}
}
