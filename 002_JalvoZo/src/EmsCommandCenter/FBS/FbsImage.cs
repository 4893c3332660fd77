/*
 * Entity for an image attached to an event, keyed by a database-generated ImageID and ordered by
 * that ID.
 */
using EmsCommandWeb.Data;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EmsCommandCenter.FBS
{
    public class FbsImage : IComparable
    {
        #region Parent

        [ForeignKey("EventID")]
        public virtual FbsEventEx Event { get; set; }

        #endregion

        #region Properties

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        public int ImageID { get; set; }
        public int EventID { get; set; }
        public string FileName { get; set; }
        public string Extension { get; set; }
        /// <summary>
        /// OriginalFile and Deleted are plain fields marked NotMapped, so they are not stored.
        /// </summary>
        [NotMapped]
        public string OriginalFile;
        [NotMapped]
        public bool Deleted;

        #endregion

        #region Functions

        /// <summary>
        /// Has no guard: a null or non-FbsImage argument throws.
        /// </summary>
        public int CompareTo(object obj)
        {
            FbsImage img = (FbsImage)obj;
            return ImageID.CompareTo(img.ImageID);
        }

        #endregion
    }
}
