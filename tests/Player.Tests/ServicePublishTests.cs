/*
 * Tests PUBLISH and PUBLISH_QUIT, which move the contents of Staging/ into the root and merge the
 * staged schedule into DB/EmsPlay.xml. Schedule builds a staged schedule as a PlayEvent table
 * written with its schema. Publish sends the command and blocks until the player reports that it
 * is restarting the screen. Db then reads the stored schedule back with its schema, so columns
 * keep their types. The merge test publishes three times into one root to check how event ids
 * carry on and what an empty schedule leaves behind.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace Player.Tests
{
    /// <summary>Publishing: Staging/ moved into place and the staged schedule written into DB/EmsPlay.xml.</summary>
    public class ServicePublishTests
    {
        // A schedule as the command center stages it: a PlayEvent table written with its schema.
        static string Schedule(params (int id, string playlist, bool enabled)[] events)
        {
            var ds = new DataSet("EMSPlay");
            var t = ds.Tables.Add("PlayEvent");
            t.Columns.Add("PlayEventID", typeof(int));
            t.Columns.Add("Playlist", typeof(string));
            t.Columns.Add("Enabled", typeof(bool));
            t.Columns.Add("Priority", typeof(int));
            t.Columns.Add("Description", typeof(string));
            t.Columns.Add("StartDate", typeof(DateTime));
            t.Columns.Add("StopDate", typeof(DateTime));
            t.Columns.Add("StartTime", typeof(DateTime));
            t.Columns.Add("StopTime", typeof(DateTime));
            t.Columns.Add("RecurDayOfWeek", typeof(int));
            t.Columns.Add("TouchTimeout", typeof(int));
            // Every row gets priority 1, the description "ev" plus its id, a start date in the
            // past, a stop date far ahead and times from midnight to 23:59:59, so only the id,
            // playlist and Enabled flag vary.
            foreach (var e in events)
                t.Rows.Add(e.id, e.playlist, e.enabled, 1, "ev" + e.id, new DateTime(2020, 1, 1), new DateTime(2099, 1, 1),
                    new DateTime(2000, 1, 1, 0, 0, 0), new DateTime(2000, 1, 1, 23, 59, 59), 127, 0);
            var sw = new StringWriter();
            // Writing the schema lets ReadSchema give back typed columns; with no events the empty
            // table and its schema are still written.
            ds.WriteXml(sw, XmlWriteMode.WriteSchema);
            return sw.ToString();
        }

        static void Publish(PlayerRoot root)
        {
            using (var c = root.Connect())
            {
                c.Send("PUBLISH" + PlayerRoot.EOT);
                // Blocks until that reply, so the publish has reached it before any file is
                // checked; ReadReply throws if the connection closes or 10 s pass without data.
                c.ReadUntil("Restarting EMS screen...");
            }
        }

        static DataTable Db(PlayerRoot root)
        {
            var ds = new DataSet();
            // Tables[0] is the only table the tests look at.
            ds.ReadXml(root.PathOf("DB/EmsPlay.xml"), XmlReadMode.ReadSchema);
            return ds.Tables[0];
        }

        [Fact]
        public void Publish_MovesStagedContentIntoPlace_AndKeepsRunning()
        {
            using (var root = new PlayerRoot(17010))
            {
                root.WriteFile("Staging/Schedule/schedule.xml", Schedule((3, "a.ems", true)));
                root.WriteFile("Staging/Media/pic.png", new byte[] { 9 });
                root.WriteFile("Staging/Playlist/a.ems", "<EMSScreenFile/>");
                root.WriteFile("Staging/Plugin/p.epc", "zip");
                // A staged .exclude file is published without that suffix, as Plugin/p.ini with
                // the same text.
                root.WriteFile("Staging/Plugin/p.ini.exclude", "staged");
                root.WriteFile("Staging/Audio/s.wav", "RIFF");
                root.WriteFile("Staging/player_000-000-001.json", "{ \"DisplayID\": 7 }");
                // An existing file, not staged, that the publish must leave in place.
                root.WriteFile("Media/old.png", new byte[] { 1 });
                root.Start();

                Publish(root);

                Assert.True(File.Exists(root.PathOf("Media/pic.png")));
                // old.png survives, so Media/ is merged with the staged files, not replaced.
                Assert.True(File.Exists(root.PathOf("Media/old.png")));
                Assert.True(File.Exists(root.PathOf("Playlist/a.ems")));
                Assert.True(File.Exists(root.PathOf("Plugin/p.epc")));
                Assert.Equal("staged", File.ReadAllText(root.PathOf("Plugin/p.ini")));
                Assert.True(File.Exists(root.PathOf("Audio/s.wav")));
                Assert.True(File.Exists(root.PathOf("Schedule/schedule.xml")));
                Assert.True(File.Exists(root.PathOf("player_000-000-001.json")));
                // Staging/ itself is removed after publishing.
                Assert.False(Directory.Exists(root.PathOf("Staging")));
                // Single throws unless the stored schedule holds exactly one event.
                DataRow ev = Db(root).Rows.Cast<DataRow>().Single();
                Assert.Equal("a.ems", ev["Playlist"]);
                // PONG shows the player still answers commands after publishing.
                Assert.Equal("PONG", root.Command("PING"));
            }
        }

        [Fact]
        public void PublishQuit_PublishesThenQuits()
        {
            using (var root = new PlayerRoot(17011).Start())
            {
                // the staging folders, as the monitor makes them before it sends PUBLISH_QUIT
                foreach (string d in new[] { "Schedule", "Playlist", "Media", "Plugin", "Audio" })
                    Directory.CreateDirectory(root.PathOf("Staging/" + d));
                root.WriteFile("Staging/Media/pic.png", new byte[] { 9 });
                using (var c = root.Connect())
                {
                    c.Send("PUBLISH_QUIT" + PlayerRoot.EOT);
                    // The connection stays open; the player process itself must exit within 20 s.
                    Assert.True(root.Host.WaitForExit(20000), "the player did not quit");
                }
                Assert.True(File.Exists(root.PathOf("Media/pic.png")));
                Assert.False(Directory.Exists(root.PathOf("Staging")));
            }
        }

        [Fact]
        public void ScheduleMerge_ReplacesEvents_NumbersOnFromHighestId_EmptyGivesDisabledPlaceholder()
        {
            using (var root = new PlayerRoot(17012))
            {
                root.WriteFile("Staging/Schedule/s.xml", Schedule((5, "a.ems", true), (9, "b.ems", true)));
                root.Start();
                Publish(root);
                // Staged ids 5 and 9 are stored as 1 and 2, so ids are reassigned on publish.
                Assert.Equal(new[] { 1, 2 }, Db(root).Rows.Cast<DataRow>().Select(r => (int)r["PlayEventID"]).ToArray());

                root.WriteFile("Staging/Schedule/s.xml", Schedule((1, "c.ems", true), (2, "d.ems", false)));
                Publish(root);
                DataTable t = Db(root);
                Assert.Equal(new[] { "c.ems", "d.ems" }, t.Rows.Cast<DataRow>().Select(r => (string)r["Playlist"]).ToArray());
                // Numbering continues past the highest stored id: after 1 and 2 the new events get
                // 3 and 4, and only c.ems and d.ems remain, so the old rows were replaced.
                Assert.Equal(new[] { 3, 4 }, t.Rows.Cast<DataRow>().Select(r => (int)r["PlayEventID"]).ToArray());
                // Each event keeps its own Enabled flag.
                Assert.Equal(new[] { true, false }, t.Rows.Cast<DataRow>().Select(r => (bool)r["Enabled"]).ToArray());
                // After two publishes there are two backups named EmsPlay.xml_ followed by a
                // suffix.
                Assert.Equal(2, Directory.GetFiles(root.PathOf("DB"), "EmsPlay.xml_*.bak").Length);

                root.WriteFile("Staging/Schedule/s.xml", Schedule());
                Publish(root);
                // An empty staged schedule still leaves exactly one row.
                DataRow placeholder = Db(root).Rows.Cast<DataRow>().Single();
                // NotEqual(true) accepts false or a null value, as long as the row is not enabled.
                Assert.NotEqual(true, placeholder["Enabled"]);
                // Its StopDate lies long in the past.
                Assert.Equal(new DateTime(2000, 1, 1), (DateTime)placeholder["StopDate"]);
            }
        }
    }
}
