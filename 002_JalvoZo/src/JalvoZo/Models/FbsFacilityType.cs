using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalvoZo.Models
{
    /// <summary>
    /// Facility type scoped to a company, with an ID separate from its key.
    /// </summary>
    public class FbsFacilityType
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key]
        public int ID { get; set; }
        
        public int FacilityTypeID { get; set; }

        [Display(Name = "Facility Type")]
        public string FacilityTypeName { get; set; }
        
        /// <summary>
        /// Identifier of the company this facility type pertains to
        /// </summary>
        public int CompanyID { get; set; }
    }
}
