/*
 * Data shapes for hot-key playlist mappings, seats and projects. EmsTriggerData holds a nullable
 * version and a list of EmsKeyFile entries, each pairing a hot key with a playlist file name and a
 * voice name, both starting as empty strings. ProjectBase stores its feature switches in one
 * ProjectFeatures value; the three Enable properties read and set single flags in it and are
 * marked NotMapped, so only Feature is mapped for storage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalvoZo.Models
{
    public class EmsKeyFile
    {
        public int HotKey { get; set; }
        public string File { get; set; } = "";            // filename of the playlist
        public string VoiceName { get; set; } = "";       // SAPI text-to-speech
    }

    public class EmsTriggerData
    {
        public int? Version { get; set; }
        public List<EmsKeyFile> Files { get; set; } = new List<EmsKeyFile>();
    }

    public class FbsSeat
    {
        /// <summary>
        /// Identity key, so the database assigns the value on insert.
        /// </summary>
        [DatabaseGeneratedAttribute( DatabaseGeneratedOption.Identity ), Key]
        public int ID { get; set; }
        public string SeatName { get; set; }
        public string Block { get; set; }
        public int Number { get; set; }
        public int SortOrder { get; set; }
    }
    public class ProjectBase
    {
        [DatabaseGenerated( DatabaseGeneratedOption.Identity )]
        public int ID { get; set; }
        [Display( Name = "Company" )]
        public int CompanyID { get; set; }
        [Required]
        public string Code { get; set; }    // short 2-5 character company code
        public string Name { get; set; }

        /// <summary>
        /// Joins name and code: Name "Main" and Code "MN" give "Main (MN)", and a null part
        /// concatenates as empty.
        /// </summary>
        public string DisplayName
        {
            get{return Name + " (" + Code + ")"; }
        }

        [Display( Name = "Directory Singular Name" )]
        public string DirectorySingularName { get; set; }
        [Display( Name = "Directory Plural Name" )]
        public string DirectoryPluralName { get; set; }

        public ProjectFeatures Feature { get; set; }

        /// <summary>
        /// Setting true ORs the Analytics flag into Feature and setting false masks it out; all
        /// other flags are kept. EnableDirectory and EnableContent below work the same way on their
        /// own flags.
        /// </summary>
        [NotMapped, Display( Name = "Enable Analytics" )]
        public bool EnableAnalytics
        {
            set
            {
                if( value )
                    Feature = Feature | ProjectFeatures.Analytics;
                else
                    Feature = Feature & ~ProjectFeatures.Analytics;
            }
            // True only when every bit of the Analytics flag is set in Feature.
            get
            {
                return ( Feature & ProjectFeatures.Analytics ) == ProjectFeatures.Analytics;
            }
        }

        [NotMapped, Display( Name = "Enable Directory" )]
        public bool EnableDirectory
        {
            get
            {
                return ( Feature & ProjectFeatures.Directory ) == ProjectFeatures.Directory;
            }
            set
            {
                if( value )
                    Feature = Feature | ProjectFeatures.Directory;
                else
                    Feature = Feature & ~ProjectFeatures.Directory;
            }
        }

        [NotMapped, Display( Name = "Enable Content" )]
        public bool EnableContent
        {
            get
            {
                return ( Feature & ProjectFeatures.Content ) == ProjectFeatures.Content;
            }
            set
            {
                if( value )
                    Feature = Feature | ProjectFeatures.Content;
                else
                    Feature = Feature & ~ProjectFeatures.Content;
            }
        }

        [Display( Name = "Access Token" )]
        public string AccessToken { get; set; }

        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public DateTime? Removed { get; set; }
    }

}
