/*
 * Defines the display record in three roles that share EmsDisplayBase. EmsDisplay is the live
 * record with its group, connection and token fields. EmsDisplayTemp is a draft that may point at
 * an approved display, and EmsDisplayDeleted pairs an ID with an approved display. Key, length and
 * foreign-key attributes drive the database mapping. The DataRow constructor and CopyFrom move
 * values field by field. PlayerID is stored as an int and shown in a dashed three-group form.
 */
using JalvoZo.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Text.Json.Serialization;
using EmsCommandWeb.Data;

namespace EmsCommandCenter
{
    public class EmsDisplayBase
    {
        /// <summary>
        /// Database-generated identity key. CopyFrom skips it, so the copy constructor sets it
        /// directly.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int DisplayID { get; set; }
        public int CompanyID { get; set; }

        [JsonIgnore]
        [ForeignKey("CompanyID")]
        public virtual Company Company { get; set; }

        public int DisplayGroupID { get; set; }
        public int PlayerID { get; set; }
        [StringLength(200)]
        public string DisplayName { get; set; }
        [StringLength(100)]
        public string ControlHost { get; set; }
        public int ControlPort { get; set; }
        [StringLength(50)]
        public string ControlUid { get; set; }
        [StringLength(100)]
        public string ControlPwd { get; set; }
        [StringLength(20)]
        public string TeamviewerID { get; set; }
        [StringLength(20)]
        public string TeamviewerPwd { get; set; }
        [StringLength(100)]
        public string WebconHost { get; set; }
        public int WebconPort { get; set; }
        [StringLength(50)]
        public string FtpUid { get; set; }
        [StringLength(100)]
        public string FtpPwd { get; set; }
        public int FtpPort { get; set; }

        public int SortOrder { get; set; }

        public string Region { get; set; }
        public bool EnableAnalytics { get; set; }
        public string AnalyticsProjectCode { get; set; }
        public string DefaultPlaylist { get; set; }
        public int? MonitorVersion { get; set; }
        public string PlayerVersion { get; set; }
        /// <summary>
        /// Neither read from a DataRow nor copied by CopyFrom.
        /// </summary>
        public MonitorCommand PendingCommand { get; set; }
        public DateTime? LastPing { get; set; }
        public int? LogInterval { get; set; }
        public DateTime? NextLog { get; set; }
        public bool EnableSync { get; set; }

        // Map
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string PlaceUrl { get; set; }
        public string StreetViewUrl { get; set; }

        /// <summary>
        /// Splits PlayerID into three zero-padded groups of three digits, e.g. 12345678 gives
        /// 012-345-678.
        /// </summary>
        public string GetPlayerID() 
        {
            return string.Format("{0:000}-{1:000}-{2:000}", PlayerID / 1000000, (PlayerID / 1000) % 1000, PlayerID % 1000 );
        }
        /// <summary>
        /// Inverse of GetPlayerID: each dash-separated part multiplies the total by 1000 and adds
        /// its number, so 012-345-678 gives 12345678. A non-numeric part still shifts but adds 0,
        /// so 1-x-3 gives 1000003. Null text throws.
        /// </summary>
        public static int ParsePlayerID(string text)
        {
            int i = 0;
            string[] s = text.Split('-');
            foreach(var s1 in s)
            {
                i *= 1000;
                int num;
                if (int.TryParse(s1, out num))
                    i += num;
            }
            return i;
        }
        /// <summary>
        /// Copies all settings except DisplayID, CompanyID, DisplayGroupID and PendingCommand, so
        /// the target keeps its identity and owner. Navigation properties are left as they are.
        /// </summary>
        public void CopyFrom(EmsDisplayBase value)
        {
            PlayerID = value.PlayerID;
            DisplayName = value.DisplayName;
            ControlHost = value.ControlHost;
            ControlPort = value.ControlPort;
            ControlUid = value.ControlUid;
            ControlPwd = value.ControlPwd;
            TeamviewerID = value.TeamviewerID;
            TeamviewerPwd = value.TeamviewerPwd;
            WebconHost = value.WebconHost;
            WebconPort = value.WebconPort;
            FtpUid = value.FtpUid;
            FtpPwd = value.FtpPwd;
            FtpPort = value.FtpPort;
            SortOrder = value.SortOrder;
            Region = value.Region;
            EnableAnalytics = value.EnableAnalytics;
            AnalyticsProjectCode = value.AnalyticsProjectCode;
            DefaultPlaylist = value.DefaultPlaylist;
            MonitorVersion = value.MonitorVersion;
            PlayerVersion = value.PlayerVersion;
            LastPing = value.LastPing;
            LogInterval = value.LogInterval;
            NextLog = value.NextLog;
            EnableSync = value.EnableSync;
            Latitude = value.Latitude;
            Longitude = value.Longitude;
            PlaceUrl = value.PlaceUrl;
            StreetViewUrl = value.StreetViewUrl;
        }
    }

    public class EmsDisplay: EmsDisplayBase
    {
        [ForeignKey("DisplayGroupID")]
        public EmsDisplayGroup DisplayGroup { get; set; }
        public string ConnectionID { get; set; }
        public string AccessToken { get; set; } 
        public DateTime? AccessTokenExpiry { get; set; }


        // Constructors

        public EmsDisplay()
        {
        }

        /// <summary>
        /// Every column named here must exist in the row's table, or the indexer throws. CompanyID,
        /// PlayerVersion, LastPing and PendingCommand are not read and keep their defaults.
        /// </summary>
        public EmsDisplay(DataRow dr)
        {
            DisplayID = dr["DisplayID"].GetInt32();
            DisplayGroupID = dr["DisplayGroupID"].GetInt32();
            PlayerID = dr["PlayerID"].GetInt32();
            DisplayName = dr["DisplayName"].GetString();
            EnableAnalytics = dr["EnableAnalytics"].GetBoolean(false);
            AnalyticsProjectCode = dr["AnalyticsProjectCode"].GetString();
            Region = dr["Region"].GetString();
            ControlHost = dr["ControlHost"].GetString();
            ControlPort = dr["ControlPort"].GetInt32();
            ControlUid = dr["ControlUid"].GetString();
            ControlPwd = dr["ControlPwd"].GetString();
            TeamviewerID = dr["TeamviewerID"].GetString();
            TeamviewerPwd = dr["TeamviewerPwd"].GetString();
            WebconHost = dr["WebconHost"].GetString();
            WebconPort = dr["WebconPort"].GetInt32();
            FtpUid = dr["FtpUid"].GetString();
            FtpPwd = dr["FtpPwd"].GetString();
            FtpPort = dr["FtpPort"].GetInt32();
            SortOrder = dr["SortOrder"].GetInt32();
            DefaultPlaylist = dr["DefaultPlaylist"].GetString();
            MonitorVersion = SqlExtract.GetInt32(dr["MonitorVersion"]);
            // The as casts give null for DBNull, and also for a column whose stored type is not
            // exactly int or DateTime.
            LogInterval = dr["LogInterval"] as int?;
            NextLog = dr["NextLog"] as DateTime?;
            EnableSync = dr["EnableSync"].GetBoolean(false);

            Latitude = dr["Latitude"].GetDouble(0);
            Longitude = dr["Longitude"].GetDouble(0);
            PlaceUrl = dr["PlaceUrl"].GetString();
            StreetViewUrl = dr["StreetViewUrl"].GetString();
        }

        /// <summary>
        /// Sets the identity fields first because CopyFrom skips them. ConnectionID, AccessToken,
        /// AccessTokenExpiry, DisplayGroup and Schedules are not copied.
        /// </summary>
        public EmsDisplay(EmsDisplay value)
        {
            DisplayID = value.DisplayID;
            DisplayGroupID = value.DisplayGroupID;
            CompanyID = value.CompanyID;
            CopyFrom(value);
        }

        [JsonIgnore]
        public virtual List<EmsScheduleDisplay> Schedules { get; set; }
    }

    /// <summary>
    /// Draft display with its own link to EmsDisplayGroupTemp. ApprovedDisplay is the live record
    /// it relates to.
    /// </summary>
    public class EmsDisplayTemp : EmsDisplayBase
    {
        [ForeignKey("DisplayGroupID")]
        public EmsDisplayGroupTemp DisplayGroup { get; set; }

        // Oluşturuldu veya düzenlendiğinde, bu alan, var olanDisplay alanıyla eşleştirilene veya
        // önerilen bir düzenlemeyi reddedene kadar NULL değerini alır.
        public int? ApprovedDisplayID { get; set; }

        public virtual EmsDisplay ApprovedDisplay { get; set; }

    }

    /// <summary>
    /// ApprovedDisplayID is required here, unlike on EmsDisplayTemp, so each entry refers to a live
    /// EmsDisplay.
    /// </summary>
    public class EmsDisplayDeleted 
    {
        public int DisplayID { get; set; }
        public int ApprovedDisplayID { get; set; }
        public virtual EmsDisplay ApprovedDisplay { get; set; }
    }
}
