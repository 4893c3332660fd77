/*
 * Defines a display group as a shared base plus three roles. EmsDisplayGroup is the live group
 * with its company, permitted users and active publish. EmsDisplayGroupTemp is a draft that may
 * point at an approved group, and EmsDisplayGroupDeleted pairs an ID with an approved group. The
 * base holds layout defaults, overriding and event playlists, map and directory placement, and
 * publish state. Values come from a DataRow, a group name or another group. CopyFrom is the one
 * place that lists which settings move between records.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text.Json.Serialization;

namespace EmsCommandCenter
{
    public class EmsDisplayGroupBase
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int DisplayGroupID { get; set; }
        [StringLength(200)]
        public string GroupName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// These initializers are what the parameterless constructor keeps: 1920x1080, one column,
        /// one row. The DataRow constructor overwrites them from the row.
        /// </summary>
        public int DefaultWidth { get; set; } = 1920;
        public int DefaultHeight { get; set; } = 1080;
        public int DefaultColumns { get; set; } = 1;
        public int DefaultRows { get; set; } = 1;
        // The interval, in seconds, to show the overriding playlist before
        // returning to the main schedule.
        // Zero or negative value means do not override
        [Display(Name = "Overriding Playlist Interval")]
        public int? OverridingInterval { get; set; } = 0;
        [Display(Name = "Overriding Playlist")]
        public string OverridingPlaylist { get; set; } = "";
        public int? X { get; set; }
        public int? Y { get; set; }
        public int? MapID { get; set; }
        public int? DirectoryID { get; set; }
        public int CompanyID { get; set; }

        [Display(Name = "Event Playlist")]
        public string EventPlaylist { get; set; }
        [Display(Name = "Event Placeholder")]
        public string EventPlaceholder { get; set; }
        [Display(Name = "Next Publish")]
        public DateTime? NextPublish { get; set; }
        public int? NextPublishUserID { get; set; }
        public DateTime? PublishCompleted { get; set; }
        public string PublishError { get; set; }

        // Constructors

        public EmsDisplayGroupBase()
        {
        }
        /// <summary>
        /// The core columns from DisplayGroupID through DirectoryID must exist in the row. Event
        /// and publish columns are read only when the table has them, so tables without those
        /// columns still load. CompanyID is not read and stays 0.
        /// </summary>
        public EmsDisplayGroupBase(DataRow dr)
        {
            DisplayGroupID = dr["DisplayGroupID"].ToInt32();
            GroupName = DbConvert.ToString(dr["GroupName"]);
            Description = DbConvert.ToString(dr["Description"]);
            DefaultWidth = (dr["DefaultWidth"]).ToInt32();
            DefaultHeight = (dr["DefaultHeight"]).ToInt32();
            DefaultColumns = (dr["DefaultColumns"]).ToInt32();
            DefaultRows = (dr["DefaultRows"]).ToInt32();
            OverridingInterval = dr["OverridingInterval"].ToInt32();
            OverridingPlaylist = DbConvert.ToString(dr["OverridingPlaylist"]);
            if(dr.Table.Columns.Contains("EventPlaylist"))
                EventPlaylist = DbConvert.ToString(dr["EventPlaylist"]);
            if(dr.Table.Columns.Contains("EventPlaceholder"))
                EventPlaceholder = DbConvert.ToString(dr["EventPlaceholder"]);
            X = dr["X"].ToInt32();
            Y = dr["Y"].ToInt32();
            MapID = dr["MapID"].ToInt32();
            DirectoryID = dr["DirectoryID"].ToInt32();
            if(dr.Table.Columns.Contains("NextPublish"))
                NextPublish = dr["NextPublish"].ToNullableDateTime();
            if(dr.Table.Columns.Contains("NextPublishUserID"))
                NextPublishUserID = dr["NextPublishUserID"].ToNullableInt32();
            if(dr.Table.Columns.Contains("PublishCompleted"))
                PublishCompleted = dr["PublishCompleted"].ToNullableDateTime();
            if(dr.Table.Columns.Contains("PublishError"))
                PublishError = DbConvert.ToString(dr["PublishError"]);
        }
        /// <summary>
        /// Builds an unsaved group with ID 0 and the same defaults as the initializers. It matches
        /// a default-constructed group except for the name.
        /// </summary>
        public EmsDisplayGroupBase(string groupName)
        {
            DisplayGroupID = 0;
            GroupName = groupName;
            DefaultWidth = 1920;
            DefaultHeight = 1080;
            DefaultColumns = 1;
            DefaultRows = 1;
            OverridingInterval = 0;
            OverridingPlaylist = "";
        }
        /// <summary>
        /// Gives null when GroupName is unset.
        /// </summary>
        public override string ToString()
        {
            return GroupName;
        }
        /// <summary>
        /// Copies DisplayGroupID and CompanyID, which CopyFrom leaves out, then every other
        /// setting.
        /// </summary>
        public EmsDisplayGroupBase(EmsDisplayGroupBase value)
        {
            DisplayGroupID = value.DisplayGroupID;
            CompanyID = value.CompanyID;
            CopyFrom(value);
        }

        /// <summary>
        /// Copies every setting except DisplayGroupID and CompanyID, so the target keeps its
        /// identity and owner. Subclass members such as Company, PermittedUsers or
        /// ApprovedDisplayGroupID are left alone.
        /// </summary>
        public void CopyFrom(EmsDisplayGroupBase value)
        {
            GroupName = value.GroupName;
            Description = value.Description;
            DefaultWidth = value.DefaultWidth;
            DefaultHeight = value.DefaultHeight;
            DefaultColumns = value.DefaultColumns;
            DefaultRows = value.DefaultRows;
            OverridingInterval = value.OverridingInterval;
            OverridingPlaylist = value.OverridingPlaylist;
            EventPlaylist = value.EventPlaylist;
            EventPlaceholder = value.EventPlaceholder;
            NextPublish = value.NextPublish;
            NextPublishUserID = value.NextPublishUserID;
            PublishCompleted = value.PublishCompleted;
            PublishError = value.PublishError;
            X = value.X;
            Y = value.Y;
            MapID = value.MapID;
            DirectoryID = value.DirectoryID;

        }

        /// <summary>
        /// Same root as DisplayGroupOperations.GetWorkFolder, plus a Temp subfolder. JsonIgnore
        /// keeps this computed path out of JSON.
        /// </summary>
        [JsonIgnore]
        public string TempFolder => Path.Combine(GlobalSettings.WorkFolder, $"DISPLAY_GROUP_{DisplayGroupID}\\{"Temp"}");
    }


    public class EmsDisplayGroup : EmsDisplayGroupBase
    {

        [JsonIgnore]
        public virtual EmsCommandWeb.Data.Company Company { get; set; }

        [JsonIgnore]
        public virtual EmsCommandWeb.Data.ApplicationUser NextPublishUser { get; set; }

        // Constructors

        public EmsDisplayGroup()
        {
        }
        public EmsDisplayGroup(DataRow dr)
            : base(dr)
        {
        }
        public EmsDisplayGroup(string groupName)
            : base(groupName)
        {
        }
        public EmsDisplayGroup(EmsDisplayGroupBase value)
            : base(value)
        {
        }

        [JsonIgnore]
        public virtual List<EmsCommandWeb.Data.ApplicationUser> PermittedUsers { get; set; }

        /// <summary>
        /// Key of the publish run tied to this group, with ActivePublishInProgress as its
        /// navigation property; null means no run is linked.
        /// </summary>
        public int? ActivePublishInProgressID { get; set; }
        public virtual PublishInProgress ActivePublishInProgress { get; set; }
    }

    public class EmsDisplayGroupTemp : EmsDisplayGroupBase
    {
        [JsonIgnore]
        public virtual EmsCommandWeb.Data.Company Company { get; set; }

        // Oluşturuldu veya düzenlendiğinde, bu alan, var olanDisplayGroup alanıyla eşleştirilene veya
        // önerilen bir düzenlemeyi reddedene kadar NULL değerini alır.
        public int? ApprovedDisplayGroupID { get; set; }

        public virtual EmsDisplayGroup ApprovedDisplayGroup { get; set; }

        public EmsDisplayGroupTemp()
        {
        }

        /// <summary>
        /// The base copy constructor gives the draft the source's DisplayGroupID and CompanyID.
        /// ApprovedDisplayGroupID stays null until it is set separately.
        /// </summary>
        public EmsDisplayGroupTemp(EmsDisplayGroupBase value) : base(value)
        {
        }
    }

    /// <summary>
    /// ApprovedDisplayGroupID is required here, unlike on the draft type.
    /// </summary>
    public class EmsDisplayGroupDeleted 
    {
        public int DisplayGroupID { get; set; }
        public int ApprovedDisplayGroupID { get; set; }

        public virtual EmsDisplayGroup ApprovedDisplayGroup { get; set; }
    }
}
