/*
 * Extends the event model with typed navigation properties, date and time views, display helpers
 * and a revenue calculation. The date and time-of-day properties hold no data of their own: each
 * reads or rewrites BeginTime or EndTime and is NotMapped, so only those two values persist.
 * ColorClass and ColorStyle turn state into CSS, and GetConflictMessage turns it into text.
 * GetRevenueViewModel combines the times with the FbsOptions operating hours and the booking's
 * rate into a RevenueViewModel.
 */
using EmsCommandWeb.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using JalvoZo.Models;

namespace EmsCommandCenter.FBS
{
    public class FbsEventEx : JalvoZo.Models.FbsEvent, IComparable
    {
        #region Parent

        [Display(Name = "Booker/Client")]
        public new FbsBookerEx Booker { get; set; }
        public new FbsFacilityEx Facility { get; set; }
        [ForeignKey("RoomArrangement")]
        public FbsRoomArrangementEx FbsRoomArrangement { get; set; }
        [Display(Name = "Event Type")]
        public FbsEventTypeEx EventType { get; set; }
        [Display(Name = "Event Status")]
        public FbsEventStatusEx EventStatus { get; set; }
        [Display(Name = "Salesperson")]
        public ApplicationUser SalesPerson { get; set; }
        [Display(Name = "Salesperson")]
        [NotMapped]
        public string SalesPersonName
        {
            get
            {
                // Returns an empty string, not null, when no salesperson is loaded.
                return SalesPerson?.FullName ?? "";
            }
        }

        public FbsFacilityRate Rate { get; set; }

        #endregion

        /// <summary>
        /// Moves the whole event to the given day and keeps both times of day, which also collapses
        /// a multi-day span to one day. An end time of exactly 00:00 becomes midnight at the end of
        /// the new day. For example, an end at 00:00 and day D give EndTime D+1 00:00, not D 00:00,
        /// which would end before the start.
        /// </summary>
        [NotMapped]
        [Display(Name = "Event Date")]
        public new DateTime EventDate
        {
            get
            {
                return BeginTime.Date;
            }
            set
            {
                BeginTime = value.Add(BeginTime.TimeOfDay);
                EndTime = value.Add(EndTime.TimeOfDay.TotalSeconds == 0 ? TimeSpan.FromDays(1) : EndTime.TimeOfDay);
            }
        }

        /// <summary>
        /// Changes only the date of BeginTime and leaves EndTime alone, so moving an event also
        /// needs EndDate set.
        /// </summary>
        [NotMapped]
        [Display(Name = "Begin Date")]
        public new DateTime BeginDate
        {
            get
            {
                return BeginTime.Date;
            }
            set
            {
                BeginTime = value.Add(BeginTime.TimeOfDay);
            }
        }

        /// <summary>
        /// Replaces the time part of BeginTime and keeps its date.
        /// </summary>
        [NotMapped]
        [Display(Name = "Begin Time")]
        public TimeSpan BeginTimeOfDay
        {
            get
            {
                return BeginTime.TimeOfDay;
            }
            set
            {
                BeginTime = BeginDate.Add(value);
            }
        }

        /// <summary>
        /// Last calendar day the event covers. An end exactly at 00:00 belongs to the previous day:
        /// EndTime on day 5 at 00:00 gives day 4. The MinValue check keeps AddDays(-1) from
        /// throwing ArgumentOutOfRangeException when no end is set.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public DateTime LastDateOfRange
        {
            get
            {
                if (EndDate != DateTime.MinValue && EndTimeOfDay.TotalSeconds == 0)
                {
                    return EndDate.AddDays(-1);
                }
                else
                {
                    return EndDate;
                }
            }
        }

        /// <summary>
        /// Changes only the date part of EndTime. The getter of EndTimeOfDay reads the old time
        /// part, so that time is kept.
        /// </summary>
        [NotMapped]
        [Display(Name = "End Date")]
        public new DateTime EndDate
        {
            get
            {
                return EndTime.Date;
            }
            set
            {
                EndTime = value.Add(EndTimeOfDay);
            }
        }

        [NotMapped]
        [Display(Name = "End Time")]
        public new TimeSpan EndTimeOfDay
        {
            get
            {
                return EndTime.TimeOfDay;
            }
            set
            {
                EndTime = EndDate.Add(value);
            }
        }

        /// <summary>
        /// Builds an inline style from the status colour, or returns empty when the status hides
        /// colours. EventStatus must be loaded, because it is read without a null check.
        /// </summary>
        public string ColorStyle()
        {            
            if (!EventStatus.ShowColor)
            {
                return "";
            }
            return "background-color: " + EventStatus.StatusColor;
        }
        #region Functions

        /// <summary>
        /// Picks one CSS class, checked in this order: cancelled (a cancel reason, or
        /// CheckInExpired true), ended (EndedTime if set, else EndTime, in the past), confirmed,
        /// reminder sent, pending. For example, a confirmed event whose end has passed reports
        /// event-ended.
        /// </summary>
        public string ColorClass()
        {
            if (string.IsNullOrEmpty(CancelReason)
                && !CheckInExpired())
            {
                if ((EndedTime ?? EndTime) < DateTime.Now)
                {
                    return "event-ended";
                }
                if (ConfirmationDate != null)
                {
                    return "event-confirmed";
                }
                else
                {
                    if (ReminderDate != null)
                    {
                        return "event-reminder";
                    }
                    else
                    {
                        return "event-pending";
                    }
                }
            }
            else
            {
                return "event-cancelled";
            }
        }

        /// <summary>
        /// Orders by time of day only and ignores the date, so a 09:00 event on a later day sorts
        /// before a 10:00 event on an earlier day. A null or foreign argument throws inside the try
        /// and yields 0.
        /// </summary>
        public int CompareTo(object obj)
        {
            try
            {
                FbsEventEx other = (FbsEventEx)obj;
                return BeginTime.TimeOfDay.CompareTo(other.BeginTime.TimeOfDay);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Copies the typed navigation properties that this class declares, then delegates to the
        /// base copy. FbsRoomArrangement, Rate, Images and Schedule are not assigned here.
        /// </summary>
        public void CopyFrom(FbsEventEx ev)
        {
            Booker = ev.Booker;
            Facility = ev.Facility;
            EventType = ev.EventType;
            EventStatus = ev.EventStatus;
            SalesPerson = ev.SalesPerson;
            base.CopyFrom(ev);
        }

        /// <summary>
        /// Chooses the wording by span. Multi-day events show full dates and times. Events lasting
        /// at most 24 hours show only times, e.g. "from 09:00 AM to 05:00 PM". Other events longer
        /// than a day show a date range plus the daily times.
        /// </summary>
        public string GetConflictMessage()
        {
            if (Repeat == FbsEventRepeat.MultiDay)
            {
                return string.Format("Conflicts with {0} from {1:dd-MMM-yyyy hh:mm tt} to {2:dd-MMM-yyyy hh:mm tt}", Title, BeginTime, EndTime);
            }
            else if (BeginTime.AddDays(1) >= EndTime)
            {
                return string.Format("Conflicts with {0} from {1:hh:mm tt} to {2:hh:mm tt}", Title, BeginTime, EndTime);
            }
            else
            {
                return string.Format("Conflicts with {0} from {1:dd-MMM-yyyy} to {2:dd-MMM-yyyy} at {3:hh:mm tt} to {4:hh:mm tt}", Title, BeginTime, EndTime, BeginTime, EndTime);
            }
        }
        #endregion

        public virtual List<FbsImage> Images { get; set; }

        [ForeignKey("ScheduleID")]
        public virtual EmsScheduleBase Schedule { get; set; }

        /// <summary>
        /// True for any media type other than Disabled.
        /// </summary>
        [NotMapped]
        public bool HasCustomization => MediaType != MediaType.Disabled;


        /// <summary>
        /// Counts usage in minutes, clipped to opening hours and capped at FullDayMinutes. It then
        /// scales those minutes to UsageGranularity units per full day with integer division. A set
        /// CustomRevenue replaces only the revenue; units and days are still computed.
        /// </summary>
        public RevenueViewModel GetRevenueViewModel(EmsCommandCenter.FBS.FbsOptions options)
        {
            RevenueViewModel revenueModel;
            if(Repeat == JalvoZo.Models.FbsEventRepeat.MultiDay)
            {
                var bookedUnits = 0;
                var days = 0;
                var interval = BeginTimeOfDay > options.OperatingStartTime ? BeginTimeOfDay : options.OperatingStartTime;
                // Makes one pass per calendar day, up to the day that holds EndTime. Example with
                // hours 08:00 to 18:00, FullDayMinutes 600 and granularity 10, from day 1 10:00 to
                // day 3 12:00: day 1 gives 480 minutes and 8 units, day 2 gives 600 and 10, day 3
                // gives 240 and 4, for 22 units over 3 days. An end at 00:00 stops the loop before
                // that day.
                for (var date = BeginDate; date < EndTime; date = date.AddDays(1))
                {
                    // Every day but the last runs to closing time. The last day runs to the earlier
                    // of the end time and closing time.
                    var endTime = date.AddDays(1) < EndTime ? options.OperatingEndTime : EndTimeOfDay < options.OperatingEndTime ? EndTimeOfDay : options.OperatingEndTime;
                    var units = (int)(endTime - interval).TotalMinutes;
                    if(units > options.FullDayMinutes)
                    {
                        units = options.FullDayMinutes;
                    }
                    // Integer division truncates each day. For example, 90 minutes gives 90 * 10 /
                    // 600 = 1 unit.
                    bookedUnits += units * options.UsageGranularity / options.FullDayMinutes;
                    // Only the first day starts at the booking's own start time; every later day
                    // starts at opening time.
                    interval = options.OperatingStartTime;
                    days++;
                }
                revenueModel = new RevenueViewModel
                {
                    BookedUnits = bookedUnits,
                    Days = days,
                };
            }
            else
            {
                // Applies the same clipping as one day of the multi-day branch, and always counts
                // as one day.
                var interval = BeginTimeOfDay > options.OperatingStartTime ? BeginTimeOfDay : options.OperatingStartTime;
                // The end is the earlier of the booking end and closing time. Example: 09:00 to
                // 12:00 with opening hours 08:00 to 18:00 counts 180 minutes.
                var endTime = (EndTimeOfDay < options.OperatingEndTime ? EndTimeOfDay : options.OperatingEndTime);
                var units = (int)(endTime - interval).TotalMinutes;
                if(units > options.FullDayMinutes)
                {
                    units = options.FullDayMinutes;
                }
                revenueModel = new RevenueViewModel
                {
                    BookedUnits = units * options.UsageGranularity / options.FullDayMinutes,
                    Days = 1,
                };
            }
            if (CustomRevenue.HasValue)
            {
                revenueModel.Revenue = CustomRevenue.Value;
            }
            else
            {
                // Without a specific rate, the facility's rate is charged pro rata per full day,
                // so Facility must be loaded. For example, rate 100 with 22 units and granularity
                // 10 gives 220.
                if(Rate == null)
                {
                    revenueModel.Revenue = Facility.Rate * revenueModel.BookedUnits / options.UsageGranularity;
                }
                else
                {
                    // Flat charges the value once, PerDay multiplies it by Days, and PerPax
                    // multiplies it by Pax. Any other type prorates by booked units, as the
                    // facility rate does.
                    switch (Rate.RateType)
                    {
                        case JalvoZo.Models.FbsRateType.Flat:
                            revenueModel.Revenue = Rate.RateValue;
                            break;
                        case JalvoZo.Models.FbsRateType.PerDay:
                            revenueModel.Revenue = Rate.RateValue * revenueModel.Days;
                            break;
                        case JalvoZo.Models.FbsRateType.PerPax:
                            revenueModel.Revenue = Rate.RateValue * Pax;
                            break;
                        default:
                            revenueModel.Revenue = Rate.RateValue * revenueModel.BookedUnits / options.UsageGranularity;
                            break;
                    }
                }
            }
            return revenueModel;
        }
    }

    /// <summary>
    /// Result of GetRevenueViewModel. BookedUnits counts UsageGranularity units per full day.
    /// </summary>
    public class RevenueViewModel
    {
        public int BookedUnits { get; set; }
        public int Days { get; set; }
        public decimal Revenue { get; set; }
    }
}
