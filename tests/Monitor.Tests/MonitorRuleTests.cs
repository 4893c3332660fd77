/*
 * Exercises the monitor's form, its index parser, its staging-file change check and its settings
 * persistence inside the test process, without launching the monitor. Each test puts what it needs
 * into the process-wide settings through LocalSettings.CopyToSettings before it touches the code
 * under test. The settings test first takes a copy of those settings and writes it back in its
 * finally block. The key test pairs the form with a PlayerPeer listening on the loopback port it
 * configures, then polls that peer with MonitorRig.WaitFor.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;
using DalteZo;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>The form, the index rules and the local settings, in this process.</summary>
    public class MonitorRuleTests
    {
        [Fact]
        public void KeyUp_OnTheStrip_IsForwardedToThePlayer()
        {
            // The peer listens before the form exists, so any connection the form opens finds a
            // listener; 17107 must match the CommandPort set below.
            var peer = new PlayerPeer(17107);
            try
            {
                // The current settings are read into a LocalSettings and pointed at the loopback
                // peer with a short timeout of 500. They are then copied back, so the form is
                // built with them in effect.
                var s = new LocalSettings();
                s.CopyFromSettings();
                s.CommandServer = "127.0.0.1";
                s.CommandPort = 17107;
                s.CommandTimeout = 500;
                s.CopyToSettings();
                using (var form = new FormMonitor())
                {
                    // Raises the form's KeyUp event, as a key released on the strip does.
                    typeof(Control).GetMethod("OnKeyUp", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(form, new object[] { new KeyEventArgs(Keys.F5) });
                }
                // Delivery is checked by polling the peer for up to 5 seconds for the unframed
                // text "KEYUP F5". On failure the message lists everything the peer received,
                // joined with |.
                Assert.True(MonitorRig.WaitFor(() => peer.Received.Contains("KEYUP F5"), 5), string.Join("|", peer.Received));
            }
            finally
            {
                // Stopping the listener frees the port for later tests, which never overlap
                // because test parallelization is off for this assembly.
                peer.Dispose();
            }
        }

        [Fact]
        public void IndexParser_ReadsBlocksToEnd_SkipsUnknownKeys_LastValueWins_AndAcceptsAnyLineEnding()
        {
            // The input mixes CRLF and LF endings. It also has an unknown Owner key, a blank line
            // between blocks, an unparsable Size followed by a valid one, and a last block with no
            // #END. The asserts below pin how each of these is handled.
            var p = new IndexParser("File=a.txt\r\nSize=12\r\nTime=2026-01-02 03:04:05\r\nOwner=x\r\n#END\n\nFile=b.txt\nSize=x\nSize=5\nChecksum=0A-1B\n#END\r\nFile=c.txt");
            var a = p.GetFile();
            Assert.Equal("a.txt", a.File);
            Assert.Equal(12, a.Size);
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), a.Time);
            var b = p.GetFile();
            Assert.Equal("b.txt", b.File);
            Assert.Equal(5, b.Size);
            Assert.Equal("0A-1B", b.Checksum);
            // After two blocks the unterminated c.txt block still counts as pending. Reading it
            // ends the input: Pending turns false and a further GetFile yields a record whose File
            // is null.
            Assert.True(p.Pending());
            var c = p.GetFile();
            Assert.Equal("c.txt", c.File);
            Assert.False(p.Pending());
            Assert.Null(p.GetFile().File);
        }

        [Fact]
        public void StagingFile_IsUpdated_ByChecksumFirst_ElseBySizeOrOlderTime()
        {
            string file = Path.GetTempFileName();
            try
            {
                // The file holds the 7 bytes of "content" and gets a fixed write time, so the Size
                // and Time values below are chosen against 7 and that time.
                File.WriteAllText(file, "content");
                File.SetLastWriteTime(file, new DateTime(2026, 1, 1));
                string hash;
                // BitConverter.ToString gives uppercase hex pairs joined by hyphens, the same form
                // IsUpdated reports back through seen.
                using (var md5 = MD5.Create())
                    hash = BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file)));
                string seen = "";

                // A matching checksum wins over a different size; another checksum is a change.
                Assert.False(new IndexParser.StagingFile { Size = 1, Checksum = hash }.IsUpdated(file, ref seen));
                // IsUpdated hands back through seen the checksum it worked out for the file, here
                // equal to the one computed above.
                Assert.Equal(hash, seen);
                Assert.True(new IndexParser.StagingFile { Size = 7, Checksum = "00-11" }.IsUpdated(file, ref seen));

                // Without a checksum: same size and not older is unchanged; other size or older is a change.
                Assert.False(new IndexParser.StagingFile { Size = 7, Time = new DateTime(2025, 1, 1) }.IsUpdated(file, ref seen));
                // A size of 8 against the file's 7 is a change, with no time given.
                Assert.True(new IndexParser.StagingFile { Size = 8 }.IsUpdated(file, ref seen));
                // With the size matching, an index Time later than the file's write time counts as
                // a change.
                Assert.True(new IndexParser.StagingFile { Size = 7, Time = new DateTime(2026, 6, 1) }.IsUpdated(file, ref seen));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void LocalSettings_SaveThenLoad_RestoresEverySetting_AndABrokenFileKeepsTheCurrentOnes()
        {
            // The settings file lives beside the running test binary, so the finally block deletes
            // it and restores the values captured in original.
            string path = Path.Combine(Application.StartupPath, LocalSettingsManager.LocalSettingsFile);
            var original = new LocalSettings();
            original.CopyFromSettings();
            try
            {
                var s = new LocalSettings();
                s.CopyFromSettings();
                // Every field changed here differs from what other sets below, so any property
                // that Load fails to restore shows up as a mismatch.
                s.X = 123; s.CommandPort = 17150; s.Gravity = "NW"; s.EnablePull = false; s.ClickToClose = true;
                s.FtpMode = FtpModeType.Sftp; s.PingList = new StringCollection { "http://127.0.0.1/a" };
                s.CopyToSettings();
                LocalSettingsManager.Save();

                var other = new LocalSettings();
                other.CopyFromSettings();
                other.X = 1; other.CommandPort = 1; other.Gravity = "S"; other.EnablePull = true; other.ClickToClose = false;
                other.FtpMode = FtpModeType.Ftp; other.PingList = new StringCollection();
                // Overwriting the in-memory settings with other values makes the comparison below
                // prove that Load read from the file rather than leaving them untouched.
                other.CopyToSettings();

                LocalSettingsManager.Load();
                var now = new LocalSettings();
                now.CopyFromSettings();
                // Every public property of LocalSettings is compared by value. PingList is left
                // out because StringCollection does not override Equals, so it is checked by its
                // contents next.
                foreach (PropertyInfo p in typeof(LocalSettings).GetProperties().Where(p => p.Name != "PingList"))
                    Assert.True(Equals(p.GetValue(s), p.GetValue(now)), p.Name);
                Assert.Equal(new[] { "http://127.0.0.1/a" }, now.PingList.Cast<string>());

                // A truncated document with a non-numeric X cannot be deserialized. The test
                // expects Load to return the settings saved earlier (X 123, Sftp) rather than
                // defaults.
                File.WriteAllText(path, "<LocalSettings><X>not a number</X>");
                var kept = LocalSettingsManager.Load();
                Assert.Equal(123, kept.X);
                Assert.Equal(FtpModeType.Sftp, kept.FtpMode);
            }
            finally
            {
                File.Delete(path);
                original.CopyToSettings();
            }
        }
    }
}
