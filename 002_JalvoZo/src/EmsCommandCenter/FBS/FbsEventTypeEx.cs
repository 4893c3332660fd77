/*
 * Event type entity tied to its company. It has a get-only Events list, a copy constructor for its
 * scalar fields, and case-insensitive ordering by EventTypeName.
 */
using JalvoZo.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using EmsCommandWeb.Data;

namespace EmsCommandCenter.FBS
{
    public class FbsEventTypeEx : FbsEventType,IComparable<FbsEventTypeEx>
   {
        [ForeignKey("CompanyID")]
        public virtual Company Company { get; set; }
        
        /// <summary>
        /// Get-only and created empty, so callers add to this list rather than replace it. A copy
        /// made by the constructor starts with an empty list.
        /// </summary>
        public List<FbsEventEx> Events { get; } = new List<FbsEventEx>();

        public FbsEventTypeEx()
        {
        }

        public FbsEventTypeEx(FbsEventTypeEx value)
        {
            CompanyID = value.CompanyID;
            ID = value.ID;
            EventTypeName = value.EventTypeName;
            IsBlocking = value.IsBlocking;
            IsDefault = value.IsDefault;
            IsEnabled = value.IsEnabled;
        }

        /// <summary>
        /// A null obj throws inside the try; the exception is swallowed and the two compare as
        /// equal.
        /// </summary>
        public int CompareTo(FbsEventTypeEx obj)
        {
            try
            {
                return String.Compare(EventTypeName, obj.EventTypeName, true);
            }
            catch
            {
            }
            return 0;
        }
   }
}
