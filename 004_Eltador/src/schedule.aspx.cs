/*
 * Shows and edits the play events that cover the date picked in a calendar, stored either in an
 * XML schedule file or an OLE DB PlayEvent table depending on Global.Database. UpdateView filters
 * and orders the events and binds them to MyGrid keyed by PlayEventID. The save and delete
 * handlers locate records through that key, then send REFRESH_SCHEDULE through
 * Global.SendCmdToScr. FormatPlaylist and FormatDayOfWeek build display text for grid columns.
 */
namespace Eltador {
    using System;
    using System.Data;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Data.OleDb;
    using System.Globalization;

    public class schedule : System.Web.UI.Page {




        protected Button btnAdd;
        protected Button btnSave;
        protected Label lblError;
        protected Label lblSelDate;
        protected System.Web.UI.WebControls.Calendar MyCal;
        protected Button btnRefresh;
        protected DataGrid MyGrid;
        /// <summary>
        /// Parsed from the touchTimeout query value on each request and passed to
        /// schedule_event.aspx as TouchTimeout; it is 0 when the value is missing or not an
        /// integer.
        /// </summary>
        protected int touchTimeout;

        private void Page_Load(object sender, System.EventArgs e) {
            if (!Global.VerifyLogin()) {
                // log out the session
                Response.Redirect("default.aspx");
            }

            // Read custom screen timeout from the query string
            string t = Request.QueryString["touchTimeout"];
            if (string.IsNullOrEmpty(t) || !int.TryParse(t, out touchTimeout)) {
                touchTimeout = 0; // default/unknown
            }

            // Initialize calendar if empty
            if (MyCal.SelectedDate.Year == 1) {
                // A calendar with no selection reports DateTime.MinValue, whose year is 1, so the
                // current moment becomes the selection; the filters later use only its Date part.
                MyCal.SelectedDate = DateTime.Now;
            }

            lblSelDate.Text = MyCal.SelectedDate.ToLongDateString();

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
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            this.MyCal.SelectionChanged += new System.EventHandler(this.MyCal_SelectionChanged);
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            this.MyGrid.ItemCreated += new System.Web.UI.WebControls.DataGridItemEventHandler(this.MyGrid_ItemCreated);
            this.MyGrid.DeleteCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.MyGrid_DeleteCommand);
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion


        private void MyCal_SelectionChanged(object sender, System.EventArgs e) {
            // Update the day view.
            this.UpdateView();
            // Set again here because Page_Load filled the label before this event fired, while the
            // previous date was still selected.
            this.lblSelDate.Text = this.MyCal.SelectedDate.ToLongDateString();
        }

        /// <summary>
        /// Any read or bind error is shown in lblError instead of propagating, leaving the grid as
        /// it was.
        /// </summary>
        private void UpdateView() {
            try {
                DataView MyView;

                if (Global.Database == Global.DataMode.Xml) {
                    DataSet dsDoc = new DataSet();
                    dsDoc.ReadXml(Global.SCHEDULE_DB_FILE, XmlReadMode.ReadSchema);
                    // The filter is formatted with the invariant culture inside #...# date
                    // literals, so it parses the same on any server culture; an event covers the
                    // day when StartDate is on or before it and StopDate on or after it.
                    MyView = dsDoc.Tables[0].DefaultView;

                    // filter by selected date in culture invariant manner
                    MyView.RowFilter = string.Format(
                        CultureInfo.InvariantCulture.DateTimeFormat,
                        "StartDate <= #{0}# AND StopDate >= #{0}#",
                        this.MyCal.SelectedDate.Date
                    );

                    // Materialize and add a computed Sorter column for time
                    DataTable filtered = MyView.ToTable();
                    // Only the time of day from StartTime is kept, placed on today's date, so rows
                    // compare by clock time alone; 09:30 sorts before 14:00 whatever dates the
                    // StartTime values carry, and Priority breaks ties.
                    filtered.Columns.Add("Sorter", typeof(System.DateTime));
                    foreach (DataRow r in filtered.Rows) {
                        r["Sorter"] = System.DateTime.Today.Add(Convert.ToDateTime(r["StartTime"]).TimeOfDay);
                    }
                    // Now sort the view using the new column
                    MyView = filtered.DefaultView;
                    MyView.Sort = "Sorter, Priority";

                    MyGrid.DataSource = MyView;
                    MyGrid.DataKeyField = "PlayEventID";
                    MyGrid.DataBind();
                } else {
                    // Static sorting for SQL
                    using (OleDbConnection conn = new OleDbConnection(Global.DB_CONN_STRING)) {
                        // HOUR, MINUTE and SECOND give the same clock-time-then-Priority order as
                        // the XML Sorter column. The date is bound twice as @Today1 and @Today2
                        // because OLE DB parameters are positional, one per placeholder.
                        string strSel = "SELECT * " +
                        "FROM PlayEvent " +
                        "WHERE (StartDate <= @Today1 AND StopDate >= @Today2) " +
                                "ORDER BY HOUR(StartTime), MINUTE(StartTime), SECOND(StartTime), Priority";
                        OleDbCommand command = new OleDbCommand(strSel, conn);

                        OleDbDataAdapter dataAdapter = new OleDbDataAdapter(command);
                        command.Parameters.AddWithValue("@Today1", this.MyCal.SelectedDate.Date);
                        command.Parameters.AddWithValue("@Today2", this.MyCal.SelectedDate.Date);

                        DataTable mytable = new DataTable();
                        dataAdapter.Fill(mytable);


                        MyGrid.DataSource = mytable;
                        MyGrid.DataKeyField = "PlayEventID";
                        MyGrid.DataBind();
                    }
                }
            } catch (System.Exception ex) {
                this.lblError.Text = ex.Message;
            }
        }

        private void btnAdd_Click(object sender, System.EventArgs e) {
            Response.Redirect("schedule_event.aspx?TouchTimeout=" + this.touchTimeout.ToString());
        }

        private void btnSave_Click(object sender, System.EventArgs e) {
            try {
                // Grid items and DataKeys share the same index, so item i's checkbox belongs to
                // the record keyed DataKeys[i]. In XML mode the file is read and rewritten once
                // per row; if a row throws, earlier rows stay saved and REFRESH_SCHEDULE is not
                // sent.
                for (int i = 0; i < this.MyGrid.Items.Count; i++) {
                    CheckBox ctrl = (CheckBox)MyGrid.Items[i].FindControl("chkOn");
                    int key = (int)this.MyGrid.DataKeys[i];
                    if (Global.Database == Global.DataMode.Xml) {
                        DataSet dsDoc = new DataSet();
                        dsDoc.ReadXml(Global.SCHEDULE_DB_FILE, XmlReadMode.ReadSchema);
                        DataRow[] rows =
                          dsDoc.Tables[0].Select("PlayEventID = " + key.ToString());

                        foreach (DataRow row in rows) {
                            row["Enabled"] = ctrl.Checked;
                        }
                        dsDoc.WriteXml(Global.SCHEDULE_DB_FILE, XmlWriteMode.WriteSchema);
                    } else {
                        using (OleDbConnection conn = new OleDbConnection(Global.DB_CONN_STRING)) {
                            string strSql = "UPDATE PlayEvent SET Enabled = @Enabled" + " WHERE PlayEventID = @PlayEventID";
                            OleDbCommand cmd = new OleDbCommand(strSql, conn);

                            // Note: We must make sure that the "fields" are added in the order in which
                            // they appear in the SQL statement.
                            cmd.Parameters.Add(new OleDbParameter("@Enabled", ctrl.Checked));
                            cmd.Parameters.Add(new OleDbParameter("@PlayEventID", key));

                            conn.Open();
                            cmd.ExecuteNonQuery();
                            conn.Close();
                        }
                    }
                }
                this.lblError.Text = "Settings saved.";
                Global.SendCmdToScr("REFRESH_SCHEDULE");
            } catch (System.Exception ex) {
                this.lblError.Text = ex.Message;
            }
        }

        private void MyGrid_DeleteCommand(object source,
          System.Web.UI.WebControls.DataGridCommandEventArgs e) {
            try {
                // Get primary key of selected row
                int key = (int)this.MyGrid.DataKeys[e.Item.ItemIndex];

                if (Global.Database == Global.DataMode.Xml) {
                    DataSet dsDoc = new DataSet();
                    dsDoc.ReadXml(Global.SCHEDULE_DB_FILE, XmlReadMode.ReadSchema);
                    DataRow[] rows =
                      dsDoc.Tables[0].Select("PlayEventID = " + key.ToString());

                    foreach (DataRow row in rows) {
                        dsDoc.Tables[0].Rows.Remove(row);
                    }
                    dsDoc.WriteXml(Global.SCHEDULE_DB_FILE, XmlWriteMode.WriteSchema);
                } else {
                    using (OleDbConnection conn = new OleDbConnection(Global.DB_CONN_STRING)) {
                        string strDel = "DELETE FROM PlayEvent WHERE PlayEventID = @PlayEventID";
                        OleDbCommand cmd = new OleDbCommand(strDel, conn);

                        cmd.Parameters.Add(new OleDbParameter("@PlayEventID", key));

                        conn.Open();
                        cmd.ExecuteNonQuery();
                        conn.Close();
                    }
                }
                this.lblError.Text = "Play Event deleted.";
                // The grid is rebound after the delete so the removed event disappears, and only
                // then is the screen told to reload its schedule.
                this.UpdateView();
                Global.SendCmdToScr("REFRESH_SCHEDULE");
            } catch (System.Exception ex) {
                this.lblError.Text = ex.Message;
            }
        }

        private void MyGrid_ItemCreated(object sender,
          System.Web.UI.WebControls.DataGridItemEventArgs e) {
            // for when the <DELETE> link is clicked
            if (e.Item.ItemType == System.Web.UI.WebControls.ListItemType.Item ||
                e.Item.ItemType == System.Web.UI.WebControls.ListItemType.AlternatingItem ||
                e.Item.ItemType == System.Web.UI.WebControls.ListItemType.EditItem) {
                // Assumes the delete LinkButton is the first control in column index 9; choosing
                // Cancel makes the handler return false, which stops the postback that would raise
                // DeleteCommand.
                LinkButton db = (LinkButton)e.Item.Cells[9].Controls[0];
                db.Attributes.Add("OnClick",
                  "return confirm('Are you sure you want to delete this scheduled Play Event?" + @"\n\nNOTE: You may Uncheck the On column if you wish to merely disable the Play Event.');");
            }
        }

        /// <summary>
        /// Builds a link to schedule_event.aspx with the HTML-encoded playlist name as text; for
        /// key 7, playlist A&amp;B and tt 30 the href carries PlayEventID=7&amp;TouchTimeout=30 and
        /// the text is A&amp;amp;B. If PlayEventID is not a boxed int or Playlist is not a string,
        /// such as DBNull, the cast throws and "#" is returned.
        /// </summary>
        public string FormatPlaylist(object PlayEventID, object Playlist, object tt) {
            try {
                string playlist = (string)Playlist;
                int key = (int)PlayEventID;
                return string.Format("<A href='schedule_event.aspx?PlayEventID={0:d}&TouchTimeout={2}'>{1}</A>",
                      key, System.Web.HttpUtility.HtmlEncode(playlist), tt);
            } catch {
                return "#";
            }
        }

        protected string FormatDayOfWeek(object xRecurDayOfWeek) {
            // The value is a day mask with Sunday as bit 0 through Saturday as bit 6, matching the
            // DayOfWeek loop below; a null or non-int value becomes 255, whose low seven bits are
            // all set, so it shows as Everyday.
            int iRecurDayOfWeek = (xRecurDayOfWeek as int?) ?? 255; // all days by default
            if ((iRecurDayOfWeek & 0x7f) == 127) {
                return "Everyday";
            } else if (iRecurDayOfWeek == 65) {
                return "Weekend";
            } else if (iRecurDayOfWeek == 62) {
                return "Weekdays";
            } else if (iRecurDayOfWeek == 0) {
                return "None";
            } else {
                // begin with Sunday=0, Monday=1, ...
                string str = "";
                // For example 10 has bits 1 and 3 set and yields "Monday,Wednesday"; bits above 6
                // are never examined.
                for (int i = 0; i < 7; i++) {
                    if ((1 << i & iRecurDayOfWeek) != 0) {
                        if (!string.IsNullOrEmpty(str)) str += ",";
                        str += ((DayOfWeek)i).ToString();
                    }
                }
                return str;
            }
        }

        private void btnRefresh_Click(object sender, System.EventArgs e) {
            // Unlike save and delete, this sends REFRESH_SCREEN and changes no stored data.
            Global.SendCmdToScr("REFRESH_SCREEN");
        }
    }
}
