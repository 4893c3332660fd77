/*
 * Models a scheduled playback event that ties a playlist to a date, time and recurrence window,
 * and moves it to and from a DataRow. LoadEvent fills an instance from a row, treating DBNull and
 * several absent columns as defaults, and turns an hour bitmask into concrete upcoming checkpoint
 * times. SaveEvent writes every field back and folds those times into the same bitmask.
 * GetEffective picks, from a list, the event whose daily time window contains a given moment and
 * whose priority is highest.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace JalvoZo.Models
{
    public class PlayEvent
    {
        /// <summary>
        /// When true, SaveEvent leaves the row's PlayEventID column untouched; LoadEvent sets it
        /// when the source row has no PlayEventID column at all.
        /// </summary>
        public bool NewRecord;              // not a Database field. Used to indicate that PlayEventID should not be saved.
        /// <summary>
        /// Each entry is the next occurrence of an hour set in the stored bitmask; only the hour of
        /// each entry survives a save.
        /// </summary>
        public List<DateTime> Checkpoints = new List<DateTime>();       // load/save triggered based on checkpoints list

        public int PlayEventID;
        public string Description;
        public string PlayList;
        public int UserID;
        public int Priority;                // higher Priority gets precedence

        public DateTime StartDate;
        public DateTime StopDate;
        public DateTime StartTime;
        public DateTime StopTime;

        public int Recurrence;              // daily, wowm weekdayorder, wom, monthly
        public int RecurSkip;               // number to repeat (eg in weeks)
        public int RecurDayOfWeek;          // bits DOW  Sunday=1
        public int RecurDayOfMonth;         // day of the month
        public int RecurOrder;              // first, second, third, fourth order enum (1, 2, 4, 8, 16 bits)
        public int RecurMonth;              // number of the month jan = 1

        public int TriggerTimeout;
        public bool Enabled;
        public bool MakePlayerTopMost;      // Enforce player going to the top of the topmost windows

        /// <summary>
        /// Only the time-of-day parts of StartTime and StopTime are compared; dates, recurrence
        /// fields and Enabled play no part here. An event with equal start and stop times matches
        /// at any moment. The window does not wrap past midnight: with start 22:00 and stop 02:00,
        /// 23:00 passes the lower bound but fails the upper one.
        /// </summary>
        public static PlayEvent GetEffective( DateTime now, List<PlayEvent> list )
        {
            // Placeholder returned when nothing matches: ID 0 and Priority -1, so any matching
            // event with priority 0 or more replaces it.
            var pe = new PlayEvent();
            pe.PlayEventID = 0;
            pe.Priority = -1;

            foreach( var item in list )
            {
                var match = ( now.TimeOfDay >= item.StartTime.TimeOfDay && now.TimeOfDay <= item.StopTime.TimeOfDay )
                            || item.StartTime.TimeOfDay == item.StopTime.TimeOfDay;

                // The strict comparison keeps the earliest of equally ranked matches, and an event
                // with priority -1 or lower can never be chosen.
                if( match && pe.Priority < item.Priority )
                    pe = item;
            }

            return pe;
        }

        /// <summary>
        /// Columns read without a Contains check (Description, PlayList, Priority, the four date
        /// and time columns, RecurDayOfWeek, TouchTimeout, Enabled) must exist, since DataRow's
        /// indexer throws for an unknown column name; the others are optional and keep their
        /// defaults when absent.
        /// </summary>
        public static PlayEvent LoadEvent( DataRow dr )
        {
            var item = new PlayEvent();

            item.Description = dr[ "Description" ] != DBNull.Value ?
                ( string ) dr[ "Description" ] : "";
            item.PlayList = dr[ "PlayList" ] != DBNull.Value ?
                ( string ) dr[ "PlayList" ] : "";

            if( dr.Table.Columns.Contains( "PlayEventID" ) )
                item.PlayEventID = dr[ "PlayEventID" ] != DBNull.Value ?
                                ( int ) dr[ "PlayEventID" ] : 0;
            else
                item.NewRecord = true;

            if( dr.Table.Columns.Contains( "UserID" ) )
                item.UserID = dr[ "UserID" ] != DBNull.Value ?
                            Convert.ToInt32( dr[ "UserID" ] ) : 0;

            item.Priority = dr[ "Priority" ] != DBNull.Value ?
                            Convert.ToInt32( dr[ "Priority" ] ) : 0;

            // Null dates and times default to a wide-open range: 2000-01-01 to 2100-12-31, and
            // 00:00:00 to 23:59:59 within each day.
            item.StartDate = dr[ "StartDate" ] != DBNull.Value ?
                            Convert.ToDateTime( dr[ "StartDate" ] ) : new DateTime( 2000, 1, 1 );
            item.StopDate = dr[ "StopDate" ] != DBNull.Value ?
                            Convert.ToDateTime( dr[ "StopDate" ] ) : new DateTime( 2100, 12, 31 );

            item.StartTime = dr[ "StartTime" ] != DBNull.Value ?
                            Convert.ToDateTime( dr[ "StartTime" ] ) : new DateTime( 1, 1, 1, 0, 0, 0 );
            item.StopTime = dr[ "StopTime" ] != DBNull.Value ?
                            Convert.ToDateTime( dr[ "StopTime" ] ) : new DateTime( 1, 1, 1, 23, 59, 59 );

            if( dr.Table.Columns.Contains( "Recurrence" ) )
                item.Recurrence = dr[ "Recurrence" ] != DBNull.Value ?
                                Convert.ToInt32( dr[ "Recurrence" ] ) : 0;

            if( dr.Table.Columns.Contains( "RecurSkip" ) )
                item.RecurSkip = dr[ "RecurSkip" ] != DBNull.Value ?
                                Convert.ToInt32( dr[ "RecurSkip" ] ) : 0;

            // A null day-of-week mask becomes 0xff, which sets all of the low eight bits.
            item.RecurDayOfWeek = dr[ "RecurDayOfWeek" ] != DBNull.Value ?
                                Convert.ToInt32( dr[ "RecurDayOfWeek" ] ) : 0xff;

            if( dr.Table.Columns.Contains( "RecurDayOfMonth" ) )
                item.RecurDayOfMonth = dr[ "RecurDayOfMonth" ] != DBNull.Value ?
                                Convert.ToInt32( dr[ "RecurDayOfMonth" ] ) : 0;

            if( dr.Table.Columns.Contains( "RecurOrder" ) )
                item.RecurOrder = dr[ "RecurOrder" ] != DBNull.Value ?
                                Convert.ToInt32( dr[ "RecurOrder" ] ) : 0;

            if( dr.Table.Columns.Contains( "RecurMonth" ) )
                item.RecurMonth = dr[ "RecurMonth" ] != DBNull.Value ?
                                Convert.ToInt32( dr[ "RecurMonth" ] ) : 0;

            // The as-cast yields 0 for DBNull and for any value not boxed as an int, such as a
            // long.
            item.TriggerTimeout = ( dr[ "TouchTimeout" ] as int? ).GetValueOrDefault();

            item.Enabled = dr[ "Enabled" ] != DBNull.Value ?
                            Convert.ToBoolean( dr[ "Enabled" ] ) : false;

            if( dr.Table.Columns.Contains( "MakePlayerTopMost" ) )
                item.MakePlayerTopMost = dr[ "MakePlayerTopMost" ] != DBNull.Value ?
                                Convert.ToBoolean( dr[ "MakePlayerTopMost" ] ) : false;
            else
                item.MakePlayerTopMost = false;

            if( !dr.Table.Columns.Contains( "Checkpoints" ) )
            {
                item.Checkpoints.Clear();
            }
            else
            {
                // Bit i of the mask stands for hour i (0 to 23). Each set bit becomes that hour
                // today, or tomorrow if it has already passed: with bits 0 and 12 set at 10:30,
                // the list gets tomorrow 00:00 and today 12:00. An hour exactly equal to now stays
                // today.
                var now = DateTime.Now;
                var check = dr["Checkpoints"] != DBNull.Value ? Convert.ToInt32(dr["Checkpoints"]) : 0;
                for( int i = 0; i < 24; i++ )
                {
                    if( ( check & ( 1 << i ) ) != 0 )
                    {
                        var d = new DateTime( now.Year, now.Month, now.Day, i, 0, 0 );
                        if( d < now )
                            item.Checkpoints.Add( d.AddDays( 1 ) );
                        else
                            item.Checkpoints.Add( d );
                    }
                }
            }

            return item;
        }

        /// <summary>
        /// Writes every field, including the optional columns that LoadEvent tolerates missing, so
        /// the target row must contain all of them.
        /// </summary>
        public static void SaveEvent( DataRow dr, PlayEvent pl )
        {
            dr["Description"] = pl.Description;
            dr["PlayList"] = pl.PlayList;
            if( !pl.NewRecord )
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

            // Only the hour of each checkpoint is kept: entries at 00:00 and 12:00 give 1 | 4096 =
            // 4097, two entries in the same hour collapse to one bit, and an empty list gives 0.
            dr[ "Checkpoints" ] =
                pl.Checkpoints.Select( x => 1 << x.TimeOfDay.Hours ).Aggregate( 0, ( x, y ) => x | y );
        }
    }
}
