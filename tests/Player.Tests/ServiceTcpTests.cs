/*
 * Drives the player's TCP service end to end through PlayerRoot: each test builds a root on its
 * own port, sometimes seeds files under it, starts the player host and then talks to it over a
 * socket with commands ended by PlayerRoot.EOT. The checks cover the replies, the files the
 * service creates, lists, compresses or deletes under the root, and whether the host process
 * exits. Each test uses a different port from 17000 to 17005. The taken-port test instead puts
 * three roots on 17003.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EMSScreen;
using Xunit;

namespace Player.Tests
{
    /// <summary>The player's TCP service (TcpServer + EMSServiceProvider) as EMSService starts it.</summary>
    public class ServiceTcpTests
    {
        [Fact]
        public void ServiceLoads_CreatesDatabase_ListensAndAnswersPing()
        {
            // Start returns a PlayerRoot, so building and starting the root fit in one using
            // statement.
            using (var root = new PlayerRoot(17000).Start())
            {
                using (var c = root.Connect())
                {
                    // Greeting holds the intro without surrounding whitespace, so the constant is
                    // trimmed before the comparison.
                    Assert.Equal(EMSServiceProvider.INTRO_MESSAGE.Trim(), c.Greeting);
                    c.Send("PING" + PlayerRoot.EOT);
                    Assert.Equal("PONG", c.ReadReply());
                }
                var db = new DataSet();
                // ReadSchema takes the column types from the schema stored in the file.
                // PlayEventID therefore comes back as int only if the service wrote that schema
                // along with the table.
                db.ReadXml(root.PathOf("DB/EmsPlay.xml"), XmlReadMode.ReadSchema);
                Assert.Equal("PlayEvent", db.Tables[0].TableName);
                Assert.Equal(typeof(int), db.Tables[0].Columns["PlayEventID"].DataType);
            }
        }

        [Fact]
        public void Messages_SplitAcrossReads_AreJoined_AndDataSentBeforeCloseIsDelivered()
        {
            using (var root = new PlayerRoot(17001).Start())
            {
                using (var c = root.Connect())
                {
                    // The first PING reaches the server in two writes, and the third write's text
                    // starts in the same write as the first terminator. The 300 ms pauses let the
                    // server see separate reads, so it must keep partial text until EOT and carry
                    // the text after EOT into the next message.
                    c.Send("PI");
                    Thread.Sleep(300);
                    c.Send("NG" + PlayerRoot.EOT + "pi");
                    Thread.Sleep(300);
                    // The second command is lowercase and still gets PONG, so command matching
                    // ignores case.
                    c.Send("ng" + PlayerRoot.EOT);
                    Assert.Equal("PONG", c.ReadReply());
                    Assert.Equal("PONG", c.ReadReply());
                }

                // QUIT written and the connection closed at once, as a second player does (KillViaTakenPort)
                using (var tc = new TcpClient("127.0.0.1", root.Port))
                {
                    byte[] quit = Encoding.UTF8.GetBytes("QUIT" + PlayerRoot.EOT);
                    // The bytes are written and the client is disposed at once. The service must
                    // act on data that was already received even though the peer has closed.
                    tc.GetStream().Write(quit, 0, quit.Length);
                }
                Assert.True(root.Host.WaitForExit(20000), "the player did not quit");
            }
        }

        [Fact]
        public void List_ActiveStagingAndLog_WithChecksums()
        {
            // The root is started only after the files below exist, so the first listing already
            // includes them.
            using (var root = new PlayerRoot(17002))
            {
                root.WriteFile("Media/a.png", new byte[] { 1, 2, 3 });
                root.WriteFile("Playlist/sub/p.ems", "<x/>");
                root.WriteFile("Staging/Media/b.jpg", new byte[] { 4, 5 });
                root.WriteFile("Player/track/Player.Tests_20260101.log", "t");
                root.Start();
                using (var c = root.Connect())
                {
                    c.Send("LIST CHECKSUM ACTIVE" + PlayerRoot.EOT);
                    List<string> active = c.ReadUntil("END");
                    // A listing line starts FILE|path relative to the root|size|. Single also
                    // proves a.png is listed once, with size 3 for the three bytes written.
                    string png = active.Single(x => x.StartsWith("FILE|Media/a.png|3|"));
                    // With CHECKSUM, the line ends with a dash-separated hex digest of the file's
                    // contents, compared here with a fixed value.
                    Assert.EndsWith("|52-89-DF-73-7D-F5-73-26-FC-DD-22-59-7A-FB-1F-AC", png);
                    Assert.Contains(active, x => x.StartsWith("FILE|Playlist/sub/p.ems|4|"));
                    // ACTIVE leaves out the Staging tree.
                    Assert.DoesNotContain(active, x => x.Contains("b.jpg"));

                    c.Send("LIST STAGING" + PlayerRoot.EOT);
                    List<string> staging = c.ReadUntil("END");
                    // The two lines are the one staged file and END. Paths are relative to
                    // Staging, so b.jpg shows as Media/b.jpg.
                    Assert.Equal(2, staging.Count);
                    Assert.StartsWith("FILE|Media/b.jpg|2|", staging[0]);
                    // A staging line splits into exactly five '|'-separated fields, even without
                    // CHECKSUM.
                    Assert.Equal(5, staging[0].Split('|').Length);

                    c.Send("LIST LOG" + PlayerRoot.EOT);
                    // LOG lists the files under Player/track by bare name, with no size field,
                    // then END.
                    Assert.Equal(new[] { "FILE|Player.Tests_20260101.log", "END" }, c.ReadUntil("END"));
                }
            }
        }

        [Fact]
        public void SecondPlayer_OnTakenPort_QuitsOrKillsTheFirst()
        {
            using (var first = new PlayerRoot(17003).Start())
            using (var quitter = new PlayerRoot(17003))
            using (var killer = new PlayerRoot(17003))
            {
                // quitter runs with default screen settings and must exit by itself once it finds
                // the port taken, which leaves first still answering PING.
                var q = quitter.StartHost();
                Assert.True(q.WaitForExit(30000), "QuitIfPortTaken: the second player did not quit");
                Assert.Equal("PONG", first.Command("PING"));

                // KillViaTakenPort=true must make first exit and let killer take over the port.
                // The && in the check below skips the connection attempt once killer has exited.
                killer.WriteScreenFile(new Dictionary<string, string> { { "KillViaTakenPort", "true" } });
                var k = killer.StartHost();
                Assert.True(first.Host.WaitForExit(30000), "KillViaTakenPort: the first player was not told to quit");
                Assert.True(PlayerRoot.WaitFor(() => !k.HasExited && killer.Command("PING") == "PONG", 30000), "the second player did not take the port");
            }
        }

        [Fact]
        public void KillTime_QuitsThePlayer()
        {
            using (var root = new PlayerRoot(17004))
            {
                // The kill time is the current minute given as HHmm. With under ten seconds left
                // in the minute, the test sleeps into the next minute so the time is not already
                // past when the player starts: at second 55 it sleeps (61-55)=6 s and lands near
                // second 1.
                if (DateTime.Now.Second >= 50)
                    Thread.Sleep((61 - DateTime.Now.Second) * 1000);
                root.Start("-KILLTIME", DateTime.Now.ToString("HHmm"));
                Assert.True(root.Host.WaitForExit(20000), "the player did not quit at the kill time");
            }
        }

        [Fact]
        public void LogCompression_GzipsMonthOldLogs_DeletesTwoYearOld()
        {
            using (var root = new PlayerRoot(17005))
            {
                root.WriteFile("Player/log/old.log", "old log line");
                // old.log dates from 40 days ago and must be gzipped with its plain file removed.
                // ancient.log dates from 3 years ago and must be deleted outright.
                File.SetLastWriteTime(root.PathOf("Player/log/old.log"), DateTime.Today.AddDays(-40));
                root.WriteFile("Player/log/ancient.log", "x");
                File.SetLastWriteTime(root.PathOf("Player/log/ancient.log"), DateTime.Today.AddYears(-3));
                root.Start();
                // WaitFor polls until both conditions hold. If they never do, root.Log() becomes
                // the failure message.
                Assert.True(PlayerRoot.WaitFor(() => File.Exists(root.PathOf("Player/log/old.log.gz")) && !File.Exists(root.PathOf("Player/log/old.log"))), root.Log());
                Assert.False(File.Exists(root.PathOf("Player/log/ancient.log")));
                // Decompressing proves the .gz holds the original text and does not merely exist.
                using (var gz = new System.IO.Compression.GZipStream(File.OpenRead(root.PathOf("Player/log/old.log.gz")), System.IO.Compression.CompressionMode.Decompress))
                using (var r = new StreamReader(gz))
                    Assert.Equal("old log line", r.ReadToEnd());
            }
        }
    }
}
