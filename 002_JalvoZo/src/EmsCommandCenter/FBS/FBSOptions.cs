/*
 * Holds one company's booking settings as a database entity: event defaults, confirmation and
 * reminder deadlines, SMTP settings and email templates, operating hours, usage counting rules,
 * storage folders and Microsoft sync settings. Validate repairs the usage settings in place;
 * FullDayMinutes is checked against both the operating hours and UsageGranularity, so its outcome
 * shifts if either changes. Encrypt and Decrypt share one key derived from MicrosoftTenantID and
 * MicrosoftClientID, so text encrypted before either ID changes no longer decrypts to the same
 * value afterwards. The Full*Directory properties resolve relative folder settings against
 * GlobalSettings.WorkFolder.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using EmsCommandCenter.FBS;
using EmsCommandCenter.Models;
using EmsCommandWeb.Data;

namespace EmsCommandCenter.FBS
{
    /// <summary>
    /// FBS Options are stored in the database. These options control the behavior of 
    /// the booking system.
    /// For example, email configuration, expiry behavior,
    /// usage statistics behavior.
    /// </summary>
    public class FbsOptions
    {
        /// <summary>
        /// Stamped into the DbVersion column by both the insert and the update that
        /// FbsOptionsOperations runs, whatever DbVersion the record held.
        /// </summary>
        public const int DB_VERSION = 11;
        /// <summary>
        /// The three default templates share the tokens ##USER##, ##EVENT##, ##BEGIN##, ##END## and
        /// ##VENUE## and use CRLF line breaks. This one also embeds ##RECORD## in an event link.
        /// </summary>
        public const string DEFAULT_REMINDER_TEMPLATE =
            "Dear ##USER##,\r\n" +
            "\r\n" +
            "Your event: ##EVENT## (##BEGIN## - ##END##), ##VENUE## has " +
            "not yet been confirmed. Please submit confirmation form.\r\n" +
            "\r\n" +
            "View the event at http://fbs-server/ViewEvent.aspx?EventID=##RECORD##.\r\n" +
            "\r\n" +
            "This message is system generated.\r\n";
        public const string DEFAULT_CONFIRMATION_TEMPLATE =
            "Dear ##USER##,\r\n" +
            "\r\n" +
            "Your event: ##EVENT## (##BEGIN## - ##END##), ##VENUE## has been confirmed.\r\n" +
            "\r\n" +
            "This message is system generated.\r\n";
        public const string DEFAULT_EXPIRY_TEMPLATE =
            "Dear ##USER##,\r\n" +
            "\r\n" +
            "Your event: ##EVENT## (##BEGIN## - ##END##), ##VENUE## has been removed because no " +
            "confirmation is recevied.\r\n" +
            "\r\n" +
            "This message is system generated.\r\n";

        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int OptionID { get; set; }
        /// <summary>
        /// Identifies the owning company. FbsOptionsOperations selects and upserts by the active
        /// company's ID rather than reading this property.
        /// </summary>
        public int CompanyID { get; set; }
        [JsonIgnore]
        public virtual Company Company { get; set; }
        [Display(Name = "Version")]
        public int DbVersion { get; set; }
        [Display(Name="Default Event Begin Time")]
        public TimeSpan DefaultBegin { get; set; }
        [Display(Name = "Default Event End Time")]
        public TimeSpan DefaultEnd { get; set; }
        [Display(Name = "Confirmation Waiting Deadline")]
        public int ExpiryInterval { get; set; }
        [Display(Name = "Reminder Waiting Deadline")]
        public int ReminderInterval { get; set; }
        [Display(Name = "SMTP Server Address")]
        public string SmtpServer { get; set; }
        [Display(Name = "SMTP Server Port")]
        public int SmtpPort { get; set; }
        [Display(Name = "Reply Email Address")]
        public string SmtpFrom { get; set; }
        [Display(Name = "Email Username")]
        public string SmtpUser { get; set; }
        [Display(Name = "Email Password")]
        public string SmtpPassword { get; set; }
        [Display(Name = "Reminder Template")]
        public string ReminderTemplate { get; set; }
        [Display(Name = "Expiry Email Template")]
        public string ExpiryTemplate { get; set; }
        [Display(Name = "Confirmation Email Template")]
        public string ConfirmationTemplate { get; set; }
        [Display(Name = "Events are Confirmed by Default")]
        public bool DefaultConfirm { get; set; }
        [Display(Name = "Maximum Event Time (minutes)")]
        public int? MaxEventMinutes { get; set; }
        [Display(Name = "Operating Start Time")]
        public TimeSpan OperatingStartTime { get; set; }
        [Display(Name = "Operating End Time")]
        public TimeSpan OperatingEndTime { get; set; }
        [Display(Name = "Restrict to Operating Time")]
        public bool RestrictToOperatingTime { get; set; }
        [Display(Name = "Show Company Name for Bookers")]
        public bool ShowCompanyNameForBookers { get; set; }
        [Display(Name = "Event Remarks")]
        public string EventRemarks { get; set; }
        [Display(Name = "Saturday is Bookabled")]
        public bool BookableSaturday { get; set; }
        [Display(Name = "Sunday is Bookabled")]
        public bool BookableSunday { get; set; }
        /// <summary>
        /// Number of parts a day of usage is split into. Validate turns zero or a negative value
        /// into 2.
        /// </summary>
        [Display(Name = "Usage Granularity (1 = 1 day, 2 = 0.5 day, 4 = 0.25 day, 5 = 0.2 day)")]
        public int UsageGranularity { get; set; } // 1 | 2 | 4 | 5
        /// <summary>
        /// Validate may overwrite this with the operating span in minutes, or raise it to 1.
        /// </summary>
        [Display(Name = "Minimum Minutes to Qualify as Full Day Usage (480 = 8 hours, 720 = 12 hours)")]
        public int FullDayMinutes { get; set; }
        [Display(Name = "Email Notification CC (Separate with semi-colon ';' for multiple recipients)")]
        public string EmailCc { get; set; }
        [Display(Name = "MapDirectory")]
        public string MapDirectory { get; set; }
        [Display(Name = "FacilityDirectory")]
        public string FacilityDirectory { get; set; }
        [Display(Name = "ImageDirectory")]
        public string ImageDirectory { get; set; }

        [Display(Name="Microsoft Directory (Tenant) ID")]
        public string MicrosoftTenantID { get; set; } = "00000000-0000-0000-0000-000000000000";
        [Display(Name="Microsoft Application (Client) ID")]
        public string MicrosoftClientID { get; set; } = "00000000-0000-0000-0000-000000000000";
        [Display(Name="Microsoft Graph Scopes (Default: user.read,calendars.read,calendars.readwrite)")]
        public string MicrosoftGraphScopes { get; set; } = "user.read,calendars.read,calendars.readwrite";

        /// <summary>
        /// True only when sync is switched on and the tenant ID, client ID and scopes are all
        /// non-empty. MicrosoftSyncEnabled alone is not enough.
        /// </summary>
        public bool MicrosoftSyncEnabledFully =>
            MicrosoftSyncEnabled && 
            !String.IsNullOrEmpty(MicrosoftTenantID) && 
            !String.IsNullOrEmpty(MicrosoftClientID) && 
            !String.IsNullOrEmpty(MicrosoftGraphScopes);

        [Display(Name="Enable Microsoft Sync")]
        public bool MicrosoftSyncEnabled { get; set; }
        [Display(Name="Sync Microsoft Before View")]
        public bool MicrosoftSyncOnView { get; set; }

        [Display(Name="Microsoft Synchronization Interval (minutes) (Default: 5)")]
        public int MicrosoftSyncMinutes { get; set; } = 5;
        [Display(Name="Microsoft Synchronization Range (days ago) (Default: 30)")]
        public int MicrosoftSyncHistoryDays { get; set; } = 30;
        [Display(Name="Microsoft Synchronization Range (days upcoming) (Default: 180)")]
        public int MicrosoftSyncFutureDays { get; set; } = 180;

        [Display(Name="Microsoft Last Synchronization")]
        public DateTime? MicrosoftLastSync { get; set; }
        [Display(Name="Microsoft Notification URL")]
        public string MicrosoftNotificationUrl { get; set; }

        /// <summary>
        /// Normalizes the usage settings in place. Afterwards, UsageGranularity and FullDayMinutes
        /// are both at least 1.
        /// </summary>
        public void Validate()
        {
            if (UsageGranularity <= 0)
                UsageGranularity = 2;

            // Overnight windows wrap past midnight: 22:00 to 06:00 is -960 minutes, plus 1440
            // gives 480. Equal start and end times give 0, not a full day.
            double operatingMinutes = (OperatingEndTime - OperatingStartTime).TotalMinutes;
            if (operatingMinutes < 0)
                operatingMinutes += (double)TimeSpan.FromDays(1).TotalMinutes;

            // True when FullDayMinutes is at most g/(g+1) of the span, where g is
            // UsageGranularity. With g = 2 and 540 operating minutes, 300 gives 900 <= 1080 and
            // becomes 540, while 480 gives 1440 > 1080 and stays. Zero or negative values always
            // pass and take the span. The cast drops fractional minutes.
            if (FullDayMinutes * (UsageGranularity + 1) <= (int)operatingMinutes * UsageGranularity)
                FullDayMinutes = (int)operatingMinutes;

            // Reached with 0 only when the operating span was 0, so a full day never requires zero
            // minutes.
            if (FullDayMinutes == 0)
                FullDayMinutes = 1;
        }

        /// <summary>
        /// Reverses Encrypt. It expects a Base64 IV, a colon, then Base64 ciphertext, and rebuilds
        /// the same TripleDES key from the tenant and client IDs. A value with no colon fails at
        /// servers[1]. A changed key or damaged data typically ends in a CryptographicException.
        /// </summary>
        public async Task<string> Decrypt(string value)
        {
            // The UTF-8 bytes of tenant ID, a fixed string and client ID are hashed with SHA-256.
            // Of the 32 resulting bytes, the first 24 become the TripleDES key.
            byte[] secret = Encoding.UTF8.GetBytes(this.MicrosoftTenantID + "SALT_PLACEHOLDER" + this.MicrosoftClientID);
            byte[] key = SHA256.Create().ComputeHash(secret, 0, secret.Length);
            string[] servers = value.Split(':');
            byte[] data = Convert.FromBase64String(servers[1]);

            TripleDES des = TripleDES.Create();
            des.Key = key.Take(24).ToArray();
            des.IV = Convert.FromBase64String(servers[0]);
            ICryptoTransform decryptor = des.CreateDecryptor();
            using (var stream = new CryptoStream(new MemoryStream(data), decryptor, CryptoStreamMode.Read))
            {
                using (var ms = new MemoryStream())
                {
                    await stream.CopyToAsync(ms);
                    return Encoding.UTF8.GetString(ms.ToArray());
                }
            }
        }

        /// <summary>
        /// TripleDES.Create picks a fresh random IV on each call, so equal inputs give different
        /// outputs. For example, the 8-byte IV becomes 12 Base64 characters, and a 3-byte input
        /// pads to one 8-byte block, another 12 characters, giving 25 characters with the colon.
        /// </summary>
        public string Encrypt(string value)
        {
            // Same key derivation as Decrypt. The two must stay identical or stored values stop
            // round-tripping.
            byte[] secret = Encoding.UTF8.GetBytes(this.MicrosoftTenantID + "SALT_PLACEHOLDER" + this.MicrosoftClientID);
            byte[] key = SHA256.Create().ComputeHash(secret, 0, secret.Length);
            byte[] input = Encoding.UTF8.GetBytes(value);

            TripleDES des = TripleDES.Create();
            des.Key = key.Take(24).ToArray();
            var iv = Convert.ToBase64String(des.IV);
            ICryptoTransform encryptor = des.CreateEncryptor();
            using (var ms = new MemoryStream())
            {
                using (var stream = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                {
                    stream.Write(input, 0, input.Length);
                    // FlushFinalBlock writes the padded last block; reading ms before it would
                    // miss that block.
                    stream.FlushFinalBlock();
                    return iv + ":" + Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        /// <summary>
        /// Relative settings are combined under GlobalSettings.WorkFolder, and null or empty yields
        /// WorkFolder itself. A rooted path is returned unchanged.
        /// </summary>
        [NotMapped]
        public string FullMapDirectory
        {
            get 
            {
                if (!Path.IsPathRooted(MapDirectory ?? ""))
                    return Path.Combine(GlobalSettings.WorkFolder, MapDirectory ?? "");
                return MapDirectory;
            }
        }

        /// <summary>
        /// Same resolution as FullMapDirectory, applied to FacilityDirectory.
        /// </summary>
        [NotMapped]
        public string FullFacilityDirectory
        {
            get 
            {
                if (!Path.IsPathRooted(FacilityDirectory ?? ""))
                    return Path.Combine(GlobalSettings.WorkFolder, FacilityDirectory ?? "");
                return FacilityDirectory;
            }
        }

        /// <summary>
        /// Same resolution as FullMapDirectory, applied to ImageDirectory.
        /// </summary>
        [NotMapped]
        public string FullImageDirectory
        {
            get 
            {
                if (!Path.IsPathRooted(ImageDirectory ?? ""))
                    return Path.Combine(GlobalSettings.WorkFolder, ImageDirectory ?? "");
                return ImageDirectory;
            }
        }
    }
}
