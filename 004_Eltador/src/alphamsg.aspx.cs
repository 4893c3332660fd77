/*
 * Composes messages for an LED sign and keeps a history of sent ones. Transmit writes the single
 * current message to the LED message file and records it at the head of the history in the storage
 * message file; the grid shows that history, edit loads an entry back into the form and delete
 * removes it. The history is rewritten whole with IDs renumbered from 1, so grid keys hold only
 * until the next write.
 */
namespace Eltador
{
	using System;
	using System.IO;
	using System.Data;
	using System.Drawing;
	using System.Web;
	using System.Collections;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	///		Summary description for WebForm4.
	/// </summary>
	public class alphamsg : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Button btnTransmit;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.TextBox txtMessage;
		protected System.Web.UI.WebControls.Button btnClear;
		protected System.Web.UI.WebControls.TextBox txtR;
		protected System.Web.UI.WebControls.TextBox txtG;
		protected System.Web.UI.WebControls.TextBox txtB;
		protected System.Web.UI.WebControls.DataGrid MyGrid;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if(!Global.VerifyLogin())
			{
				// Response.Redirect ends the response here, so requests without a login never
				// reach the code below.
				Response.Redirect("logout.aspx");
			}

			if(!Page.IsPostBack)
			{
				UpdateView();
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
			this.btnTransmit.Click += new System.EventHandler(this.btnTransmit_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
			this.MyGrid.EditCommand += new DataGridCommandEventHandler(this.MyGrid_EditCommand);
			this.MyGrid.DeleteCommand += new DataGridCommandEventHandler(this.MyGrid_DeleteCommand);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		protected void UpdateView()
		{
			try
			{
				MyGrid.DataSource = ReadAllMessages();
				MyGrid.DataKeyField = "MessageID";
				MyGrid.DataBind();
			}
			catch(Exception exc)
			{
				lblError.Text = exc.Message;
			}
		}

		/// <summary>
		/// The file is written without a schema, so ReadXml infers every column as text; hence the
		/// string casts and the conversion of MessageID. Any failure, including a missing file or
		/// column, yields an empty list instead of an error.
		/// </summary>
		protected ArrayList ReadAllMessages()
		{
			try
			{
				if(!File.Exists(Global.STORAGE_MSG_FILE))
				{
					throw new Exception("Data file not found");
				}

				// read data
				DataSet ds = new DataSet("EMS");
				ds.ReadXml(Global.STORAGE_MSG_FILE);

				// initialize
				ArrayList Messages = new ArrayList();

				foreach(DataRow dr in ds.Tables[0].Rows)
				{
					AlphaMessage msg = new AlphaMessage();
					msg.MessageID = Convert.ToInt32((string) dr["MessageID"]);
					msg.Message = (string) dr["Message"];
					msg.Color = (string) dr["Color"];
					msg.Font = (string) dr["Font"];
					msg.Mode = (string) dr["Mode"];
					msg.Special = (string) dr["Special"];
					msg.Position = (string) dr["Position"];
					Messages.Add(msg);
				}

				return Messages;
			}
			catch
			{
				// ignore all errors
				return new ArrayList();
			}
		}
		
		/// <summary>
		/// IDs are assigned 1, 2, 3 in list order, discarding the stored ones, so the head of the
		/// list becomes ID 1.
		/// </summary>
		protected void WriteAllMessages(ArrayList messages)
		{
			// initialize Dataset
			DataSet ds = new DataSet("EMS");
			DataTable dt = ds.Tables.Add("AlphaMessage");
			dt.Columns.Add("MessageID", Type.GetType("System.Int32"));
			dt.Columns.Add("Message", Type.GetType("System.String"));
			dt.Columns.Add("Color", Type.GetType("System.String"));
			dt.Columns.Add("Font", Type.GetType("System.String"));
			dt.Columns.Add("Mode", Type.GetType("System.String"));
			dt.Columns.Add("Special", Type.GetType("System.String"));
			dt.Columns.Add("Position", Type.GetType("System.String"));

			int i = 1;
			foreach(AlphaMessage msg in messages)
			{
				DataRow dr = dt.NewRow();
				dr["MessageID"] = i++;
				dr["Message"] = msg.Message;
				dr["Color"] = msg.Color;
				dr["Font"] = msg.Font;
				dr["Mode"] = msg.Mode;
				dr["Special"] = msg.Special;
				dr["Position"] = msg.Position;
				dt.Rows.Add(dr);
			}

			ds.WriteXml(Global.STORAGE_MSG_FILE);
		}
		
		private void btnTransmit_Click(object sender, System.EventArgs e)
		{
			try
			{
				// initialize Dataset
				DataSet ds = new DataSet("EMS");
				DataTable dt = ds.Tables.Add("AlphaMessage");
				dt.Columns.Add("MessageID", Type.GetType("System.Int32"));
				dt.Columns.Add("Message", Type.GetType("System.String"));
				dt.Columns.Add("Color", Type.GetType("System.String"));
				dt.Columns.Add("Font", Type.GetType("System.String"));
				dt.Columns.Add("Mode", Type.GetType("System.String"));
				dt.Columns.Add("Special", Type.GetType("System.String"));
				dt.Columns.Add("Position", Type.GetType("System.String"));

				// convert the Colors
				int R = SafeConvert(txtR.Text);
				int G = SafeConvert(txtG.Text);
				int B = SafeConvert(txtB.Text);
				// x2 pads each channel to at least two lowercase hex digits: 255, 128, 0 gives
				// ff8000, stored as 0xff8000. Inputs are not limited to 0..255, and a larger
				// number adds digits.
				string strHexColor = string.Format("{0:x2}{1:x2}{2:x2}", R, G, B);

				DataRow dr = dt.NewRow();
				AlphaMessage msg = new AlphaMessage();
				dr["MessageID"] = msg.MessageID = 0;
				dr["Message"] = msg.Message = txtMessage.Text;
				dr["Color"] = msg.Color = "0x" + strHexColor;
				dr["Font"] = msg.Font = "";
				dr["Mode"] = msg.Mode = "";
				dr["Special"] = msg.Special = "";
				dr["Position"] = msg.Position = "";
				dt.Rows.Add(dr);

				// write transmit message to temp file
				ds.WriteXml(Global.LED_MSG_FILE);

				// redraw grid
				ArrayList Messages = ReadAllMessages();

				// verify existing message
				if(Messages.Count > 0 && msg.Message == ((AlphaMessage) Messages[0]).Message)
				{
					Messages[0] = msg;
				}
				else
				{
					Messages.Insert(0, msg);
				}

				WriteAllMessages(Messages);
				UpdateView();
			}
			catch(Exception exc)
			{
				lblError.Text = exc.Message;
			}
		}

		/// <summary>
		/// Grid display helper: newlines become "  //  " and text longer than 30 characters is cut
		/// to 30 plus "...". A null or non-string value lands in the catch and shows as empty.
		/// </summary>
		public string FormatMessage(object Message)
		{
			try
			{
				string strMessage = (string) Message;
				strMessage = strMessage.Replace("\n", "  //  ");

                return strMessage.Length > 30 ? strMessage.Substring(0, 30) + "..." : strMessage;
			}
			catch
			{
				return "";
			}
		}

		private void MyGrid_DeleteCommand(object source, DataGridCommandEventArgs e)
		{
			try
			{
				int ID = (int) MyGrid.DataKeys[e.Item.ItemIndex];
				ArrayList Messages = ReadAllMessages();

				foreach(AlphaMessage msg in Messages)
				{
					// find the one
					if(msg.MessageID == ID)
					{
						// Removing inside the foreach works only because the loop breaks at once;
						// continuing would make the enumerator throw.
						Messages.Remove(msg);
						WriteAllMessages(Messages);
						UpdateView();
						break;
					}
				}
			}
			catch(Exception exc)
			{
				lblError.Text = exc.Message;
			}
		}
		
		/// <summary>
		/// Reads hex digits from the last character backwards, multiplying each by 16 once per
		/// position from the right: "80" gives 0 + 8*16 = 128. Lower case is accepted through
		/// ToUpper, and any other character returns 0 for the whole string.
		/// </summary>
		private int ConvertHexToInt32(string strHex)
		{
			int n = 0;
			strHex = strHex.ToUpper();

			for(int i = 0; i < strHex.Length; i++)
			{
				int tmp = strHex.Length - i - 1;
				char c = strHex[tmp];
				int a = 0;

				if(c >= '0' && c <= '9')
				{
					a = c - '0';
				}
				else if(c >= 'A' && c <= 'F')
				{
					a = c - 'A' + 10;
				}
				else
				{
					return 0; // error, can't convert
				}

				for(int j = 0; j < i; j++)
				{
					a *= 16;
				}
				n += a;
			}

			return n;
		}

		private void MyGrid_EditCommand(object source, DataGridCommandEventArgs e)
		{
			try
			{
				int ID = (int) MyGrid.DataKeys[e.Item.ItemIndex];
				ArrayList Messages = ReadAllMessages();

				foreach(AlphaMessage msg in Messages)
				{
					// find the one
					if(msg.MessageID == ID)
					{
						txtMessage.Text = msg.Message;
						if(msg.Color != "")
						{
							// Expects the 0xRRGGBB form written by Transmit: characters 2-3 are
							// red, 4-5 green, 6-7 blue.
							txtR.Text = ConvertHexToInt32(msg.Color.Substring(2, 2)).ToString();
							txtG.Text = ConvertHexToInt32(msg.Color.Substring(4, 2)).ToString();
							txtB.Text = ConvertHexToInt32(msg.Color.Substring(6, 2)).ToString();
						}
						break;
					}
				}
			}
			catch(Exception exc)
			{
				lblError.Text = exc.Message;
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("screen.aspx");
		}

		private void btnClear_Click(object sender, System.EventArgs e)
		{
			// delete storage file, not really necessary, but nice to have
			try
			{
				// With the file gone, ReadAllMessages returns an empty list, so the refreshed grid
				// is empty.
				if(File.Exists(Global.STORAGE_MSG_FILE))
				{
					File.Delete(Global.STORAGE_MSG_FILE);
				}

				UpdateView();
			}
			catch
			{
				// not important, ignore any error
			}
		}

		/// <summary>
		/// Empty or non-numeric text becomes 0.
		/// </summary>
		int SafeConvert(string str)
		{
			try
			{
				return Convert.ToInt32(str);
			}
			catch
			{
				return 0;
			}
		}
	}
}
