/*
 * Holds a bookable facility's settings: identity, type, capacity, position on images and maps,
 * external calendar credentials, defaults for new bookings, display links and rate. CopyFrom moves
 * the editable settings over from another instance. CurrentEvent is not stored in the database,
 * and it alone drives the Status text and the IsAvailable flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalvoZo.Models
{
    public class FbsFacility
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        public int FacilityID { get; set; }
        [Display(Name = "Facility Name")]
        public string FacName { get; set; }
        [Display(Name = "Facility Type")]
        public int FacType { get; set; }
        public int Priority { get; set; }
        public int Capacity { get; set; }
        public string Floor { get; set; }
        public string Wing { get; set; }
        public string Description { get; set; }
        public string FacImage { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int MapID { get; set; }
        public int MapX { get; set; }
        public int MapY { get; set; }
        public int MiniX { get; set; }
        public int MiniY { get; set; }
        [Display(Name="Microsoft User ID")]
        public string MicrosoftUserID { get; set; }
        [Display(Name="Microsoft Password")]
        public string MicrosoftPassword { get; set; }
        [Display(Name = "Default Booker")]
        public int DefaultBookerID { get; set; }
        [Display(Name = "Default Room Arrangement")]
        public int DefaultRoomArrangementID { get; set; }
        public int CompanyID { get; set; }
        [Display(Name = "Display")]
        public int? DisplayID { get; set; }
        [Display(Name = "Display Group")]
        public int? DisplayGroupID { get; set; }
        [Display(Name = "Default Rate")]
        public decimal Rate { get; set; }
        [Display(Name = "Require Permission")]
        public bool RequirePermission { get; set; }

        /// <summary>
        /// Copies every setting except FacilityID and CompanyID, so the target keeps its own key
        /// and owner; CurrentEvent is not copied either.
        /// </summary>
        public void CopyFrom(FbsFacility other)
        {
            this.FacName = other.FacName;
            this.FacType = other.FacType;
            this.Priority = other.Priority;
            this.Capacity = other.Capacity;
            this.Floor = other.Floor;
            this.Wing = other.Wing;
            this.Description = other.Description;
            this.FacImage = other.FacImage;
            this.X = other.X;
            this.Y = other.Y;
            this.Width = other.Width;
            this.Height = other.Height;
            this.MapID = other.MapID;
            this.MapX = other.MapX;
            this.MapY = other.MapY;
            this.MiniX = other.MiniX;
            this.MiniY = other.MiniY;
            this.DisplayID = other.DisplayID;
            this.DisplayGroupID = other.DisplayGroupID;
            this.RequirePermission = other.RequirePermission;
            this.MicrosoftUserID = other.MicrosoftUserID;
            this.MicrosoftPassword = other.MicrosoftPassword;
            this.DefaultBookerID = other.DefaultBookerID;
            this.DefaultRoomArrangementID = other.DefaultRoomArrangementID;
            this.Rate = other.Rate;
        }

        /// <summary>
        /// Stays null unless a caller assigns the facility's current booking; Status and
        /// IsAvailable both read only this property.
        /// </summary>
        [NotMapped]
        public FbsEvent CurrentEvent { get; set; }

        /// <summary>
        /// Gives Booked when CurrentEvent is set and Available otherwise, in step with IsAvailable.
        /// </summary>
        public string Status
        {
            get
            {
                if (CurrentEvent != null)
                    return "Booked";
                else
                    return "Available";
            }
        }

        /// <summary>
        /// True exactly when Status would be Available.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                return this.CurrentEvent == null;
            }
        }
    }
}
