/*
 * Runs the frame cycle and the audio schedule on a live player and checks order and timing from
 * the Track and Played records. The frame test also steers playback over TCP through Send, which
 * opens a connection, sends one command and closes it without reading a reply. Failures carry the
 * player's log.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using static Player.Tests.PlaybackContent;

namespace Player.Tests
{
    /// <summary>
    /// The schedule names a playlist; its frames cycle their items on screen (through EMSService,
    /// EMSScreen, PlayerFrame and PlayItem in the player behind the licence).
    /// </summary>
    public class PlaybackTests
    {
        // PAUSE, RESUME, NEXT and PREV give no reply
        private static void Send(PlayerRoot root, string cmd)
        {
            // Connect reads the greeting before returning, so the command goes out only after the
            // player has accepted the connection.
            using (var c = root.Connect())
                c.Send(cmd + PlayerRoot.EOT);
        }

        [Fact]
        public void FrameCycle_PlaysInOrderForEachDelay_PauseResumeNextPrev()
        {
            using (var root = Start(17050, Of(1, "a.png", "b.png", "c.png")))
            {
                Picture(root, "Media/a.png", Color.Red);
                Picture(root, "Media/b.png", Color.Green);
                Picture(root, "Media/c.png", Color.Blue);
                root.Start();

                Assert.True(PlayerRoot.WaitFor(() => Played(root).Count >= 4), root.Log());
                // Only PLAY entries count here; Track also records other stages such as LOAD.
                var plays = Track(root).Where(x => x.Item2.StartsWith("PLAY/")).ToList();
                Assert.Equal(new[] { "a.png", "b.png", "c.png", "a.png" }, plays.Take(4).Select(x => x.Item3));
                for (int i = 1; i < 4; i++)
                {
                    // With 1 s items, consecutive starts may lie anywhere from 0.8 to 3.0 s apart.
                    double gap = (plays[i].Item1 - plays[i - 1].Item1).TotalSeconds;
                    Assert.InRange(gap, 0.8, 3.0);
                }
                Assert.Contains("File=a.png", root.Command("PLAYLIST"));

                Send(root, "PAUSE");
                // paused: no item starts for 2.5 s (each lasts 1 s)
                int paused = 0;
                // The count is retaken on each poll, so a play that lands just as PAUSE arrives
                // only delays the check instead of failing it.
                Assert.True(PlayerRoot.WaitFor(() => { paused = Played(root).Count; Thread.Sleep(2500); return Played(root).Count == paused; }), root.Log());
                string last = Played(root).Last();

                string[] order = { "a.png", "b.png", "c.png" };
                // The item after the last one played, wrapping round: if last is c.png, index 2
                // gives (2 + 1) % 3 = 0, so next is a.png.
                string next = order[(Array.IndexOf(order, last) + 1) % 3];
                Send(root, "NEXT");
                // While paused, NEXT starts exactly one item.
                Assert.True(PlayerRoot.WaitFor(() => Played(root).Count == paused + 1, 5000));
                Assert.Equal(next, Played(root).Last());
                Send(root, "PREV");
                Assert.True(PlayerRoot.WaitFor(() => Played(root).Count == paused + 2, 5000));
                Assert.Equal(last, Played(root).Last());
                // No new play during these 2 s shows the player is still paused after stepping.
                Thread.Sleep(2000);
                Assert.Equal(paused + 2, Played(root).Count);

                Send(root, "RESUME");
                Assert.True(PlayerRoot.WaitFor(() => Played(root).Count >= paused + 3, 5000));
                // PREV went back to last, so resuming plays the item after it, the same next as
                // before.
                Assert.Equal(next, Played(root)[paused + 2]);
            }
        }

        [Fact]
        public void AudioSchedule_PlaysEveryFileOfTheHighestPriorityAudioEvent()
        {
            // Built with the constructor alone, so the schedule below can hold two audio events of
            // different priority.
            var root = new PlayerRoot(17052);
            using (root)
            {
                WritePlaylist(root, "loud.ems", Of(1, "loud.wav", "loud2.wav"));
                WritePlaylist(root, "quiet.ems", Of(1, "quiet.wav"));
                foreach (var f in new[] { "loud.wav", "loud2.wav", "quiet.wav" })
                    File.WriteAllBytes(root.PathOf("Audio/" + f), Wav());
                // audio events have a negative TouchTimeout; the higher priority is listed first
                WriteSchedule(root, Tuple.Create("loud.ems", 5, -1), Tuple.Create("quiet.ems", 1, -1));
                root.Start();

                // both files played through: the list wraps round to the first again
                Assert.True(PlayerRoot.WaitFor(() => root.Log().Split('\n').Count(l => l.Contains("Playing audio file: loud.wav")) >= 2
                    && root.Log().Contains("Playing audio file: loud2.wav")), root.Log());
                // The lower-priority event's file never plays.
                Assert.DoesNotContain("Playing audio file: quiet.wav", root.Log());
            }
        }

        [Fact]
        public void ShuffledFrame_PlaysEveryItemOnceARound_NotAlwaysInOrder()
        {
            var frame = Of(0.3, "a.png", "b.png", "c.png", "d.png");
            // Each item lasts 0.3 s, with shuffling on.
            frame.Shuffle = true;
            using (var root = Start(17051, frame))
            {
                foreach (var f in new[] { "a", "b", "c", "d" })
                    Picture(root, "Media/" + f + ".png", Color.Gray);
                root.Start();

                // Sixteen plays are four rounds of four items; 30 s allows for about 4.8 s of play
                // time plus start-up.
                Assert.True(PlayerRoot.WaitFor(() => Played(root).Count >= 16, 30000), root.Log());
                var plays = Played(root).Take(16).ToList();
                // Splits the first sixteen plays into consecutive groups: plays 0 to 3, 4 to 7, 8
                // to 11 and 12 to 15.
                var rounds = Enumerable.Range(0, 4).Select(r => plays.Skip(r * 4).Take(4).ToList()).ToList();
                foreach (var round in rounds)
                    Assert.Equal(new[] { "a.png", "b.png", "c.png", "d.png" }, round.OrderBy(x => x));
                // At least one round must differ from playlist order, which is one of the 4! = 24
                // orders a round can take.
                Assert.Contains(rounds, r => !r.SequenceEqual(new[] { "a.png", "b.png", "c.png", "d.png" }));
            }
        }
    }
}
