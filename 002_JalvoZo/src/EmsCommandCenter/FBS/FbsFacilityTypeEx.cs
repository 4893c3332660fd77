/*
 * Facility type entity linked to its company through CompanyID. The copy constructor carries over
 * CompanyID, FacilityTypeID and FacilityTypeName, but not the Company navigation.
 */
using JalvoZo.Models;
using System.ComponentModel.DataAnnotations.Schema;
using EmsCommandWeb.Data;

namespace EmsCommandCenter.FBS
{
    public class FbsFacilityTypeEx : FbsFacilityType
   {
        [ForeignKey("CompanyID")]
        public virtual Company Company { get; set; }

        public FbsFacilityTypeEx()
        {
        }

        public FbsFacilityTypeEx(FbsFacilityTypeEx value)
        {
            CompanyID = value.CompanyID;
            FacilityTypeID = value.FacilityTypeID;
            FacilityTypeName = value.FacilityTypeName;
        }
   }
}
