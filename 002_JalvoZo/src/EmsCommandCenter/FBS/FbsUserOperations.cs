/*
 * Reads and writes user records in either the approved User table or the UserTemp table, depending
 * on the static SQL set that SetAccess swaps. Each method fills a DataSet through SqlOperations
 * and turns its rows into FbsUserEx objects. Changes are written to the audit trail with the
 * password column removed. Adding or editing a user also resizes and uploads a new image when one
 * was chosen. LoadApprovedUser links a UserTemp row to an approved user through ApprovedUserID,
 * then adds or edits the record as needed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using EmsCommandCenter.EMS.Operations;
using JalvoZo.Database;
using JalvoZo.Models;

namespace EmsCommandCenter.FBS
{
    public class FbsUserOperations
    {
        #region SQL

        /// <summary>
        /// Every query is built from TABLE_NAME, so a subclass that overrides only the table name
        /// reuses all of them unchanged.
        /// </summary>
        public class SQL
        {
            public virtual string TABLE_NAME
            {
                get
                {
                    return "User";
                }
            }

            public virtual string SELECT_ALL
            {
                get
                {
                    // Only rows whose Disabled is null are listed, because DELETE_RECORD sets
                    // Disabled to 1 instead of removing the row.
                    return "select * from [" + TABLE_NAME + "] WHERE [Disabled] IS NULL";
                }
            }

            public virtual string SELECT_RECORD
            {
                get
                {
                    return "select * from [" + TABLE_NAME + "] where UserID = @UserID";
                }
            }

            public virtual string DELETE_RECORD
            {
                get
                {
                    return "update [" + TABLE_NAME + "] set [Disabled] = 1 where UserID = @UserID";
                }
            }

            public virtual string SELECT_IDENTITY
            {
                get
                {
                    // @@IDENTITY is this session's last identity value: SqlOperations.Update runs it
                    // on the connection that made the insert, so another session's insert is not read.
                    return "select @@IDENTITY";
                }
            }

            public virtual string FIND_RECORD
            {
                get
                {
                    // Unlike SELECT_ALL and COUNT_MEMBER, this query also treats a Disabled value
                    // of 0 as active.
                    return "select * from [" + TABLE_NAME + "] where UserName = @UserName AND ISNULL(Disabled, 0) = 0";
                }
            }

            public virtual string COUNT_MEMBER
            {
                get
                {
                    return "SELECT COUNT(*) FROM [" + TABLE_NAME + "] WHERE [Disabled] IS NULL and AccessGroupID = @AccessGroupID";
                }
            }
        }

        /// <summary>
        /// Runs the same queries against UserTemp by overriding only the table name.
        /// </summary>
        public class SQL_Temp : SQL
        {
            public override string TABLE_NAME
            {
                get
                {
                    return "UserTemp";
                }
            }
        }

        #endregion

        /// <summary>
        /// This field is static and shared by all callers, so after SetAccess replaces it every
        /// later query in the process uses the chosen table.
        /// </summary>
        private static SQL sql = new SQL();
        public static string IMAGE_EXTENSION = ".png";

        public static void SetAccess(bool approved)
        {
            // Passing true selects the User table and passing false selects UserTemp.
            sql = approved ? new SQL() : new SQL_Temp();
        }

        public static async Task<List<AccessGroup>> SelectAccessGroups()
        {
            DataSet ds = new DataSet();
            await SqlOperations.Fill(ds, "SELECT * FROM AccessGroup");

            List<AccessGroup> groups = new List<AccessGroup>();
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                AccessGroup ag = new AccessGroup(dr);
                AccessOperations.CopyFromDataRow(ag, null);
                groups.Add(ag);
            }

            return groups;
        }

        public static async Task<int> CountMember(int accessGroupID)
        {
            DataSet ds = new DataSet();
            await SqlOperations.Fill(ds, sql.COUNT_MEMBER, new SqlParameter("@AccessGroupID", accessGroupID));

            // Only the first column of the first row is read, and an empty result returns 0.
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                return SqlExtract.GetInt32(dr.ItemArray[0]);
            }

            return 0;
        }

        public static async Task<FbsUserEx[]> SelectRecords()
        {
            DataSet ds = new DataSet();
            await SqlOperations.Fill(ds, sql.SELECT_ALL);

            List<FbsUserEx> users = new List<FbsUserEx>();
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                users.Add(new FbsUserEx(dr));
            }

            return users.ToArray();
        }

        public static async Task<FbsUserEx> FindRecord(string userName)
        {
            DataSet ds = new DataSet();
            await SqlOperations.Fill(ds, sql.FIND_RECORD, 
                new SqlParameter("@UserName", userName));

            // Only the first matching row is returned, and the result is null when no active user
            // has that name.
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                return new FbsUserEx(dr);
            }

            return null;
        }

        public static async Task<FbsUserEx> AddRecord(FbsUserEx record)
        {
            DataSet ds = new DataSet();
            // The table here holds only the schema, so the single new row below is the only row
            // that Update sends.
            await SqlOperations.GetSchema(ds, sql.SELECT_ALL);

            DataRow dr = ds.Tables[0].NewRow();
            dr["UserID"] = record.UserID;
            dr["StaffName"] = record.StaffName;
            dr["StaffRef"] = record.StaffRef;
            dr["Username"] = record.Username;
            dr["Pwd"] = record.Pwd;
            dr["AccessGroupID"] = record.AccessGroupID;
            ds.Tables[0].Rows.Add(dr);
            // The identity query goes into the GETID cell of the "SQL" table, and the value Update
            // returns becomes the record's UserID.
            ds.Tables["SQL"].Rows[0]["GETID"] = sql.SELECT_IDENTITY;

            record.UserID = await SqlOperations.Update(ds, true);

            // ReadOnly is cleared so the new ID can be written into the row that goes to the audit
            // log.
            ds.Tables[0].Columns["UserID"].ReadOnly = false;
            dr["UserID"] = record.UserID;
            // The password column is dropped so it never reaches the audit trail.
            ds.Tables[0].Columns.Remove("Pwd");

            AuditTrail.WriteLog("USER", "----");
            AuditTrail.WriteLog("USER", "Add User", ds.Tables[0]);

            // The image is saved only after UserID is assigned, because the image file is named
            // after it.
            await SaveCfsImage(record);

            return record;
        }

        public static async Task EditRecord(FbsUserEx record)
        {
            DataSet ds = new DataSet();
            await SqlOperations.Fill(ds, sql.SELECT_RECORD, new SqlParameter("@UserID", record.UserID));
            // This assumes the UserID exists, and an unknown ID throws here because there is no
            // row 0.
            DataRow dr = ds.Tables[0].Rows[0];
            dr["StaffName"] = record.StaffName;
            dr["StaffRef"] = record.StaffRef;
            dr["Username"] = record.Username;
            dr["Pwd"] = record.Pwd;
            dr["AccessGroupID"] = record.AccessGroupID;

            // LastLogin only moves forward, with today as the fallback for the stored value. A
            // stored 5 March and a new 9 March writes 9 March, but a new login earlier than the
            // stored date is ignored.
            if (record.LastLogin != null)
            {
                DateTime dt = SqlExtract.GetDateTime(dr["LastLogin"], DateTime.Today);
                if (dt < record.LastLogin)
                {
                    dr["LastLogin"] = record.LastLogin;
                }
            }

            await SqlOperations.Update(ds, false, new SqlParameter("@UserID", record.UserID));
            
            // The audit entry always labels the table "User", whichever table was updated.
            ds.Tables[0].TableName = "User";
            ds.Tables[0].Columns.Remove("Pwd");

            AuditTrail.WriteLog("USER", "----");
            AuditTrail.WriteLog("USER", "Edit User", ds.Tables[0]);

            await SaveCfsImage(record);
        }

        public static async Task DeleteRecord(FbsUserEx record)
        {
            await SqlOperations.Execute(sql.DELETE_RECORD, new SqlParameter("@UserID", record.UserID));
            AuditTrail.WriteLog("USER", "----");
            AuditTrail.WriteLog("USER", "Delete User: {0}", record.UserID);
            AuditTrail.WriteLog("USER", "Name: {0}", record.StaffName);
        }

        
        public static async Task<string> GetCfsImage(FbsUserEx record)
        {
            // The image path is users/<UserID>.png under the CFS web folder, so UserID 42 maps to
            // users/42.png. The folder is created the first time it is needed.
            string folder = Path.Combine(GlobalSettings.CfsWebFolder, "users");
            if (!await FileOperations.DirectoryExists(folder, false))
            {
                await FileOperations.CreateDirectory(folder, false);
            }
            return Path.Combine(folder, record.UserID + IMAGE_EXTENSION);
        }

        public static async Task SaveCfsImage(FbsUserEx record)
        {
            // Nothing is saved when no new image file was chosen.
            if (string.IsNullOrEmpty(record.NewImage))
            {
                return;
            }

            try
            {
                string brand_image = await GetCfsImage(record);

                using (Image originalImage = Image.FromFile(record.NewImage))
                {
                    // The image is scaled to the configured width and height without keeping its
                    // aspect ratio, then written as PNG.
                    using (Image newImage = new Bitmap(originalImage, new Size(GlobalSettings.CfsImageWidth, GlobalSettings.CfsImageHeight)))
                    {
                        newImage.Save(brand_image, ImageFormat.Png);
                    }

                    await FileOperations.Upload(brand_image, brand_image, false);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so an image failure does not fail the add or
                // edit that called this method.
                Logger.WriteLog("CFS", ex);
            }
        }

        public static async Task SetApprovedUserID(int oldUserID, int approvedUserID)
        {
            await SqlOperations.Execute("UPDATE UserTemp SET ApprovedUserID = @ApprovedUserID WHERE UserID = @OldUserID",
                new SqlParameter("@OldUserID", oldUserID),
                new SqlParameter("@ApprovedUserID", approvedUserID)
                );

            AuditTrail.WriteLog("USER", "----");
            AuditTrail.WriteLog("USER", "Approved User: {0},{1}", oldUserID, approvedUserID);
        }

        /// <summary>
        /// On entry user.UserID holds the approved ID. If a UserTemp row already points to it, that
        /// row's ID replaces user.UserID and the row is edited. Otherwise a new record is added and
        /// linked: for approved ID 7 with no match, AddRecord might assign 12, and then row 12 gets
        /// ApprovedUserID 7.
        /// </summary>
        public static async Task LoadApprovedUser(FbsUserEx user)
        {
            DataSet ds = new DataSet();
            await SqlOperations.Fill(ds, "SELECT * FROM UserTemp WHERE ApprovedUserID = @UserID",
                new SqlParameter("@UserID", user.UserID));

            if (ds.Tables[0].Rows.Count > 0)
            {
                user.UserID = DbConvert.ToInt32(ds.Tables[0].Rows[0]["UserID"]);
                await FbsUserOperations.EditRecord(user);
            }
            else
            {
                // The approved ID is kept here because AddRecord overwrites user.UserID with the
                // newly assigned ID.
                int approvedUserID = user.UserID;
                await AddRecord(user);
                await SetApprovedUserID(user.UserID, approvedUserID);
            }
        }
    }
}
