/*
 * Extends the event status model with its company, the events that use it, a copy constructor, and
 * case-insensitive ordering by status name.
 */
using EmsCommandWeb.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace EmsCommandCenter.FBS
{
    public class FbsEventStatusEx : JalvoZo.Models.FbsEventStatus, IComparable<FbsEventStatusEx>
    {
        #region Parent

        [ForeignKey("CompanyID")]
        public virtual Company Company { get; set; }

        #endregion

        #region Children

        public List<FbsEventEx> Events { get; } = new List<FbsEventEx>();

        #endregion

        #region Constructors
        public FbsEventStatusEx() { }
        /// <summary>
        /// Copies the seven scalar fields. Company is not copied, and the new Events list starts
        /// empty.
        /// </summary>
        public FbsEventStatusEx(FbsEventStatusEx value)
        {
            CompanyID = value.CompanyID;
            ID = value.ID;
            EventStatusName = value.EventStatusName;
            IsDefault = value.IsDefault;
            IsEnabled = value.IsEnabled;
            ShowColor = value.ShowColor;
            StatusColor = value.StatusColor;
        }

        #endregion

        #region Functions

        /// <summary>
        /// A null argument throws inside the try and yields 0.
        /// </summary>
        public int CompareTo(FbsEventStatusEx obj)
        {
            try
            {
                return string.Compare(EventStatusName, obj.EventStatusName, true);
            }
            catch
            {
                return 0;
            }
        }

        #endregion
    }
}
