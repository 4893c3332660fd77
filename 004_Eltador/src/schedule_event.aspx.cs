/*
 * Adds or edits one scheduled play event, keeping it either in an XML file or in a PlayEvent table
 * reached over OLE DB, depending on Global.Database. Page_Load checks the login and reads
 * touchTimeout and PlayEventID from the query string on every request. On the first request only,
 * UpdateView fills the controls from the stored record. btnSubmit_Click validates the form, writes
 * it back to the same store and then calls Global.SendCmdToScr with "REFRESH_SCHEDULE". The
 * playlist is picked by listing the playlist folder into dropPlaylist, whose selection is copied
 * into lblPlaylist, the only place submit reads it from.
 */
namespace Eltador {
    using System;
        using System.Data;
        using System.IO;
        using System.Web.UI.WebControls;
        using System.Web.UI.HtmlControls;
        using System.Data.OleDb;

    public class schedule_event : System.Web.UI.Page {





        protected Label lblError;
        protected Label lblPlaylist;
        protected Button btnSelPlaylist;
        protected DropDownList dropPlaylist;
        protected CheckBox chkOn;
        protected TextBox txtPriority;
        protected Label Label2;
        protected RegularExpressionValidator rev1;
        protected TextBox txtDescription;
        protected TextBox txtStartTime;
        protected RegularExpressionValidator rev2;
        protected TextBox txtStopTime;
        protected RegularExpressionValidator RegularExpressionValidator1;
        protected CheckBoxList chkDays;
        protected Button btnSubmit;
        protected Button btnCancel;
        protected System.Web.UI.WebControls.Calendar CalStart;
        protected System.Web.UI.WebControls.Calendar CalStop;
        /// <summary>
        /// Zero means a new event is being added. It is reread from the query string on every
        /// request, including postbacks, so the URL carries the ID.
        /// </summary>
        protected int nPlayEventID = 0;
        /// <summary>
        /// Read from the query string on each load and stored in the TouchTimeout column on submit;
        /// 0 when absent or not an integer.
        /// </summary>
        protected int touchTimeout = 0;

        private void Page_Load(object sender, System.EventArgs e) {
            // Response.Redirect with only a URL ends the response, so nothing below runs for a
            // session that fails the check.
            if (!Global.VerifyLogin()) {
                // log out the session
                Response.Redirect("logout.aspx");
            }

            // Read custom screen timeout from the query string
            string t = Request.QueryString["touchTimeout"];
            // Example: "30" gives 30, while "abc" or a missing value gives 0.
            if (string.IsNullOrEmpty(t) || !int.TryParse(t, out touchTimeout)) {
                touchTimeout = 0; // default/unknown
            }

            try {
                // Convert.ToInt32 returns 0 for a null string, so a missing PlayEventID means
                // add-new. A non-numeric or overflowing value throws and is also mapped to 0
                // below.
                string pid = Request.QueryString["PlayEventID"];
                this.nPlayEventID = Convert.ToInt32(pid);
            } catch {
                this.nPlayEventID = 0;
            }
            // Loading only on the first request keeps the user's edits across postbacks instead of
            // overwriting them with the stored record.
            if (!Page.IsPostBack) {
                UpdateView();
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
            this.btnSelPlaylist.Click += new System.EventHandler(this.btnSelPlaylist_Click);
            this.dropPlaylist.SelectedIndexChanged += new System.EventHandler(this.dropPlaylist_SelectedIndexChanged);
            this.btnSubmit.Click += new System.EventHandler(this.btnSubmit_Click);
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion

        /// <summary>
        /// Leaves the controls empty for a new event; otherwise finds the row by ID in either
        /// store. A missing row, or a cast that fails on a null or wrongly typed column, ends up as
        /// the message in lblError.
        /// </summary>
        private void UpdateView() {
            if (nPlayEventID == 0) // Add New Play Event
              {
                return;
            }
            try {
                DataRow row;
                if (Global.Database == Global.DataMode.Xml) {
                    DataSet dsDoc = new DataSet();
                    dsDoc.ReadXml(Global.SCHEDULE_DB_FILE, XmlReadMode.ReadSchema);
                    // The ID is an int, so the filter expression is always a plain number; only
                    // the first match is used.
                    DataRow[] rows = dsDoc.Tables[0].Select("PlayEventID = " + nPlayEventID.ToString());

                    row = (rows.Length > 0) ? rows[0] : null;
                } else {
                    // OLE DB binds parameters by position, so the @PlayEventID name is only a
                    // label here.
                    using (OleDbConnection conn = new OleDbConnection(Global.DB_CONN_STRING)) {
                        string strSel = "SELECT * FROM PlayEvent WHERE PlayEventID = @PlayEventID";
                        OleDbCommand command = new OleDbCommand(strSel, conn) {
                            Parameters = { new OleDbParameter("@PlayEventID", nPlayEventID) }
                        };
                        OleDbDataAdapter adapter = new OleDbDataAdapter(command);

                        DataSet ds = new DataSet();
                        int n = adapter.Fill(ds);
                        // Fill returns the number of rows loaded; zero leaves row null and raises
                        // the "not found" error below.
                        row = (n > 0) ? ds.Tables[0].Rows[0] : null;
                    }
                }

                if (row != null) {
                    // These direct casts assume non-null values; only Description is allowed to be
                    // DBNull and becomes an empty string.
                    lblPlaylist.Text = (string)row["PlayList"];
                    txtPriority.Text = ((int)row["Priority"]).ToString();
                    txtDescription.Text = (row["Description"] != DBNull.Value)? (string)row["Description"] : "";
                    chkOn.Checked = (bool)row["Enabled"];
                    this.CalStart.SelectedDate = (DateTime)row["StartDate"];
                    // Setting VisibleDate makes each calendar open on the month of the stored date
                    // rather than the current month.
                    this.CalStart.VisibleDate = this.CalStart.SelectedDate;
                    this.CalStop.SelectedDate = (DateTime)row["StopDate"];
                    this.CalStop.VisibleDate = this.CalStop.SelectedDate;

                    DateTime startTime = (DateTime)row["StartTime"];
                    DateTime stopTime = (DateTime)row["StopTime"];
                    // Only hour and minute are shown, in 24-hour form such as "14:05"; the date
                    // part of the stored time is ignored.
                    this.txtStartTime.Text = startTime.ToString("HH:mm");
                    this.txtStopTime.Text = stopTime.ToString("HH:mm");

                    // "as int?" yields null for DBNull, and 255 then sets every low bit so all
                    // seven days are checked. Example: 65 (bits 0 and 6) checks items 0 and 6.
                    int iRecurDayOfWeek = (row["RecurDayOfWeek"] as int?) ?? 255; // all days by default
                    for (int i = 0; i < 7 && i < this.chkDays.Items.Count; i++) {
                        this.chkDays.Items[i].Selected = ((iRecurDayOfWeek >> i & 0x01) == 1);
                    }
                } else {
                    throw new System.Exception("No PlayEvent record found.");
                }
            } catch (System.Exception ex) {
                this.lblError.Text = ex.Message;
            }
        }

        /// <summary>
        /// "14:05" becomes 2000-01-01 14:05:00; the fixed date means only the time of day is
        /// meaningful. A string without a colon or with an hour above 23 throws, and
        /// btnSubmit_Click shows that message.
        /// </summary>
        protected DateTime ParseTimeFormat(string strTime) {
            string[] splitted = strTime.Split(new char[] { ':' });
            int nHour = Convert.ToInt32(splitted[0]);
            int nMin = Convert.ToInt32(splitted[1]);
            return new DateTime(2000, 1, 1, nHour, nMin, 0);
        }

        private void btnSubmit_Click(object sender, System.EventArgs e) {
            try {
                if (this.lblPlaylist.Text == "") {
                    throw new System.Exception("Please specify a Playlist file.");
                }
                // The file must still exist in the playlist folder at submit time, not just when
                // it was listed.
                string filepath = Path.Combine(Global.PLAYLIST_PATH, this.lblPlaylist.Text);
                if (!File.Exists(filepath)) {
                    throw new System.Exception("Invalid Playlist file.");
                }
                // An unselected Calendar reports DateTime.MinValue, whose year is 1.
                if (this.CalStart.SelectedDate.Year == 1) {
                    throw new System.Exception("Invalid start date.");
                }
                if (this.CalStop.SelectedDate.Year == 1) {
                    throw new System.Exception("Invalid stop date.");
                }
                string strSuccess;
                if (Global.Database == Global.DataMode.Xml) {
                    int n1, nRecur;
                    DataSet dsDoc = new DataSet();
                    dsDoc.ReadXml(Global.SCHEDULE_DB_FILE, XmlReadMode.ReadSchema);
                    // Editing updates the rows that match the ID in place; adding creates one
                    // detached row that is appended further down.
                    DataRow[] rows =
                      (nPlayEventID != 0) ? dsDoc.Tables[0].Select("PlayEventID = " + nPlayEventID.ToString())
                                          : new DataRow[] { dsDoc.Tables[0].NewRow() };
                    // Next ID is the current maximum plus one, e.g. IDs 1, 4, 7 give 8; an empty
                    // table starts at 1. It is used only when adding.
                    int key = (dsDoc.Tables[0].Rows.Count > 0) ? Convert.ToInt32(dsDoc.Tables[0].Compute("MAX(PlayEventID)", "")) + 1 : 1;
                    foreach (DataRow row in rows) {
                        row["Playlist"] = this.lblPlaylist.Text;
                        row["Enabled"] = this.chkOn.Checked;
                        row["Priority"] = Convert.ToInt32(this.txtPriority.Text);
                        row["Description"] = this.txtDescription.Text;
                        row["StartDate"] = this.CalStart.SelectedDate;
                        row["StopDate"] = this.CalStop.SelectedDate;
                        row["StartTime"] = this.ParseTimeFormat(this.txtStartTime.Text);
                        row["StopTime"] = this.ParseTimeFormat(this.txtStopTime.Text);
                        // Recurrence is always cleared; the weekly pattern lives in RecurDayOfWeek
                        // instead.
                        row["Recurrence"] = System.DBNull.Value;
                        nRecur = 0;
                        for (int i = 0; i < 7 && i < this.chkDays.Items.Count; i++) {
                            n1 = (this.chkDays.Items[i].Selected) ? 1 : 0;
                            // Item i sets bit i, e.g. items 1 and 3 checked give 2 | 8 = 10.
                            nRecur = nRecur | (n1 << i);
                        }
                        row["RecurDayOfWeek"] = nRecur;
                        row["TouchTimeout"] = this.touchTimeout; // custom screen timeout (sec)
                        // The ID is assigned before Rows.Add so the new row enters the table with
                        // its key set.
                        if (nPlayEventID == 0) {
                            row["PlayEventID"] = key++;
                            dsDoc.Tables[0].Rows.Add(row);
                        }
                    }
                    // The whole file is rewritten with its schema, so the next ReadXml with
                    // ReadSchema restores the column types.
                    dsDoc.WriteXml(Global.SCHEDULE_DB_FILE, XmlWriteMode.WriteSchema);
                    strSuccess = (nPlayEventID != 0) ? "Play Event saved" : "New Play Event added";
                } else {


                    using (OleDbConnection conn = new OleDbConnection(Global.DB_CONN_STRING)) {
                        OleDbCommand cmd = new OleDbCommand();
                        cmd.Connection = conn;
                        string strCheckCol = "select * from PlayEvent";

                        // FillSchema reads only column metadata, no rows, to see whether the table
                        // already has TouchTimeout.
                        OleDbDataAdapter adapter = new OleDbDataAdapter(strCheckCol, conn);
                        DataTable table = new DataTable();
                        adapter.FillSchema(table, SchemaType.Mapped);
                        bool hasTouchTimeout = table.Columns.Contains("TouchTimeout");

                        // Adds the TouchTimeout column to a table that lacks it and sets existing
                        // rows to 0, before the UPDATE or INSERT below refers to that column.
                        if (!hasTouchTimeout) {
                            OleDbCommand alterCmd = new OleDbCommand("ALTER TABLE PlayEvent ADD COLUMN TouchTimeout INT", conn);
                            conn.Open();
                            alterCmd.ExecuteNonQuery();
                            alterCmd.CommandText = "UPDATE PlayEvent SET TouchTimeout = 0";
                            alterCmd.ExecuteNonQuery();
                            conn.Close();
                        }

                        if (nPlayEventID != 0) {
                            cmd.CommandText =
                                "UPDATE PlayEvent " +
                                "SET Playlist = @Playlist, Enabled = @Enabled, Priority = @Priority, " +
                                    "Description = @Description, " +
                                    "StartDate = @StartDate, StopDate = @StopDate, " +
                                    "StartTime = @StartTime, StopTime = @StopTime, " +
                                    "Recurrence = @Recurrence, RecurDayOfWeek = @RecurDayOfWeek, " +
                                    "TouchTimeout = @TouchTimeout " +
                                "WHERE PlayEventID = @PlayEventID";
                            // Note: We must make sure that the "fields" are added in the order in which
                            // they appear in the SQL statement.
                            strSuccess = "Play Event saved";
                        } else {
                            // No PlayEventID is supplied here; eleven placeholders match the
                            // eleven listed columns.
                            cmd.CommandText = "INSERT INTO PlayEvent( " +
                                "Playlist, Enabled, Priority, Description, " +
                                "StartDate, StopDate, " +
                                "StartTime, StopTime, " +
                                "Recurrence, RecurDayOfWeek, TouchTimeout " +
                                ") VALUES ( @Playlist, @Enabled, @Priority, @Description, " +
                                "@StartDate, @StopDate, @StartTime, @StopTime, " +
                                "@Recurrence, @RecurDayOfWeek, @TouchTimeout )";
                            strSuccess = "New Play Event added";
                        }
                        // OLE DB fills "@" placeholders by position, so the parameters follow the
                        // placeholder order of both statements.
                        cmd.Parameters.AddWithValue("@Playlist", this.lblPlaylist.Text);
                        cmd.Parameters.AddWithValue("@Enabled", this.chkOn.Checked);
                        cmd.Parameters.AddWithValue("@Priority", Convert.ToInt32(this.txtPriority.Text));
                        cmd.Parameters.AddWithValue("@Description", this.txtDescription.Text);
                        cmd.Parameters.AddWithValue("@StartDate", this.CalStart.SelectedDate);
                        cmd.Parameters.AddWithValue("@StopDate", this.CalStop.SelectedDate);
                        cmd.Parameters.AddWithValue("@StartTime", ParseTimeFormat(this.txtStartTime.Text) );
                        cmd.Parameters.AddWithValue("@StopTime", ParseTimeFormat(this.txtStopTime.Text) );
                        cmd.Parameters.AddWithValue("@Recurrence", System.DBNull.Value);

                        // Same seven-bit day mask as in the XML branch.
                        int recurDayOfWeek = 0;
                        for (int i = 0; i < 7 && i < this.chkDays.Items.Count; i++) {
                            if (this.chkDays.Items[i].Selected)
                                recurDayOfWeek |= (1 << i);
                        }
                        cmd.Parameters.AddWithValue("@RecurDayOfWeek", recurDayOfWeek);
                        cmd.Parameters.AddWithValue("@TouchTimeout", this.touchTimeout);
                        // Only the UPDATE has a twelfth placeholder, in its WHERE clause, so the
                        // ID is added last and only when editing.
                        if (nPlayEventID != 0) {
                            cmd.Parameters.AddWithValue("@PlayEventID", nPlayEventID);
                        }

                        conn.Open();
                        cmd.ExecuteNonQuery();
                        conn.Close();
                    }
                }
                // The success text with a timestamp shares lblError with error messages.
                this.lblError.Text = strSuccess + " on " + DateTime.Now.ToString();
                // Reached only after the store was written; any exception above skips it.
                Global.SendCmdToScr("REFRESH_SCHEDULE");
            } catch (System.Exception ex) {
                this.lblError.Text = ex.Message;
            }
        }

        /// <summary>
        /// Leaves the page without saving any edits.
        /// </summary>
        private void btnCancel_Click(object sender, System.EventArgs e) {
            Response.Redirect("schedule.aspx");
        }

        private void btnSelPlaylist_Click(object sender, System.EventArgs e) {
            try {
                // Each entry uses the bare file name as both text and value, which btnSubmit_Click
                // later joins back onto Global.PLAYLIST_PATH.
                string[] lstFilePath = Directory.GetFiles(Global.PLAYLIST_PATH);
                this.dropPlaylist.Items.Clear();
                // The placeholder has an empty value, so choosing it clears lblPlaylist and submit
                // then rejects the form.
                this.dropPlaylist.Items.Add(new ListItem("Select Playlist", ""));
                foreach (string filepath in lstFilePath) {
                    this.dropPlaylist.Items.Add(new ListItem(Path.GetFileName(filepath), Path.GetFileName(filepath)));
                }
                // The dropdown is shown only after this button has filled it.
                this.dropPlaylist.Visible = true;
            } catch (System.Exception ex) {
                this.lblError.Text = ex.Message;
            }
        }

        private void dropPlaylist_SelectedIndexChanged(object sender, System.EventArgs e) {
            // Only this handler copies the choice into lblPlaylist, which is what submit reads.
            this.lblPlaylist.Text = dropPlaylist.SelectedValue;
        }
    }
}
