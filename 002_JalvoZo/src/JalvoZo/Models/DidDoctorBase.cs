/*
 * A directory entry for a doctor, linked to a category by both code and ID and scoped to a
 * project. The file also holds request bodies that carry whole category or doctor lists with a
 * project code and access token. ImageUrl builds a picture address and falls back to an avatar.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalvoZo.Models
{
    public class DidDoctorBase
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key]
        public int ID { get; set; }
        
        public string Name { get; set; }

        public string DocType { get; set; }
        
        [Display(Name="Room")]
        public string SuiteNo { get; set; }
        public string Position { get; set; }
        
        [Display(Name="Profile Picture")]
        public string ImageFile { get; set; }
        
        [Display(Name="Show Picture")]
        public bool ShowImage { get; set; }
        
        /// <summary>
        /// CategoryCode and DidCategoryID both point at a category; nothing here keeps them in
        /// step.
        /// </summary>
        [Display(Name="Category Code")]
        public string CategoryCode { get; set; }
        
        [Display(Name="Code")]
        public string DoctorCode { get; set; }
        
        [Display(Name="Sequence Number")]
        public int SequenceNumber { get; set; }
        public bool Enabled { get; set; }
        public bool Availability { get; set; }

        [Display(Name="Category")]
        public int DidCategoryID { get; set; }

        [Display(Name="Project")]
        public int ProjectID { get; set; }

        public string ImageUrl(string apiUrl)
        {
            if (apiUrl.EndsWith("/")) apiUrl = apiUrl.TrimEnd('/');
            
            if (string.IsNullOrEmpty(ImageFile)) return apiUrl + "/assets/images/users/avatar-1.jpg";
            // Unlike the category and asset helpers, this inserts "/" itself: base "api/" with
            // file "p.jpg" gives "api/p.jpg", but a file "/p.jpg" gives "api//p.jpg".
            return apiUrl + "/" + ImageFile;
        }
    }

    public class UpdateCategoriesRequest
    {
        public string ProjectCode { get; set; }
        public string AccessToken { get; set; }

        public List<DidCategoryBase> Categories { get; set; }
    }
    public class UpdateDoctorsRequest
    {
        public string ProjectCode { get; set; }
        public string AccessToken { get; set; }

        public List<DidDoctorBase> Doctors { get; set; }
    }
}
