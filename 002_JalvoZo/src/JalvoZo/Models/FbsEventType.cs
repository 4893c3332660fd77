/*
 * A company's event type with a name, blocking and default flags, and an enabled flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalvoZo.Models
{
    public class FbsEventType
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key]
        public int ID { get; set; }

        [Display(Name = "Event Type")]
        public string EventTypeName { get; set; }

        [Display(Name = "Is Blocking Type")]
        public bool IsBlocking { get; set; }

        [Display(Name = "Default")]
        public bool IsDefault { get; set; }
        
        /// <summary>
        /// Identifier of the company this event type pertains to
        /// </summary>
        public int CompanyID { get; set; }

        /// <summary>
        /// With no initialiser IsEnabled starts false, unlike FbsEventStatus, where it defaults to
        /// true.
        /// </summary>
        [Display(Name="IsEnabled")]
        public bool IsEnabled { get; set; }
    }
}
