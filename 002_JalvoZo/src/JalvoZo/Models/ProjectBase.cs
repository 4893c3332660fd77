using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalvoZo.Models
{
    /// <summary>
    /// Project record with feature switches and soft-delete tracking.
    /// </summary>
    public class ProjectBase
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID { get; set; }
        #region User Input

        /// <summary>
        /// Company ID of the project
        /// </summary>
        [Display(Name = "Company")]
        public int CompanyID { get; set; }

        /// <summary>
        /// Project code, which is unique within the company
        /// </summary>
        [Required]
        public string Code { get; set; }

        /// <summary>
        /// Name of the project
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Example: Name "Central" and Code "C1" give "Central (C1)". A null part turns into an
        /// empty string.
        /// </summary>
        public string DisplayName { get => Name + " (" + Code + ")"; }

        /// <summary>
        /// Language to label a singular directory. Example: Mall, Outlet, Window, etc.
        /// </summary>
        [Display(Name = "Directory Singular Name")]
        public string DirectorySingularName { get; set; }

        /// <summary>
        /// Language to label plural directories. Example: Malls, Outlets, Windows, etc.
        /// </summary>
        [Display(Name = "Directory Plural Name")]
        public string DirectoryPluralName { get; set; }

        /// <summary>
        /// Features that a project is using
        /// </summary>
        public ProjectFeatures Feature { get; set; }

        /// <summary>
        /// Not stored itself, because it only reads and sets the Analytics bit of Feature. The
        /// other bits stay unchanged.
        /// </summary>
        [NotMapped]
        [Display(Name = "Enable Analytics")]
        public bool EnableAnalytics
        {
            get => (Feature & ProjectFeatures.Analytics) == ProjectFeatures.Analytics;
            set
            {
                if (value) Feature |= ProjectFeatures.Analytics;
                else Feature &= ~ProjectFeatures.Analytics;
            }
        }

        /// <summary>
        /// Reads and sets only the Directory bit of Feature.
        /// </summary>
        [NotMapped]
        [Display(Name = "Enable Directory")]
        public bool EnableDirectory
        {
            get => (Feature & ProjectFeatures.Directory) == ProjectFeatures.Directory;
            set
            {
                if (value) Feature |= ProjectFeatures.Directory;
                else Feature &= ~ProjectFeatures.Directory;
            }
        }

        /// <summary>
        /// Reads and sets only the Content bit of Feature.
        /// </summary>
        [NotMapped]
        [Display(Name = "Enable Content")]
        public bool EnableContent
        {
            get => (Feature & ProjectFeatures.Content) == ProjectFeatures.Content;
            set
            {
                if (value) Feature |= ProjectFeatures.Content;
                else Feature &= ~ProjectFeatures.Content;
            }
        }

        /// <summary>
        /// Special access token of a project to authenticate non user GET/POST operations
        /// </summary>
        [Display(Name = "Access Token")]
        public string AccessToken { get; set; }

        #endregion

        #region DB Operation Tracking

        /// <summary>
        /// Tracks when the project is created in the database
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Tracks when the project is modified in the database
        /// </summary>
        public DateTime Modified { get; set; }

        /// <summary>
        /// Tracks when the project is removed in the database (soft delete)
        /// </summary>
        public DateTime? Removed { get; set; }

        #endregion
    }
}
