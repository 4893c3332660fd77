/*
 * Describes facility records: a plain pairing of a facility ID with a user ID, an extension of
 * FbsFacility, and a per-facility rate. The extension adds navigation properties to the facility's
 * display, display group, type, default booker, default room arrangement, permitted users, company
 * and rates. Facilities sort by name ignoring case, and each rate can build a one-line label from
 * its name, value and type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using EmsCommandWeb.Data;
using JalvoZo.Models;

namespace EmsCommandCenter.FBS
{
    public class FacilityUserPermission
    {
        public int FacilityID { get; set; }
        public int UserID { get; set; }
    }

    public class FbsFacilityEx : FbsFacility,IComparable<FbsFacilityEx>
    {
        public EmsDisplay Display { get; set; }

        [Display(Name = "Display Group")]
        public EmsDisplayGroup DisplayGroup { get; set; }

        [Display(Name = "Facility Type")]
        [ForeignKey("FacType")]
        public FbsFacilityTypeEx FbsFacilityType { get; set; }
        [Display(Name = "Default Booker")]
        [ForeignKey("DefaultBookerID")]
        public virtual FbsBookerEx DefaultBooker { get; set; }
        [Display(Name = "Default Room Arrangement")]
        [ForeignKey("DefaultRoomArrangementID")]
        public virtual FbsRoomArrangementEx DefaultRoomArrangement { get; set; }
        public virtual List<ApplicationUser> PermittedAppUsers { get; set; }

        [ForeignKey("CompanyID")]
        public virtual Company Company { get; set; }

        /// <summary>
        /// Compares FacName ignoring case. String.Compare puts a null name before any non-null one.
        /// If obj itself is null, the exception is swallowed and the two compare as equal.
        /// </summary>
        public int CompareTo(FbsFacilityEx obj)
        {
            try
            {
                return String.Compare(FacName, obj.FacName, true);
            }
            catch
            {
            }
            return 0;
        }
       
        /// <summary>
        /// Yields null whenever Company is null or is not a ThemeData. NotMapped keeps it out of
        /// the database.
        /// </summary>
        [NotMapped]
        public ThemeData Theme => Company as ThemeData;

        /// <summary>
        /// Starts as an empty list, so callers can add rates without a null check.
        /// </summary>
        public List<FbsFacilityRate> Rates { get; set; } = new List<FbsFacilityRate>();
   }
    public class FbsFacilityRate
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int FacilityRateID { get; set; }
        public int FacilityID { get; set; }
        public FbsFacilityEx Facility { get; set; }
        public bool Enabled{ get; set; }

        [Display(Name = "Rate Name")]
        public string RateName { get; set; }

        [Display(Name = "Rate Type")]
        public FbsRateType RateType { get; set; }

        [Display(Name = "Rate Value")]
        public decimal RateValue { get; set; }

        public List<FbsEventEx> Events { get; set; }

        /// <summary>
        /// Rounds RateValue to whole units with group separators. For example, RateName Hall with
        /// 1234.4 gives Hall ($1,234 X), where X is the RateType text. A value of 0 still prints $0
        /// because of the final 0 placeholder.
        /// </summary>
        [NotMapped]
        public string DisplayName => $"{RateName} (${RateValue:###,###,##0} {RateType})";
    }
}
