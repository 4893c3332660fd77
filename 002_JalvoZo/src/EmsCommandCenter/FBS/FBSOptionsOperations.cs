/*
 * Reads and writes the active company's options row with hand-written SQL through SqlOperations,
 * keyed on EmsAppData.ActiveCompanyID. SelectRecord maps the first matching row, or a blank row
 * when there is none, through ReadRecord, so empty folder settings get defaults. UpdateRecord
 * upserts the same column set and then writes the saved values to the audit trail. Only the
 * columns named here round-trip: operating hours, usage rules, email CC and the Microsoft settings
 * are neither read nor written by these methods.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using JalvoZo.Models;

namespace EmsCommandCenter.FBS
{
    public class FbsOptionsOperations
    {
        /// <summary>
        /// Selects every column for one company; SelectRecord uses only the first row returned.
        /// </summary>
        private static string SELECT_OPTION = "SELECT * FROM FbsOptions WHERE CompanyID = @CompanyID";
        /// <summary>
        /// One batch inserts when the company has no row yet and updates otherwise. DB_VERSION is
        /// interpolated as a literal when the string is built, while every other value goes in as a
        /// parameter.
        /// </summary>
        private static string UPDATE_OPTION =
             $@"
IF NOT EXISTS (SELECT * FROM FbsOptions WHERE CompanyID = @CompanyID)
    INSERT INTO FbsOptions (DbVersion, CompanyID, DefaultBegin, DefaultEnd, ExpiryInterval, ReminderInterval, SmtpServer, SmtpPort, SmtpFrom, SmtpUser, SmtpPassword, ReminderTemplate, ExpiryTemplate, ConfirmationTemplate, DefaultConfirm, MapDirectory, ImageDirectory, FacilityDirectory)
        VALUES ({FbsOptions.DB_VERSION}, @CompanyID, @DefaultBegin, @DefaultEnd, @ExpiryInterval, @ReminderInterval, @SmtpServer, @SmtpPort, @SmtpFrom, @SmtpUser, @SmtpPassword, @ReminderTemplate, @ExpiryTemplate, @ConfirmationTemplate, @DefaultConfirm, @MapDirectory, @ImageDirectory, @FacilityDirectory)
ELSE
    UPDATE FbsOptions SET DbVersion = {FbsOptions.DB_VERSION}, DefaultBegin = @DefaultBegin, DefaultEnd = @DefaultEnd, ExpiryInterval = @ExpiryInterval, ReminderInterval = @ReminderInterval,
        SmtpServer = @SmtpServer, SmtpPort = @SmtpPort, SmtpFrom = @SmtpFrom, SmtpUser = @SmtpUser, SmtpPassword = @SmtpPassword,
        ReminderTemplate = @ReminderTemplate, ExpiryTemplate = @ExpiryTemplate, ConfirmationTemplate = @ConfirmationTemplate, DefaultConfirm = @DefaultConfirm,
        MapDirectory = @MapDirectory, ImageDirectory = @ImageDirectory, FacilityDirectory = @FacilityDirectory
    WHERE CompanyID = @CompanyID";

        /// <summary>
        /// Fills record from one row. For the blank row SelectRecord creates, every column is
        /// DBNull. Each value then depends on how the Get helpers treat DBNull and, for the two
        /// times and DefaultConfirm, on the arguments passed (09:00, 18:00, true).
        /// </summary>
        private static void ReadRecord(FbsOptions record, DataRow dr)
        {
            record.DbVersion = dr["DbVersion"].GetInt32();
            record.CompanyID = dr["CompanyID"].GetInt32();
            record.DefaultBegin = dr["DefaultBegin"].GetTimeSpan(new TimeSpan(9, 00, 00));
            record.DefaultEnd = dr["DefaultEnd"].GetTimeSpan(new TimeSpan(18, 00, 00));
            record.ExpiryInterval = dr["ExpiryInterval"].GetInt32();
            record.ReminderInterval = dr["ReminderInterval"].GetInt32();
            record.SmtpServer = dr["SmtpServer"].GetString();
            record.SmtpPort = dr["SmtpPort"].GetInt32();
            record.SmtpFrom = dr["SmtpFrom"].GetString();
            record.SmtpUser = dr["SmtpUser"].GetString();
            record.SmtpPassword = dr["SmtpPassword"].GetString();
            record.ReminderTemplate = dr["ReminderTemplate"].GetString();
            record.ExpiryTemplate = dr["ExpiryTemplate"].GetString();
            record.ConfirmationTemplate = dr["ConfirmationTemplate"].GetString();
            record.DefaultConfirm = dr["DefaultConfirm"].GetBoolean(true);
            record.MapDirectory = dr["MapDirectory"].GetString();
            // Null or empty folder settings fall back to subfolders of GlobalSettings.WorkFolder,
            // written with backslash separators in the literals.
            if (String.IsNullOrEmpty(record.MapDirectory))
                record.MapDirectory = Path.Combine(GlobalSettings.WorkFolder, @"FBS\Map");
            record.ImageDirectory = dr["ImageDirectory"].GetString();
            if (String.IsNullOrEmpty(record.ImageDirectory))
                record.ImageDirectory = Path.Combine(GlobalSettings.WorkFolder, @"FBS\Image");
            record.FacilityDirectory = dr["FacilityDirectory"].GetString();
            if (String.IsNullOrEmpty(record.FacilityDirectory))
                record.FacilityDirectory = Path.Combine(GlobalSettings.WorkFolder, @"FBS\Facility");
        }

        /// <summary>
        /// Returns after the first row, so any extra rows for the company are ignored. With no
        /// rows, NewRow supplies an unattached row sharing the table's columns. The returned object
        /// is not saved, and its OptionID stays 0.
        /// </summary>
        public static async Task<FbsOptions> SelectRecord()
        {
            DataSet ds = new DataSet();
            await SqlOperations.Fill(ds, SELECT_OPTION,
                new SqlParameter("@CompanyID", EmsAppData.ActiveCompanyID));

            FbsOptions result = new FbsOptions();
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                ReadRecord(result, dr);
                return result;
            }
            ReadRecord(result, ds.Tables[0].NewRow());
            return result;
        }

        /// <summary>
        /// Saves under EmsAppData.ActiveCompanyID, not record.CompanyID. A record loaded for one
        /// company is therefore written to whichever company is active at call time.
        /// </summary>
        public static async Task UpdateRecord(FbsOptions record)
        {
            await SqlOperations.Execute(UPDATE_OPTION, 
                new SqlParameter("@CompanyID", EmsAppData.ActiveCompanyID),
                new SqlParameter("@DefaultBegin", record.DefaultBegin),
                new SqlParameter("@DefaultEnd", record.DefaultEnd),
                new SqlParameter("@ExpiryInterval", record.ExpiryInterval),
                new SqlParameter("@ReminderInterval", record.ReminderInterval),
                new SqlParameter("@SmtpServer", record.SmtpServer),
                new SqlParameter("@SmtpPort", record.SmtpPort),
                new SqlParameter("@SmtpFrom", record.SmtpFrom),
                new SqlParameter("@SmtpUser", record.SmtpUser),
                new SqlParameter("@SmtpPassword", record.SmtpPassword),
                new SqlParameter("@ReminderTemplate", record.ReminderTemplate),
                new SqlParameter("@ExpiryTemplate", record.ExpiryTemplate),
                new SqlParameter("@ConfirmationTemplate", record.ConfirmationTemplate),
                new SqlParameter("@DefaultConfirm", record.DefaultConfirm),
                new SqlParameter("@MapDirectory", record.MapDirectory),
                new SqlParameter("@ImageDirectory", record.ImageDirectory),
                new SqlParameter("@FacilityDirectory", record.FacilityDirectory));

            // Runs only after the SQL call completes without throwing. SmtpUser and SmtpPassword
            // are saved but left out of these log lines.
            AuditTrail.WriteLog("OPTIONS", "----");
            AuditTrail.WriteLog("OPTIONS", "Edit Options:-");
            AuditTrail.WriteLog("OPTIONS", "DefaultBegin: {0}", record.DefaultBegin);
            AuditTrail.WriteLog("OPTIONS", "DefaultEnd: {0}", record.DefaultEnd);
            AuditTrail.WriteLog("OPTIONS", "ExpiryInterval: {0}", record.ExpiryInterval);
            AuditTrail.WriteLog("OPTIONS", "ReminderInterval: {0}", record.ReminderInterval);
            AuditTrail.WriteLog("OPTIONS", "SmtpServer: {0}", record.SmtpServer);
            AuditTrail.WriteLog("OPTIONS", "SmtpPort: {0}", record.SmtpPort);
            AuditTrail.WriteLog("OPTIONS", "SmtpFrom: {0}", record.SmtpFrom);
            AuditTrail.WriteLog("OPTIONS", "ReminderTemplate: {0}", record.ReminderTemplate);
            AuditTrail.WriteLog("OPTIONS", "ExpiryTemplate: {0}", record.ExpiryTemplate);
            AuditTrail.WriteLog("OPTIONS", "ConfirmationTemplate: {0}", record.ConfirmationTemplate);
            AuditTrail.WriteLog("OPTIONS", "DefaultConfirm: {0}", record.DefaultConfirm);
            AuditTrail.WriteLog("OPTIONS", "MapDirectory: {0}", record.MapDirectory);
            AuditTrail.WriteLog("OPTIONS", "ImageDirectory: {0}", record.ImageDirectory);
            AuditTrail.WriteLog("OPTIONS", "FacilityDirectory: {0}", record.FacilityDirectory);
        }
    }
}
