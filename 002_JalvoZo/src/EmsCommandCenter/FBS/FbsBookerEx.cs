/*
 * Extends the booker model with navigation properties for its company, salesperson and linked
 * users, and orders bookers by name, ignoring case.
 */
using EmsCommandWeb.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EmsCommandCenter.FBS
{
    public class FbsBookerEx : JalvoZo.Models.FbsBooker, IComparable
    {
        #region Parent

        [ForeignKey("CompanyID")]
        public virtual Company Company { get; set; }

        [Display(Name = "Salesperson")]
        public ApplicationUser SalesPerson { get; set; }

        #endregion

        public virtual List<ApplicationUser> LinkedUsers { get; set; }

        #region Functions

        /// <summary>
        /// A null argument throws on member access and a foreign type throws on the cast. Both are
        /// caught and return 0, so such items compare as equal.
        /// </summary>
        public int CompareTo(object obj)
        {
            try
            {
                FbsBookerEx other = (FbsBookerEx)obj;
                return string.Compare(BookerName, other.BookerName, true);
            }
            catch
            {
                return 0;
            }
        }

        #endregion
    }
}
