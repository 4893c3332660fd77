/*
 * Lets a logged-in user change their password, kept either in the XML data file or in an OLE DB
 * database depending on Global.Database. The update button runs UpdatePassword, which checks the
 * confirmation and then changes only a record matching the session username and the old password.
 */
namespace Eltador {
    using System;
        using System.Data;
        using System.Web.UI.WebControls;
        using System.Web.UI.HtmlControls;
        using System.Data.OleDb;

    public class profile : System.Web.UI.Page {
        protected ScreenDescriptor scr = new ScreenDescriptor();
        protected Label lblError;
        protected TextBox txtOld;
        protected TextBox txtNew;
        protected TextBox txtConfirm;
        protected Button btnUpdate;

        /// <summary>
        /// Response.Redirect with one argument ends the current response, so a session that fails
        /// VerifyLogin never reaches the button handler.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e) {
            if (!Global.VerifyLogin()) {
                // log out the session
                Response.Redirect("logout.aspx");
            }
        }


        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e) {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            this.InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion


        private void btnUpdate_Click(object sender, System.EventArgs e) {
            // Only success is reported here; UpdatePassword writes its own failure text to
            // lblError before returning false.
            if (UpdatePassword(txtOld.Text, txtNew.Text, txtConfirm.Text)) {
                lblError.Text = "Password changed successfully.";
            }
        }

        /// <summary>
        /// Returns true only when a stored record for the session user had the old password and was
        /// changed; a new1/confirm mismatch is rejected before any data is read.
        /// </summary>
        public bool UpdatePassword(string old, string new1, string confirm) {
            if (new1 != confirm) {
                this.lblError.Text = "Confirm password mismatch.";
                return false;
            }
            if (Global.Database == Global.DataMode.Xml) {
                DataSet dsDoc = new DataSet();
                dsDoc.ReadXml(Global.DB_FILE, XmlReadMode.ReadSchema);

                // Single quotes are doubled because both values become string literals in a
                // DataTable.Select filter; for example O'Neil becomes 'O''Neil'.
                string strOldPass = old.Replace("'", "''");
                string strUserName = Session["Me_Username"].ToString().Replace("'", "''");
                string strSel = string.Format("Username = '{0}' AND Passwd = '{1}'", strUserName, strOldPass );
                DataRow[] rows = dsDoc.Tables[0].Select(strSel);

                if (rows.Length > 0) {
                    foreach (DataRow row in rows) {
                        row["Passwd"] = new1;
                    }
                    dsDoc.WriteXml(Global.DB_FILE, XmlWriteMode.WriteSchema);
                    return true;
                }
            } else // Database == SQL
              {

                using (OleDbConnection conn = new OleDbConnection(Global.DB_CONN_STRING)) {
                    // OLE DB binds parameters by position, so the AddWithValue calls must stay in
                    // the order @Passwd, @Username, @Old used in the statement.
                    OleDbCommand cmd = new OleDbCommand("UPDATE [User] SET [Passwd] = @Passwd " + "WHERE [Username] = @Username AND [Passwd] = @Old", conn);

                    cmd.Parameters.AddWithValue("@Passwd", new1);
                    cmd.Parameters.AddWithValue("@Username", Session["Me_Username"]);
                    cmd.Parameters.AddWithValue("@Old", old);

                    conn.Open();
                    try {
                        // Zero affected rows means nothing matched the user and old password, and
                        // control falls through to the invalid-password message below.
                        int r = cmd.ExecuteNonQuery();
                        if (r > 0) {
                            return true;
                        }
                    } catch (Exception ex) {
                        this.lblError.Text = ex.Message;
                        return false;
                    }
                }
            }
            this.lblError.Text = "Invalid user/old password.";
            return false;
        }
    }
}
