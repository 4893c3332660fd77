/*
 * A staff login account with a username, password field, last login time, access group and
 * nullable deletion date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalvoZo.Models
{
    public class FbsUser
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key]
        public int UserID { get; set; }

        [Display(Name="Staff Name")]
        public string StaffName { get; set; }

        [Display(Name="Staff Reference Number")]
        public string StaffRef { get; set; }

        public string Username { get; set; }
        public string Pwd { get; set; }

        [Display(Name="Last Login")]
        public DateTime? LastLogin { get; set; }

        [Display(Name="Access Group")]
        public int AccessGroupID { get; set; }
        public DateTime? Deleted { get; set; }

        /// <summary>
        /// NewImage is a public field, not a property, unlike every other member here.
        /// </summary>
        public string NewImage;
    }
}
