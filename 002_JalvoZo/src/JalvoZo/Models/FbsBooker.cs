/*
 * A booker or client record with contact, staff and sales details, scoped to a company and
 * carrying a nullable Deleted date. The file also holds an authentication result that bundles a
 * default booker with the available bookers and event types. CopyFrom overwrites the editable
 * fields from another booker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalvoZo.Models
{
    public class BookingAuthResult
    {
        public FbsBooker DefaultBooker { get; set; }
        public IEnumerable<FbsBooker> Bookers { get; set; }
        public IEnumerable<FbsEventType> EventTypes { get; set; }
    }

    public class FbsBooker
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key]
        public int BookerID { get; set; }

        [Display(Name="Booker/Client Name")]
        public string BookerName { get; set; }

        [Display(Name="Department Name")]
        public string DepartmentName { get; set; }

        [Display(Name="Company Name")]
        public string CompanyName { get; set; }

        [Display(Name="Person in Charge")]
        public string PersonInCharge { get; set; }
        public string Address { get; set; }

        [Display(Name="Primary Phone")]
        public string Tel1 { get; set; }

        [Display(Name="Second Phone")]
        public string Tel2 { get; set; }
        public string Mobile { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }

        [Display(Name="Staff Reference Number")]
        public string StaffRef { get; set; }

        /// <summary>
        /// Nullable, so a booker can exist with no sales person assigned.
        /// </summary>
        [Display(Name="Sales Person")]
        public int? SalesPersonID { get; set; }
        public string Segment { get; set; }
        public string Remarks { get; set; }

        public int CompanyID { get; set; }
        public DateTime? Deleted { get; set; }

        /// <summary>
        /// Copies the fourteen descriptive fields only; BookerID, CompanyID and Deleted keep their
        /// current values, so the record's identity and company stay as they were. A null other
        /// throws NullReferenceException.
        /// </summary>
        public void CopyFrom(FbsBooker other)
        {
            BookerName = other.BookerName;
            DepartmentName = other.DepartmentName;
            CompanyName = other.CompanyName;
            PersonInCharge = other.PersonInCharge;
            Tel1 = other.Tel1;
            Tel2 = other.Tel2;
            Mobile = other.Mobile;
            Fax = other.Fax;
            Email = other.Email;
            Address = other.Address;
            Remarks = other.Remarks;
            StaffRef = other.StaffRef;
            SalesPersonID = other.SalesPersonID;
            Segment = other.Segment;
        }
    }
}
