/*
 * Represents a scheduled playlist slot and moves it to and from a DataRow. LoadEvent reads a row,
 * tolerating absent optional columns and null values, and expands a 24-bit hour mask into upcoming
 * checkpoint times. SaveEvent writes every column back and folds the checkpoints into the mask
 * again. GetEffective picks, from loaded events, the one that governs a given moment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace JalvoZo.Models
{
    public class PlayEvent
    {
        /// <summary>
        /// Set by LoadEvent when the row has no PlayEventID column; SaveEvent then leaves that
        /// column unwritten.
        /// </summary>
        public bool NewRecord = false;
        public int PlayEventID;
        public string Description;
        public string PlayList;
        public int UserID;
        public int Priority;
        public DateTime StartDate;
        public DateTime StopDate;
        public DateTime StartTime;
        public DateTime StopTime;
        public int Recurrence;
        public int RecurSkip;
        public int RecurDayOfWeek;
        public int RecurDayOfMonth;
        public int RecurOrder;
        public int RecurMonth;
        public int TriggerTimeout;
        public bool Enabled;
        public bool MakePlayerTopMost;
        
        /// <summary>
        /// Keeps the entry with the highest Priority whose time-of-day window contains now, bounds
        /// included, or whose start and stop times of day are equal. Dates, Enabled and the
        /// recurrence fields are not consulted. With no match, the placeholder comes back with ID 0
        /// and Priority -1, so entries at -1 or lower are never chosen; on equal priority the
        /// earlier entry wins because the comparison is strict.
        /// </summary>
        public static PlayEvent GetEffective(DateTime now, List<PlayEvent> list)
        {
            PlayEvent ev = new PlayEvent();
            ev.PlayEventID = 0;
            ev.Priority = -1;

            foreach (PlayEvent p in list)
            {
                // && binds tighter than ||, so equal start and stop times match whatever now is.
                if (now.TimeOfDay >= p.StartTime.TimeOfDay &&
                    now.TimeOfDay <= p.StopTime.TimeOfDay ||
                    p.StartTime.TimeOfDay == p.StopTime.TimeOfDay)
                    if (ev.Priority < p.Priority) ev = p;
            }

            return ev;
        }

        /// <summary>
        /// Description, PlayList, Priority, StartDate, StopDate, StartTime, StopTime,
        /// RecurDayOfWeek, TouchTimeout and Enabled are read without a column check, so the row's
        /// table must have them or the indexer throws; the other columns are optional.
        /// </summary>
        public static PlayEvent LoadEvent(DataRow dr)
        {
            PlayEvent ev = new PlayEvent();

            ev.Description = (dr["Description"] != DBNull.Value ? (string)dr["Description"] : "");
            ev.PlayList = (dr["PlayList"] != DBNull.Value ? (string)dr["PlayList"] : "");
            if (dr.Table.Columns.Contains("PlayEventID"))
                ev.PlayEventID = (dr["PlayEventID"] != DBNull.Value ? (int)dr["PlayEventID"] : 0);
            else
                ev.NewRecord = true;
            if (dr.Table.Columns.Contains("UserID"))
                ev.UserID = (dr["UserID"] != DBNull.Value ? Convert.ToInt32(dr["UserID"]) : 0);
            ev.Priority = (dr["Priority"] != DBNull.Value ? Convert.ToInt32(dr["Priority"]) : 0);
            // Null dates and times fall back to wide defaults, with the times covering the whole
            // day from 00:00:00 to 23:59:59, which GetEffective treats as an ordinary window.
            ev.StartDate = (dr["StartDate"] != DBNull.Value ? Convert.ToDateTime(dr["StartDate"]) : new DateTime(2000, 1, 1));
            ev.StopDate = (dr["StopDate"] != DBNull.Value ? Convert.ToDateTime(dr["StopDate"]) : new DateTime(2100, 12, 31));
            ev.StartTime = (dr["StartTime"] != DBNull.Value ? Convert.ToDateTime(dr["StartTime"]) : new DateTime(1, 1, 1, 0, 0, 0));
            ev.StopTime = (dr["StopTime"] != DBNull.Value ? Convert.ToDateTime(dr["StopTime"]) : new DateTime(1, 1, 1, 23, 59, 59));
            if (dr.Table.Columns.Contains("Recurrence"))
                ev.Recurrence = (dr["Recurrence"] != DBNull.Value ? Convert.ToInt32(dr["Recurrence"]) : 0);
            if (dr.Table.Columns.Contains("RecurSkip"))
                ev.RecurSkip = (dr["RecurSkip"] != DBNull.Value ? Convert.ToInt32(dr["RecurSkip"]) : 0);
            ev.RecurDayOfWeek = (dr["RecurDayOfWeek"] != DBNull.Value ? Convert.ToInt32(dr["RecurDayOfWeek"]) : 255);
            if (dr.Table.Columns.Contains("RecurDayOfMonth"))
                ev.RecurDayOfMonth = (dr["RecurDayOfMonth"] != DBNull.Value ? Convert.ToInt32(dr["RecurDayOfMonth"]) : 0);
            if (dr.Table.Columns.Contains("RecurOrder"))
                ev.RecurOrder = (dr["RecurOrder"] != DBNull.Value ? Convert.ToInt32(dr["RecurOrder"]) : 0);
            if (dr.Table.Columns.Contains("RecurMonth"))
                ev.RecurMonth = (dr["RecurMonth"] != DBNull.Value ? Convert.ToInt32(dr["RecurMonth"]) : 0);
            // The as int? cast yields a value only for a boxed int; DBNull or a column of another
            // numeric type gives 0.
            ev.TriggerTimeout = (dr["TouchTimeout"] as int?) ?? 0;
            ev.Enabled = (dr["Enabled"] != DBNull.Value ? Convert.ToBoolean(dr["Enabled"]) : false);
            if (dr.Table.Columns.Contains("MakePlayerTopMost"))
                ev.MakePlayerTopMost = (dr["MakePlayerTopMost"] != DBNull.Value ? Convert.ToBoolean(dr["MakePlayerTopMost"]) : false);
            else ev.MakePlayerTopMost = false;
            // A fresh instance starts with an empty list, so without the column there are no
            // checkpoints.
            if (!dr.Table.Columns.Contains("Checkpoints"))
                ev.Checkpoints.Clear();
            else
            {
                DateTime now = DateTime.Now;
                int chks = dr["Checkpoints"] != DBNull.Value ? Convert.ToInt32(dr["Checkpoints"]) : 0;
                // Bit i of the mask stands for hour i today, and an hour already past moves to the
                // next day. Mask 5 (bits 0 and 2) read at 01:30 gives 00:00 tomorrow and 02:00
                // today.
                for (int i = 0; i < 24; i++)
                {
                    if ((chks & (1 << i)) != 0)
                    {
                        DateTime ckp = new DateTime(now.Year, now.Month, now.Day, i, 0, 0);
                        if (ckp < now)
                            ev.Checkpoints.Add(ckp.AddDays(1));
                        else
                            ev.Checkpoints.Add(ckp);
                    }
                }
            }

            return ev;
        }

        /// <summary>
        /// Writes every column, so unlike LoadEvent it needs the optional ones present as well;
        /// PlayEventID is skipped for new records.
        /// </summary>
        public static void SaveEvent(DataRow dr, PlayEvent pl)
        {
            dr["Description"] = pl.Description;
            dr["PlayList"] = pl.PlayList;
            if (!pl.NewRecord)
                dr["PlayEventID"] = pl.PlayEventID;
            dr["UserID"] = pl.UserID;
            dr["Priority"] = pl.Priority;
            dr["StartDate"] = pl.StartDate;
            dr["StopDate"] = pl.StopDate;
            dr["StartTime"] = pl.StartTime;
            dr["StopTime"] = pl.StopTime;
            dr["Recurrence"] = pl.Recurrence;
            dr["RecurSkip"] = pl.RecurSkip;
            dr["RecurDayOfWeek"] = pl.RecurDayOfWeek;
            dr["RecurDayOfMonth"] = pl.RecurDayOfMonth;
            dr["RecurOrder"] = pl.RecurOrder;
            dr["RecurMonth"] = pl.RecurMonth;
            dr["TouchTimeout"] = pl.TriggerTimeout;
            dr["Enabled"] = pl.Enabled;
            dr["MakePlayerTopMost"] = pl.MakePlayerTopMost;
            // Keeps only each checkpoint's hour, so 00:00 tomorrow and 02:00 today give 1 | 4 = 5,
            // the mask LoadEvent reads back; an empty list gives 0.
            dr["Checkpoints"] = pl.Checkpoints.Select(x => 1 << x.TimeOfDay.Hours).Aggregate(0, (x, y) => x | y);
        }

        /// <summary>
        /// Upcoming whole-hour times that LoadEvent builds from the mask; only each entry's hour
        /// survives SaveEvent.
        /// </summary>
        public List<DateTime> Checkpoints = new List<DateTime>();
    }
}
