/*
 * Models a facility booking and expands a new booking into its individual occurrences.
 * ConstructEvents reads the begin and end of an unsaved record as a date range plus a daily time
 * slot. For a recurring pattern it makes one copy per step through CopyFrom and gives each copy
 * its own begin and end; a record that already has an EventID comes back alone. CheckInExpired and
 * the formatted range properties compare BeginTime, EndTime and CheckInTime against the local
 * clock.
 */
using JalvoZo.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalvoZo.Models
{
    public class FbsEvent
    {
        /// <summary>
        /// Minutes after BeginTime during which a booking nobody has checked in to still counts as
        /// not expired; see CheckInExpired.
        /// </summary>
        public const int SOON_INTERVAL_MINUTES = 10;

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        public int EventID { get; set; }
        [Display(Name="Facility")]
        public int FacilityID { get; set; }
        [Display(Name="Booker/Client")]
        public int BookerID { get; set; }
        public int UserID { get; set; }
        public int AppUserID { get; set; }
        public string Title { get; set; }
        public string Title2 { get; set; }
        public string Description { get; set; }
        public int Pax { get; set; }
        [Display(Name = "Room Setup")]
        public int RoomArrangement { get; set; }
        [Display(Name = "Event Type")]
        public int EventTypeID { get; set; }
        [Display(Name = "Event Status")]
        public int EventStatusID { get; set; }
        [Display(Name = "Salesperson")]
        public int? SalesPersonID { get; set; }
        [Display(Name = "BEO No")]
        public string BeoNo { get; set; }
        [Display(Name = "Rate")]
        public int? RateID { get; set; }
        [Display(Name = "Custom Revenue")]
        public decimal? CustomRevenue { get; set; }
        public int? MasterEventID { get; set; }
        public FbsEventRepeat Repeat { get; set; }
        [Display(Name="Repeat Interval")]
        public int RepeatInterval { get; set; }
        public bool RepeatMonday { get; set; }
        public bool RepeatTuesday { get; set; }
        public bool RepeatWednesday { get; set; }
        public bool RepeatThursday { get; set; }
        public bool RepeatFriday { get; set; }
        public bool RepeatSaturday { get; set; }
        public bool RepeatSunday { get; set; }
        public bool ExtendedTime { get; set; }
        [DataType(DataType.DateTime)]
        public DateTime BeginTime { get; set; }
        public DateTime EndTime { get; set; }
        public int? ScheduleID { get; set; }
        public string SiteFile { get; set; }
        [Display(Name="Playlist")]
        public string PlaylistFile { get; set; }
        public string Stationery { get; set; }
        public string OtherStationery { get; set; }
        public string AVA { get; set; }
        public string OtherAVA { get; set; }
        public string Refreshment { get; set; }
        public string OtherRefreshment { get; set; }
        public string Remarks { get; set; }
        public int Reschedules { get; set; }
        public string RCNo { get; set; }
        public string ACNo { get; set; }
        public DateTime? ReminderDate { get; set; }
        public DateTime? ConfirmationDate { get; set; }
        public string ConfirmationRemarks { get; set; }
        [Display(Name = "Cancellation Reason")]
        public string CancelReason { get; set; }
        [Display(Name = "Cancellation Date")]
        public DateTime? CancelDate { get; set; }
        public DateTime? CheckInTime { get; set; }
        public int? CheckInUserID { get; set; }
        public int? CheckInAppUserID { get; set; }
        public DateTime? EndedTime { get; set; }
        public int? EndedUserID { get; set; }
        public int? EndedAppUserID { get; set; }
        public DateTime OriginalEndTime { get; set; }
        public int? ExtendedUserID { get; set; }
        public int? ExtendedAppUserID { get; set; }
        public MediaType MediaType { get; set; }
        public string MicrosoftEventID { get; set; }
        public DateTimeOffset? MicrosoftLastModified { get; set; }
        public bool MicrosoftEnabled { get; set; }

        public DateTime Modified { get; set; }

        /// <summary>
        /// Returns true only when nobody has checked in and more than SOON_INTERVAL_MINUTES have
        /// passed since BeginTime on the local clock, so a booking beginning at 09:00 expires after
        /// 09:10. Once CheckInTime is set the result is always false.
        /// </summary>
        public bool CheckInExpired()
        {
            if (!this.CheckInTime.HasValue)
                return this.BeginTime.AddMinutes(SOON_INTERVAL_MINUTES) < DateTime.Now;
            return false;
        }

        /// <summary>
        /// Copies the booking details field by field, including EventID. UserID, CheckInUserID,
        /// EndedUserID, ExtendedUserID, Modified and the three Microsoft fields are left as they
        /// are on this instance, so a fresh copy keeps their defaults.
        /// </summary>
        public void CopyFrom(FbsEvent ev)
        {
            this.EventID = ev.EventID;
            this.FacilityID = ev.FacilityID;
            this.BookerID = ev.BookerID;
            this.AppUserID = ev.AppUserID;
            this.Title = ev.Title;
            this.Title2 = ev.Title2;
            this.Description = ev.Description;
            this.Pax = ev.Pax;
            this.RoomArrangement = ev.RoomArrangement;
            this.Repeat = ev.Repeat;
            this.RepeatInterval = ev.RepeatInterval;
            this.RepeatMonday = ev.RepeatMonday;
            this.RepeatTuesday = ev.RepeatTuesday;
            this.RepeatWednesday = ev.RepeatWednesday;
            this.RepeatThursday = ev.RepeatThursday;
            this.RepeatFriday = ev.RepeatFriday;
            this.RepeatSaturday = ev.RepeatSaturday;
            this.RepeatSunday = ev.RepeatSunday;
            this.ExtendedTime = ev.ExtendedTime;
            this.BeginTime = ev.BeginTime;
            this.EndTime = ev.EndTime;
            this.ScheduleID = ev.ScheduleID;
            this.SiteFile = ev.SiteFile;
            this.PlaylistFile = ev.PlaylistFile;

            this.EventTypeID = ev.EventTypeID;
            this.EventStatusID = ev.EventStatusID;
            this.SalesPersonID = ev.SalesPersonID;
            this.BeoNo = ev.BeoNo;
            this.RateID = ev.RateID;
            this.CustomRevenue = ev.CustomRevenue;

            this.Stationery = ev.Stationery;
            this.OtherStationery = ev.OtherStationery;
            this.AVA = ev.AVA;
            this.OtherAVA = ev.OtherAVA;
            this.Refreshment = ev.Refreshment;
            this.OtherRefreshment = ev.OtherRefreshment;
            this.Remarks = ev.Remarks;
            this.Reschedules = ev.Reschedules;
            this.RCNo = ev.RCNo;
            this.ACNo = ev.ACNo;
            this.ReminderDate = ev.ReminderDate;
            this.ConfirmationDate = ev.ConfirmationDate;
            this.ConfirmationRemarks = ev.ConfirmationRemarks;
            this.CancelReason = ev.CancelReason;
            this.CancelDate = ev.CancelDate;
            this.CheckInTime = ev.CheckInTime;
            this.CheckInAppUserID = ev.CheckInAppUserID;
            this.EndedTime = ev.EndedTime;
            this.EndedAppUserID = ev.EndedAppUserID;
            this.OriginalEndTime = ev.OriginalEndTime;
            this.ExtendedAppUserID = ev.ExtendedAppUserID;
            this.MasterEventID = ev.MasterEventID;
            this.MediaType = ev.MediaType;
        }

        /// <summary>
        /// A saved record (EventID not 0) comes back unchanged as a one-element list. For a new
        /// record, BeginTime and EndTime bound the whole series and their times of day define each
        /// occurrence's slot. T must be FbsEvent or a subclass with a parameterless constructor, so
        /// the copies keep the caller's type.
        /// </summary>
        public static List<T> ConstructEvents<T>(T record) where T: FbsEvent, new()
        {
            var events = new List<T>();
            if (record.EventID != 0)
            {
                events.Add(record);                
            }
            else
            {
                // Slot length comes from the times of day only: an overnight slot from 22:00 to
                // 01:00 gives -75600 seconds, and adding 86400 makes it 10800, three hours.
                var length = (record.EndTime.TimeOfDay - record.BeginTime.TimeOfDay).TotalSeconds;
                if (length < 0)
                    length += 86400;
                // A non-positive interval becomes 1 on the caller's record itself, which keeps
                // every loop below moving forward.
                if (record.RepeatInterval <= 0)
                    record.RepeatInterval = 1;
                // A Repeat value not listed below adds nothing, so the list comes back empty.
                switch (record.Repeat)
                {
                    // One-off and multi-day bookings stay a single event spanning BeginTime to
                    // EndTime as given.
                    case FbsEventRepeat.None:
                    case FbsEventRepeat.MultiDay:
                        events.Add(record);
                        break;

                    case FbsEventRepeat.RecurDaily:
                        // Steps from BeginTime while the step is still before EndTime. A booking
                        // that begins on day 1 at 09:00 and ends on day 5 at 10:00, with interval
                        // 2, gives occurrences on days 1, 3 and 5, each from 09:00 to 10:00. If
                        // EndTime is not after BeginTime, no occurrence is made.
                        for (var d = record.BeginTime; d < record.EndTime; d = d.AddDays(record.RepeatInterval))
                        {
                            var r = new T();
                            r.CopyFrom(record);
                            r.BeginTime = d;
                            r.EndTime = d.AddSeconds(length);
                            events.Add(r);
                        }
                        break;

                    case FbsEventRepeat.RecurWeekly:
                        // Steps in whole weeks from BeginTime's weekday; the RepeatMonday to
                        // RepeatSunday flags are copied to each occurrence but do not pick days
                        // here.
                        for (var d = record.BeginTime; d < record.EndTime; d = d.AddDays(record.RepeatInterval * 7))
                        {
                            var r = new T();
                            r.CopyFrom(record);
                            r.BeginTime = d;
                            r.EndTime = d.AddSeconds(length);
                            events.Add(r);
                        }
                        break;

                    case FbsEventRepeat.RecurMonthly:
                        // AddMonths clamps to the last valid day of the month, and d carries that
                        // day forward, so a series beginning on the 31st moves to an earlier day
                        // after a shorter month and keeps that earlier day from then on.
                        for (var d = record.BeginTime; d < record.EndTime; d = d.AddMonths(record.RepeatInterval))
                        {
                            var r = new T();
                            r.CopyFrom(record);
                            r.BeginTime = d;
                            r.EndTime = d.AddSeconds(length);
                            events.Add(r);
                        }
                        break;

                    case FbsEventRepeat.RecurYearly:
                        // AddYears likewise turns 29 February into 28 February, and later steps
                        // keep the 28th.
                        for (var d = record.BeginTime; d < record.EndTime; d = d.AddYears(record.RepeatInterval))
                        {
                            var r = new T();
                            r.CopyFrom(record);
                            r.BeginTime = d;
                            r.EndTime = d.AddSeconds(length);
                            events.Add(r);
                        }
                        break;
                }
            }
            return events;
        }

        public override string ToString()
        {
            // The s specifier writes both times in the sortable pattern, which does not depend on
            // culture.
            return string.Format("ID {0}: {1} - {2:s} to {3:s}", EventID, Title, BeginTime, EndTime);   
        }

        public string FormattedTimeRange
        {
            get
            {
                // Shows only hour:minute times when both ends fall on today's local date;
                // otherwise it falls back to FormattedDateTimeRange so the days are visible.
                if (BeginTime.Date == DateTime.Today && EndTime.Date == DateTime.Today)
                    return string.Format("{0:HH':'mm}-{1:HH':'mm}", BeginTime, EndTime);
                else
                    return this.FormattedDateTimeRange;
            }
        }

        public string FormattedDateTimeRange
        {
            get
            {
                // Arguments are begin time, end time, begin date and end date, and the format puts
                // the two dates first as day/month. The colons are quoted so the culture's time
                // separator is not used.
                return string.Format("{2:dd/MM}-{3:dd/MM} {0:HH':'mm}-{1:HH':'mm}", 
                    BeginTime, EndTime, BeginTime.Date, EndTime.Date);
            }
        }
    }
}
