/*
 * Company records in two layers. A selectable base adds identity, code, name, domain and a 2FA
 * flag on top of ThemeData. A full company model adds directory paging, contact details with a
 * visibility flag for each, and advertisement settings. Range attributes only bound values when
 * data annotation validation runs; the setters accept anything.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalvoZo.Models
{
    public class SelectableCompanyBase : ThemeData
    {
		[DatabaseGenerated(DatabaseGeneratedOption.Identity), Key]
        public int ID { get; set; }

        [Display(Name="Company Code"), Required]
        public string CompanyCode { get; set; }
        
        [Display(Name="Company Name")]
        public string CompanyName { get; set; }

		[Display(Name="Encourage Two-Factor Authentication")]
		public bool Require2FA { get; set; }
		
		public string Domain { get; set; }

        public string DisplayName
        {
            get
            {
                // Example: CompanyName "Acme" and CompanyCode "AC1" give "Acme (AC1)"; a null name
                // leaves " (AC1)".
                return string.Format("{0} ({1})", CompanyName, CompanyCode);
            }
        }
    }
    
    public class CompanyBase : SelectableCompanyBase
    {
        [Display(Name = "Page Interval (Seconds)"), Range(1, 60)]
        public int PageInterval { get; set; }
        
        /// <summary>
        /// MaxColumns passes validation from 1 to 6 and MaxRows from 1 to 50; zero, the int
        /// default, fails both.
        /// </summary>
        [Display(Name = "Maximum Columns"), Range(1, 6)]
        public int MaxColumns { get; set; }

        [Display(Name = "Maximum Rows"), Range(1, 50)]
        public int MaxRows { get; set; }
        
        public string Address { get; set; }

        [Display(Name="Show Address")]
        public bool ShowAddress { get; set; }
        
        public string Phone { get; set; }

        [Display(Name="Show Phone")]
        public bool ShowPhone { get; set; }

        public string Website { get; set; }

        [Display(Name="Show Website")]
        public bool ShowWebsite { get; set; }
        
        [Display(Name="Directory Title")]
        public string DirectoryTitle { get; set; }

        [Display(Name="Show Contact Page")]
        public bool ShowContactPage { get; set; }

        [Display(Name="Show Description Page")]
        public bool ShowDescriptionPage { get; set; }

        public string Description { get; set; }

        [Display(Name = "Show Advertisements")]
        public bool ShowAdvertisements { get; set; }

        [Display(Name = "Advertisement Source")]
        public string AdvertisementSource { get; set; }

        /// <summary>
        /// Width and height are each bounded to 100 through 10000 by validation, independently of
        /// each other.
        /// </summary>
        [Display(Name = "Advertisement Width"), Range(100, 10000)]
        public int AdvertisementWidth { get; set; }

        [Display(Name = "Advertisement Height"), Range(100, 10000)]
        public int AdvertisementHeight { get; set; }

        public DateTime Created { get; set; }
        public DateTime? Removed { get; set; }
    }
}
