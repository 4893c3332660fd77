using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace Player.Tests
{
    /// <summary>TCP commands that change what the player shows: the schedule refreshed (plain and addressed
    /// TO:EMSSCREEN), KEY n loading line n of Playlist/trigger.xml, ACTIVATE_TRIGGER switching to the touch event.</summary>
    public class ServiceCommandTests
    {
        [Fact]
        public void RefreshScheduleKeyAndTrigger_SwitchThePlaylist()
        {
            using (var root = new PlayerRoot(17030))
            {
                foreach (string n in new[] { "a", "b", "c", "t" })
                {
                    PlaybackContent.Picture(root, "Media/" + n + ".png", Color.Red);
                    PlaybackContent.WritePlaylist(root, n + ".ems", PlaybackContent.Of(60, n + ".png"));
                }
                root.WriteFile("Playlist/trigger.xml", "b.ems\n");
                root.Start();
                Assert.DoesNotContain(".png", root.Command("PLAYLIST"));

                // a new schedule is read only when told
                PlaybackContent.WriteSchedule(root, Tuple.Create("a.ems", 1, 0));
                using (var c = root.Connect())
                {
                    c.Send("TO:EMSSCREEN;SCRNAME:TestScreen;CMD:REFRESH_SCHEDULE" + PlayerRoot.EOT);
                    Assert.True(PlayerRoot.WaitFor(() => root.Command("PLAYLIST").Contains("a.png")), root.Log());

                    c.Send("KEY 0" + PlayerRoot.EOT);
                    Assert.Equal("Starting key...", c.ReadReply());
                    Assert.Equal("Key completed...", c.ReadReply());
                    Assert.True(PlayerRoot.WaitFor(() => root.Command("PLAYLIST").Contains("b.png")), root.Log());

                    // c.ems plays; t.ems is a touch (trigger) event, played once ACTIVATE_TRIGGER comes
                    PlaybackContent.WriteSchedule(root, Tuple.Create("c.ems", 1, 0), Tuple.Create("t.ems", 1, 30));
                    c.Send("REFRESH_SCHEDULE" + PlayerRoot.EOT);
                    Assert.Equal("Starting refresh...", c.ReadReply());
                    Assert.Equal("Refresh completed...", c.ReadReply());
                    Assert.True(PlayerRoot.WaitFor(() => root.Command("PLAYLIST").Contains("c.png")), root.Log());

                    c.Send("ACTIVATE_TRIGGER" + PlayerRoot.EOT);
                    Assert.True(PlayerRoot.WaitFor(() => root.Command("PLAYLIST").Contains("t.png")), root.Log());
                }
            }
        }
    }
}
