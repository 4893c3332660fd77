/*
 * Base data for a doctor directory entry: name, type, room, position, picture, display and
 * availability flags, codes, order number, and the owning category and project. ImageUrl builds
 * the picture's absolute URL.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalvoZo.Models
{
    public class DidDoctorBase
    {
        /// <summary>
        /// The database assigns this identity key on insert.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID { get; set; }

        public string Name { get; set; }
        public string DocType { get; set; }

        [Display(Name = "Room")]
        public string SuiteNo { get; set; }

        public string Position { get; set; }

        [Display(Name = "Profile Picture")]
        public string ImageFile { get; set; }

        [Display(Name = "Show Picture")]
        public bool ShowImage { get; set; }

        [Display(Name = "Category Code")]
        public string CategoryCode { get; set; }

        [Display(Name = "Code")]
        public string DoctorCode { get; set; }

        [Display(Name = "Sequence Number")]
        public int SequenceNumber { get; set; }

        public bool Enabled { get; set; }
        public bool Availability { get; set; }

        [Display(Name = "Category")]
        public int DidCategoryID { get; set; }

        [Display(Name = "Project")]
        public int ProjectID { get; set; }

        /// <summary>
        /// Unlike CmsAssetBase.ImageUrl, this inserts a slash, so ImageFile is stored without a
        /// leading one: base "api/" and "p/1.jpg" give "api/p/1.jpg". An empty ImageFile yields a
        /// default avatar image, and a null apiUrl throws.
        /// </summary>
        public string ImageUrl(string apiUrl)
        {
            if (apiUrl.EndsWith("/")) apiUrl = apiUrl.TrimEnd('/');
            if (string.IsNullOrEmpty(ImageFile)) return $"{apiUrl}/assets/images/users/avatar-1.jpg";

            return $"{apiUrl}/{ImageFile}";
        }
    }
}
