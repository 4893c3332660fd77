/*
 * Checks play event scheduling. Events are saved to and loaded from DataTable rows shaped like the
 * schedule file. GetEffective picks the event that applies at a given moment, and LoadEvent fills
 * defaults for empty or missing columns. ScheduleTable supplies the columns, and Event builds
 * events valid all year that differ only in hours and priority.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using JalvoZo.Models;
using Xunit;

namespace CommandCenter.Tests
{
    public class PlayEventTests
    {
        /// <summary>
        /// One column per field that SaveEvent and LoadEvent exchange; the second test removes
        /// PlayEventID from it.
        /// </summary>
        static DataTable ScheduleTable()
        {
            var t = new DataTable("PlayEvent");
            t.Columns.Add("PlayEventID", typeof(int));
            foreach (var c in new[] { "Description", "PlayList" }) t.Columns.Add(c, typeof(string));
            foreach (var c in new[] { "UserID", "Priority", "Recurrence", "RecurSkip", "RecurDayOfWeek", "RecurDayOfMonth", "RecurOrder", "RecurMonth", "TouchTimeout", "Checkpoints" })
                t.Columns.Add(c, typeof(int));
            foreach (var c in new[] { "StartDate", "StopDate", "StartTime", "StopTime" }) t.Columns.Add(c, typeof(DateTime));
            foreach (var c in new[] { "Enabled", "MakePlayerTopMost" }) t.Columns.Add(c, typeof(bool));
            return t;
        }

        /// <summary>
        /// The times carry only an hour; their date part is left at year 1.
        /// </summary>
        static PlayEvent Event(int id, string playlist, int priority, int fromHour, int toHour) => new PlayEvent {
            PlayEventID = id, PlayList = playlist, Description = playlist, Priority = priority, Enabled = true,
            StartDate = new DateTime(2026, 1, 1), StopDate = new DateTime(2026, 12, 31),
            StartTime = new DateTime(1, 1, 1, fromHour, 0, 0), StopTime = new DateTime(1, 1, 1, toHour, 0, 0) };

        [Fact]
        public void EffectiveEventIsTheHighestPriorityCoveringTheTime()
        {
            // Saved to schedule rows and loaded back, as the schedule file carries them.
            var table = ScheduleTable();
            // The default event runs from hour 0 to hour 0 with priority 0, yet it is chosen at
            // 06:00 and 13:01. Equal start and stop hours therefore cover the whole day.
            foreach (var ev in new[] { Event(1, "default.ems", 0, 0, 0), Event(2, "morning.ems", 1, 8, 12), Event(3, "lunch.ems", 5, 11, 13) })
            {
                var row = table.NewRow();
                PlayEvent.SaveEvent(row, ev);
                table.Rows.Add(row);
            }
            var events = table.Rows.Cast<DataRow>().Select(PlayEvent.LoadEvent).ToList();

            string At(int h, int m) => PlayEvent.GetEffective(new DateTime(2026, 5, 5, h, m, 0), events).PlayList;
            // At 09:00 only morning (08–12) and default cover the time, and priority 1 beats 0. At
            // 11:30 lunch's priority 5 beats morning. Lunch still applies at 13:00, so the stop
            // time is inclusive. By 13:01 it falls back to default.
            Assert.Equal("morning.ems", At(9, 0));
            Assert.Equal("lunch.ems", At(11, 30));
            Assert.Equal("lunch.ems", At(13, 0));
            Assert.Equal("default.ems", At(13, 1));
            Assert.Equal("default.ems", At(6, 0));

            // With no events, GetEffective returns an empty event with id 0 and priority -1, not
            // null.
            var none = PlayEvent.GetEffective(DateTime.Now, new List<PlayEvent>());
            Assert.Equal(0, none.PlayEventID);
            Assert.Equal(-1, none.Priority);
        }

        [Fact]
        public void LoadEventFillsGapsAndTurnsCheckpointHoursIntoComingTimes()
        {
            var table = ScheduleTable();
            // Without a PlayEventID column the loaded event is flagged as a new record.
            table.Columns.Remove("PlayEventID");
            var row = table.NewRow();
            row["Description"] = DBNull.Value; row["PlayList"] = "a.ems"; row["Priority"] = DBNull.Value;
            row["RecurDayOfWeek"] = DBNull.Value; row["TouchTimeout"] = DBNull.Value; row["Enabled"] = true;
            // Checkpoints is a mask of hours: bit 0 is hour 0 and bit 23 is hour 23, so this row
            // sets those two hours.
            row["Checkpoints"] = (1 << 0) | (1 << 23);
            table.Rows.Add(row);

            // Taken before loading, so each checkpoint must fall between now and a day and a
            // minute later. The extra minute covers the time the call itself takes.
            var before = DateTime.Now;
            var ev = PlayEvent.LoadEvent(row);

            Assert.True(ev.NewRecord);
            Assert.Equal("", ev.Description);
            Assert.Equal(new DateTime(2000, 1, 1), ev.StartDate);
            Assert.Equal(new DateTime(2100, 12, 31), ev.StopDate);
            Assert.Equal(TimeSpan.Zero, ev.StartTime.TimeOfDay);
            Assert.Equal(new TimeSpan(23, 59, 59), ev.StopTime.TimeOfDay);
            // A null RecurDayOfWeek loads as 255, and a null TouchTimeout gives a TriggerTimeout
            // of 0.
            Assert.Equal(255, ev.RecurDayOfWeek);
            Assert.Equal(0, ev.TriggerTimeout);
            Assert.Equal(new[] { 0, 23 }, ev.Checkpoints.Select(c => c.Hour));
            // Each is the next time that hour comes round.
            Assert.All(ev.Checkpoints, c => Assert.True(c >= before && c <= before.AddDays(1).AddMinutes(1), c.ToString()));
        }
    }
}
