/*
 * Loads a single-row XML screen descriptor into a ScreenDescriptor, shows its values in the page's
 * form, and writes edited values back to the same file. Page_Load fills the form only on the first
 * request, after a login check. The Update button first saves the form through WriteScreenFile and
 * then reloads the file through UpdateView, so the form shows the values as they read back from
 * disk. ReadScreenFile and WriteScreenFile use the same column names, and ReadScreenFile treats
 * four trailing columns as optional.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
namespace Eltador
{
	public class screen : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.TextBox txtScrName;
		protected System.Web.UI.WebControls.TextBox txtWinScrIndex;
		protected System.Web.UI.WebControls.TextBox txtLeft;
		protected System.Web.UI.WebControls.TextBox txtTop;
		protected System.Web.UI.WebControls.TextBox txtWidth;
		protected System.Web.UI.WebControls.TextBox txtHeight;
		protected System.Web.UI.WebControls.TextBox txtBackColorR;
		protected System.Web.UI.WebControls.TextBox txtBackColorG;
		protected System.Web.UI.WebControls.TextBox txtBackColorB;
		protected System.Web.UI.WebControls.TextBox txtHostname;
		protected System.Web.UI.WebControls.TextBox txtPortNo;
		protected System.Web.UI.WebControls.TextBox txtComPort;
		protected System.Web.UI.WebControls.CheckBox chkRestartOnPublish;
		protected System.Web.UI.WebControls.TextBox txtLiveCaptureTimerDelay;
		protected System.Web.UI.WebControls.CheckBox chkQuitIfPortTaken;
		protected System.Web.UI.WebControls.CheckBox chkKillViaTakenPort;
		protected System.Web.UI.WebControls.Button btnUpdate;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
	
		/// <summary>
		/// Filled by ReadScreenFile on each UpdateView call; the page reads it straight back into
		/// the form controls.
		/// </summary>
		protected ScreenDescriptor scr = new ScreenDescriptor();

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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
			
		/// <summary>
		/// Response.Redirect ends the response on a failed login, so UpdateView is not reached for
		/// a user who is not logged in.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Verify login state
			if (Global.VerifyLogin() == false)
				Response.Redirect("logout.aspx");
						
			// Check if this page has been called from within itself.
			if (this.Page.IsPostBack == false)
				// No, this call is NOT a result of a post-back.
				UpdateView();
		}
		
		private void UpdateView()
		{
			try
			{
				// ReadScreenFile reports failure only as false, so the specific cause is lost and
				// a generic message is shown with the form left unfilled.
				if (ReadScreenFile(scr,Global.SCREEN_FILE) == false)
				{
					lblError.Text = "There was an error reading from the screen descriptor.<br>Please re-create a new screen descriptor.";
					return;
				}

				txtScrName.Text						= scr.ScrName;
				txtWinScrIndex.Text					= scr.WinScrIndex.ToString();
				txtLeft.Text						= scr.Left.ToString();
				txtTop.Text							= scr.Top.ToString();
				txtWidth.Text						= scr.Width.ToString();
				txtHeight.Text						= scr.Height.ToString();
				txtBackColorR.Text					= scr.BackColorR.ToString();
				txtBackColorG.Text					= scr.BackColorG.ToString();
				txtBackColorB.Text					= scr.BackColorB.ToString();
				txtHostname.Text					= scr.TcpHostname;
				txtPortNo.Text						= scr.TcpPortNo.ToString();
				txtComPort.Text						= scr.ComPort.ToString();
				chkRestartOnPublish.Checked			= scr.RestartOnPublish;
				txtLiveCaptureTimerDelay.Text		= scr.LiveCaptureTimerDelay.ToString();
				chkQuitIfPortTaken.Checked			= scr.QuitIfPortTaken;
				chkKillViaTakenPort.Checked			= scr.KillViaTakenPort;
				// These Session entries and the ViewState name are set only after a successful
				// read, so they always match the file just loaded.
				Session["App_ScrName"]				= scr.ScrName;
				Session["App_TcpHostname"]			= scr.TcpHostname;
				Session["App_TcpPortNo"]			= scr.TcpPortNo;
				ViewState["ScrName"]				= scr.ScrName;
			}
			catch (Exception ex)
			{
				// Clearing the cached screen name keeps the session from holding a name whose load
				// did not finish.
				Session["App_ScrName"]				= null;
				lblError.Text = ex.Message;
			}
		}

		private void btnUpdate_Click(object sender, System.EventArgs e)
		{
			// WriteScreenFile has already put its error text in lblError, so this just stops.
			if (WriteScreenFile(Global.SCREEN_FILE) == false)
				return;

			lblError.Text = "Screen descriptor saved successfully.";

			// Re-reading after the save shows the stored, converted values; if that read fails,
			// its message replaces the success text.
			UpdateView();
		}

		public static bool ReadScreenFile(ScreenDescriptor scr, string strScrFile)
		{
			try
			{
				DataSet dsScreenDescriptor						= new DataSet("EMSScreen");
				dsScreenDescriptor.ReadXml(strScrFile);
				// Only the first row of the first table is used; a file with no rows throws here
				// and the method returns false.
				DataRow dr										= dsScreenDescriptor.Tables[0].Rows[0];

				// WriteXml saves no schema, so ReadXml gives back every column as a string; each
				// value is cast to string and then converted.
				scr.ScrName										= (dr["ScrName"]!=DBNull.Value) ? (string) dr["ScrName"]:"";
				string szTemp									= (dr["WinScrIndex"]!=DBNull.Value) ? (string) dr["WinScrIndex"]:"";
				// A missing WinScrIndex yields "", which Convert.ToInt32 rejects, so the whole
				// read returns false.
				scr.WinScrIndex									= Convert.ToInt32(szTemp);
				szTemp											= (dr["Left"]!=DBNull.Value) ? (string) dr["Left"]:"0";
				scr.Left										= Convert.ToInt32(szTemp);
				szTemp											= (dr["Top"]!=DBNull.Value) ? (string) dr["Top"]:"0";
				scr.Top											= Convert.ToInt32(szTemp);
				szTemp											= (dr["Width"]!=DBNull.Value) ? (string) dr["Width"]:"0";
				scr.Width										= Convert.ToInt32(szTemp);
				szTemp											= (dr["Height"]!=DBNull.Value) ? (string) dr["Height"]:"0";
				scr.Height										= Convert.ToInt32(szTemp);
				szTemp											= (dr["BackColorR"]!=DBNull.Value) ? (string) dr["BackColorR"]:"0";
				// Convert.ToByte limits each colour to 0 to 255; for example "300" throws
				// OverflowException and the read returns false.
				scr.BackColorR									= Convert.ToByte(szTemp);
				szTemp											= (dr["BackColorG"]!=DBNull.Value) ? (string) dr["BackColorG"]:"0";
				scr.BackColorG									= Convert.ToByte(szTemp);
				szTemp											= (dr["BackColorB"]!=DBNull.Value) ? (string) dr["BackColorB"]:"0";
				scr.BackColorB									= Convert.ToByte(szTemp);
				// A missing hostname or port falls back to "localhost" and 5050.
				szTemp											= (dr["TcpHostname"]!=DBNull.Value) ? (string) dr["TcpHostname"]:"localhost";
				scr.TcpHostname									= Convert.ToString(szTemp);
				szTemp											= (dr["TcpPortNo"]!=DBNull.Value) ? (string) dr["TcpPortNo"]:"5050";
				scr.TcpPortNo									= Convert.ToInt32(szTemp);
				szTemp											= (dr["ComPort"]!=DBNull.Value) ? (string) dr["ComPort"]:"0";
				scr.ComPort										= Convert.ToByte(szTemp);
				
				// Files without this column still load; RestartOnPublish then keeps whatever value
				// scr already held.
				if (dsScreenDescriptor.Tables[0].Columns.Contains("RestartOnPublish"))
				{
					szTemp										= (dr["RestartOnPublish"]!=DBNull.Value) ? (string) dr["RestartOnPublish"]:"False";
					scr.RestartOnPublish						= Convert.ToBoolean(szTemp);
				}

				// A missing column gives 1000, but a column that exists with an empty value gives
				// 0.
				if (dsScreenDescriptor.Tables[0].Columns.Contains("LiveCaptureTimerDelay"))
				{
					szTemp										= (dr["LiveCaptureTimerDelay"]!=DBNull.Value) ? (string) dr["LiveCaptureTimerDelay"]:"0";
					scr.LiveCaptureTimerDelay					= Convert.ToInt32(szTemp);
				}
				else
					scr.LiveCaptureTimerDelay = 1000;

				if (dsScreenDescriptor.Tables[0].Columns.Contains("QuitIfPortTaken"))
				{
					szTemp										= (dr["QuitIfPortTaken"]!=DBNull.Value) ? (string) dr["QuitIfPortTaken"]:"False";
					scr.QuitIfPortTaken							= Convert.ToBoolean(szTemp);
				}

				if (dsScreenDescriptor.Tables[0].Columns.Contains("KillViaTakenPort"))
				{
					szTemp										= (dr["KillViaTakenPort"]!=DBNull.Value) ? (string) dr["KillViaTakenPort"]:"False";
					scr.KillViaTakenPort						= Convert.ToBoolean(szTemp);
				}
			}
			catch
			{
				return false;
			}
			
			return true;
		}

		public bool WriteScreenFile(string strScrFile)
		{
			try
			{
				// The DataSet name becomes the XML root element and the table name becomes each
				// row's element; ReadScreenFile finds the data by position, not by these names.
				DataSet dsScreenDescriptor						= new DataSet("EMSScreen");

				// Create new DataTable instance.
				DataTable tblScrDescriptor						= dsScreenDescriptor.Tables.Add("ScreenDescriptor");
			
				// Create columns
				tblScrDescriptor.Columns.Add("ScrName",				Type.GetType("System.String"));
				tblScrDescriptor.Columns.Add("WinScrIndex",			Type.GetType("System.Int32"));
				tblScrDescriptor.Columns.Add("Left",				Type.GetType("System.Int32"));
				tblScrDescriptor.Columns.Add("Top",					Type.GetType("System.Int32"));
				tblScrDescriptor.Columns.Add("Width",				Type.GetType("System.Int32"));
				tblScrDescriptor.Columns.Add("Height",				Type.GetType("System.Int32"));
				// The colours are stored as Int32 here but read back with Convert.ToByte, so the
				// form values are converted to bytes before they are saved.
				tblScrDescriptor.Columns.Add("BackColorR",			Type.GetType("System.Int32"));
				tblScrDescriptor.Columns.Add("BackColorG",			Type.GetType("System.Int32"));
				tblScrDescriptor.Columns.Add("BackColorB",			Type.GetType("System.Int32"));
				tblScrDescriptor.Columns.Add("TcpHostname",			Type.GetType("System.String"));
				tblScrDescriptor.Columns.Add("TcpPortNo",			Type.GetType("System.Int32"));
				tblScrDescriptor.Columns.Add("ComPort",				Type.GetType("System.Int32"));
				tblScrDescriptor.Columns.Add("RestartOnPublish",	Type.GetType("System.Boolean"));
				tblScrDescriptor.Columns.Add("LiveCaptureTimerDelay", Type.GetType("System.Int32"));
				tblScrDescriptor.Columns.Add("QuitIfPortTaken",		Type.GetType("System.Boolean"));
				tblScrDescriptor.Columns.Add("KillViaTakenPort",	Type.GetType("System.Boolean"));
                
				// Create a new Row
				DataRow myNewRow								= tblScrDescriptor.NewRow();

				// Add new values to the Row
				myNewRow["ScrName"]								= txtScrName.Text;
				// Each conversion runs before WriteXml, so an empty or non-numeric box throws and
				// the existing file is left as it was.
				myNewRow["WinScrIndex"]							= Convert.ToInt32(txtWinScrIndex.Text);
				myNewRow["Left"]								= Convert.ToInt32(txtLeft.Text);
				myNewRow["Top"]									= Convert.ToInt32(txtTop.Text);
				myNewRow["Width"]								= Convert.ToInt32(txtWidth.Text);
				myNewRow["Height"]								= Convert.ToInt32(txtHeight.Text);
				myNewRow["BackColorR"]							= Convert.ToByte(txtBackColorR.Text);
				myNewRow["BackColorG"]							= Convert.ToByte(txtBackColorG.Text);
				myNewRow["BackColorB"]							= Convert.ToByte(txtBackColorB.Text);
				myNewRow["TcpHostname"]							= Convert.ToString(txtHostname.Text);
				// The string is converted to the Int32 column type when assigned, so a non-numeric
				// port also fails here.
				myNewRow["TcpPortNo"]							= Convert.ToString(txtPortNo.Text);
				myNewRow["ComPort"]								= Convert.ToByte(txtComPort.Text);
				myNewRow["RestartOnPublish"]					= chkRestartOnPublish.Checked;
				myNewRow["LiveCaptureTimerDelay"]				= Convert.ToInt32(txtLiveCaptureTimerDelay.Text);
				myNewRow["QuitIfPortTaken"]						= chkQuitIfPortTaken.Checked;
				myNewRow["KillViaTakenPort"]					= chkKillViaTakenPort.Checked;

				// Add the Row to the DataTable
				tblScrDescriptor.Rows.Add(myNewRow);
				
				// Write the DataSet content to XML
				dsScreenDescriptor.WriteXml(strScrFile);
				
				// Notify all screens to refresh their state
				Global.SendCmdToScr("REFRESH_SCREEN");
			}
			catch (Exception eEx)
			{
				// The message is shown on the page, and the false result stops btnUpdate_Click
				// before it reports success.
				lblError.Text = eEx.Message;
				return false;
			}
			
			return true;
		}

	}
}
