/*
 * Exercises the paths to a display's player. Commands and messages go over TCP to a PlayerPeer,
 * which records what it received and answers with fixed lines. PublishLister collects the player's
 * file list. WriteIndex builds index entries from a file and its ._meta sidecar. The dashed player
 * id is formatted and parsed back. Each peer test uses its own loopback port, so no test depends
 * on another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using EmsCommandCenter;
using EmsCommandCenter.EMS.Operations;
using Xunit;

namespace CommandCenter.Tests
{
    public class PublishTests
    {
        /// <summary>
        /// Display 3, named Lobby, on loopback; only the control port changes between tests.
        /// </summary>
        static EmsDisplay Display(int port) => new EmsDisplay { DisplayID = 3, DisplayName = "Lobby", ControlHost = "127.0.0.1", ControlPort = port };

        [Fact]
        public async Task SendsCommandToPlayerAndReadsItsAnswer()
        {
            using (new TempDir())
            {
                using (var peer = new PlayerPeer(17301, msg => new[] { "Starting refresh..." }))
                {
                    await PublishOperations.SendCmdToScr(Display(17301), "REFRESH_PLAYLISTS");
                    // SendCmdToScr wraps the command with the target and the screen name in upper
                    // case. SendMsgToScr, below, sends its text unchanged.
                    Assert.Equal("TO:EMSSCREEN;SCRNAME:LOBBY;CMD:REFRESH_PLAYLISTS", await peer.Received);
                }
                using (var peer = new PlayerPeer(17302, msg => new[] { "PONG" }))
                {
                    var answer = await PublishOperations.SendMsgToScr(Display(17302), "PING", true);
                    Assert.Equal("PING", await peer.Received);
                    // With the last argument true the answer is read back, and it contains PONG
                    // followed by EMS_EOT.
                    Assert.Contains("PONG" + PublishOperations.EMS_EOT, answer);
                }
            }
        }

        [Fact]
        public async Task SendingToAPlayerThatIsNotThereThrows()
        {
            using (new TempDir())
            {
                // Nothing listens on this port, so the refused connection is expected to surface
                // as a SocketException or a subclass of it.
                await Assert.ThrowsAnyAsync<SocketException>(() => PublishOperations.SendMsgToScr(Display(17303), "PING", true));
            }
        }

        [Fact]
        public async Task ListerCollectsThePlayersFileList()
        {
            using (new TempDir())
            {
                var time = new DateTime(2026, 3, 4, 17, 5, 6);
                // The player's LIST answer: FILE|path|size|time|time(s)[|checksum], then END.
                Func<string, IEnumerable<string>> answer = msg => new[] {
                    string.Format("FILE|Media\\Clip One.MP4|1234|{0}|{1}", time.AddDays(-1), time.ToString("s")),
                    string.Format("FILE|Playlist\\Main.ems|56|{0}|{1}|9E-10", time, time.ToString("s")),
                    "END",
                    "FILE|after-end.txt|1|x|y" };
                // The peer is created with splitWrites, and the lister must still produce exactly
                // the two expected entries.
                using (var peer = new PlayerPeer(17304, answer, splitWrites: true))
                {
                    var lister = new PublishLister("127.0.0.1", 17304, "LIST ACTIVE CHECKSUM");
                    // Runs the listing on a pool thread and awaits it, so the peer's recorded
                    // message is read only once the listing has finished.
                    await Task.Run(() => lister.StartToEnd());
                    Assert.Equal("LIST ACTIVE CHECKSUM", await peer.Received);
                    Assert.False(lister.Dead);
                    // The line after END is not collected: Files holds only the two entries before
                    // it.
                    Assert.Equal(new[] { "Media\\Clip One.MP4", "Playlist\\Main.ems" }, lister.Files.Select(f => f.File));
                    Assert.Equal(new long[] { 1234, 56 }, lister.Files.Select(f => f.Size));
                    // The first time field is a day earlier, yet both LastWrite values equal time,
                    // so LastWrite comes from the sortable "s" field.
                    Assert.All(lister.Files, f => Assert.Equal(time, f.LastWrite));
                }
            }
        }

        [Fact]
        public void ListerToAnAbsentPlayerIsDeadAndDoesNothing()
        {
            using (new TempDir())
            {
                var lister = new PublishLister("127.0.0.1", 17305, "LIST ACTIVE");
                // Nothing listens on this port, and Dead is already true right after construction,
                // before any Start call.
                Assert.True(lister.Dead);
                // Start and StartToEnd then return without throwing, and Files stays null.
                lister.StartToEnd();
                lister.Start();
                Assert.Null(lister.Files);
            }
        }

        [Fact]
        public void IndexCarriesTheValidityFromTheMetaSidecar()
        {
            using (var dir = new TempDir())
            {
                var file = dir.File("clip.mp4");
                File.WriteAllText(file, "video");
                File.WriteAllText(file + "._meta", "ValidFrom=2026-01-02T08:00:00\r\nValidTill=2026-02-03T20:00:00\r\n");
                // A fixed write time makes the Time line predictable.
                File.SetLastWriteTime(file, new DateTime(2026, 1, 1, 12, 0, 0));

                var fdo = FileOperations.GetLocalFdo(file);
                var index = new Dictionary<string, string>();
                PublishOperations.WriteIndex(index, "Media\\clip.mp4", new EmsFileInfo(new FileInfo(file), true), fdo);
                // Writing the same key a second time still leaves a single entry under it.
                PublishOperations.WriteIndex(index, "Media\\clip.mp4", new EmsFileInfo(new FileInfo(file), true), fdo);

                Assert.Single(index);
                // Size 5 is the length of "video", and Time uses the sortable format. Every line,
                // including #END, ends with Environment.NewLine.
                Assert.Equal(string.Join(Environment.NewLine, "#FILE", "File=Media\\clip.mp4", "Size=5", "Time=2026-01-01T12:00:00",
                    "Checksum=" + EmsFileInfo.CalcChecksum(file), "ValidFrom=2026-01-02T08:00:00", "ValidTill=2026-02-03T20:00:00", "#END", ""),
                    index["Media\\clip.mp4"]);

                // Without a sidecar (and without a checksum) the optional lines are left out.
                var plain = new StringBuilder();
                // This overload appends to a StringBuilder and takes the size and time as values
                // rather than from file info.
                PublishOperations.WriteIndex(plain, "a.txt", 1, new DateTime(2026, 1, 1), null);
                Assert.Equal(string.Join(Environment.NewLine, "#FILE", "File=a.txt", "Size=1", "Time=2026-01-01T00:00:00", "#END", ""), plain.ToString());
            }
        }

        [Fact]
        public void PlayerIdReadsBackFromItsDashedForm()
        {
            var display = new EmsDisplay { PlayerID = 12345678 };
            // The id is zero-padded to nine digits and split into groups of three.
            Assert.Equal("012-345-678", display.GetPlayerID());
            Assert.Equal(12345678, EmsDisplayBase.ParsePlayerID(display.GetPlayerID()));
            // The groups are read as millions, thousands and units. A group that is not a number
            // counts as 0, so 12 × 1,000,000 + 0 + 5 = 12000005. An empty string gives 0.
            Assert.Equal(12000005, EmsDisplayBase.ParsePlayerID("12-x-5"));
            Assert.Equal(0, EmsDisplayBase.ParsePlayerID(""));
        }
    }
}
