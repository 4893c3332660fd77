/*
 * Checks that a playlist survives a round trip through the .ems DataSet file, and that an older
 * file reads with defaults. The first test builds two frames with items, writes them with Save and
 * WriteDataSet, reads them back with ReadDataSet and Read, and compares the fields. The second
 * test edits a version 1 DataSet from EMSFormat.CreateNewEmsFile directly: it removes newer frame
 * columns and adds rows before reading.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using EmsCommandCenter;
using EmsCommandCenter.EMS.Operations;
using JalvoZo.Models;
using Xunit;

namespace CommandCenter.Tests
{
    using Playlist = PlaylistBase<FrameBase<PlayItemBase>, PlayItemBase>;

    public class PlaylistTests
    {
        [Fact]
        public async Task PlaylistIsSavedAndReadBack()
        {
            using (var dir = new TempDir())
            {
                // Background is held as an ARGB integer, so the color is compared through ToArgb.
                var playlist = new Playlist { FileName = "Main.ems", DisplayName = "Main", OriginalName = "Main.ems", Author = "tester",
                    Comments = "lobby", Width = 1920, Height = 1080, Wide = true, Background = Color.FromArgb(10, 20, 30).ToArgb() };
                // No frame or item ids are set here; reading back shows frames numbered 1 and 2
                // and LastPlayItemID 3.
                var top = new FrameBase<PlayItemBase> { Name = "Top", Width = 1920, Height = 200, Opacity = 80, Shuffle = true, Active = true, Priority = 2 };
                top.Items.Add(new PlayItemBase { FileName = "news.ticker", Delay = 7.5 });
                // Only ValidFrom is set, so ValidTill must read back as null. Sync is expected to
                // bring a non-empty SyncID through the file.
                top.Items.Add(new PlayItemBase { FileName = "promo.mp4", Delay = 12, ValidFrom = new DateTime(2026, 1, 2, 8, 0, 0), Sync = true, Scale = PlayItemScale.Default });
                var bottom = new FrameBase<PlayItemBase> { Name = "Bottom", Y = 200, Width = 1920, Height = 880 };
                bottom.Items.Add(new PlayItemBase { FileName = "welcome.jpg", Delay = 5, TrackAnalytic = true });
                playlist.Frames.Add(top);
                playlist.Frames.Add(bottom);

                var file = dir.File("Main.ems");
                await FileOperations.WriteDataSet(playlist.Save(), file);
                var ds = new DataSet();
                await FileOperations.ReadDataSet(ds, file);
                var read = new Playlist();
                read.Read(ds);

                // Version was never set on the playlist, yet the file reads back as version 5.
                Assert.Equal(5, read.Version);
                Assert.Equal(new object[] { "Main.ems", "Main", "tester", "lobby", 1920, 1080, true, Color.FromArgb(10, 20, 30).ToArgb() },
                    new object[] { read.FileName, read.DisplayName, read.Author, read.Comments, read.Width, read.Height, read.Wide, read.Background });
                Assert.Equal(new[] { "Top", "Bottom" }, read.Frames.Select(f => f.Name));
                Assert.Equal(new[] { 1, 2 }, read.Frames.Select(f => f.FrameID));
                Assert.Equal(80, read.Frames[0].Opacity);
                Assert.True(read.Frames[0].Shuffle && read.Frames[0].Active);
                Assert.Equal(200, read.Frames[1].Y);
                Assert.Equal(new[] { "news.ticker", "promo.mp4" }, read.Frames[0].Items.Select(i => i.FileName));
                Assert.Equal(new[] { 7.5, 12 }, read.Frames[0].Items.Select(i => i.Delay));
                var promo = read.Frames[0].Items[1];
                Assert.Equal(new DateTime(2026, 1, 2, 8, 0, 0), promo.ValidFrom);
                Assert.Null(promo.ValidTill);
                Assert.True(promo.Sync);
                // The SyncID read back equals the one on the saved item.
                Assert.Equal(top.Items[1].SyncID, promo.SyncID);
                Assert.False(string.IsNullOrEmpty(promo.SyncID));
                Assert.True(read.Frames[1].Items.Single().TrackAnalytic);
                // LastPlayItemID counts the three items across both frames.
                Assert.Equal(3, read.LastPlayItemID);
            }
        }

        [Fact]
        public void OlderPlaylistReadsWithDefaultsAndDropsStrayItems()
        {
            // A version 1 file: no Version, DisplayName, Opacity or InsertOverridingPlaylist columns.
            var ds = EMSFormat.CreateNewEmsFile("old.ems", "me", 1);
            var frame = ds.Tables["EFrame"];
            // The Contains check removes only the columns the version 1 layout actually has.
            foreach (var col in new[] { "Name", "Opacity", "InsertOverridingPlaylist", "PermanentMute", "Priority", "Color", "UseFrameColor", "Active" })
                if (frame.Columns.Contains(col)) frame.Columns.Remove(col);
            var row = frame.NewRow();
            // The row has no Name column, so the frame is expected to be named after its id, "7".
            row["FrameID"] = 7; row["Left"] = 0; row["Top"] = 0; row["Width"] = 100; row["Height"] = 50;
            row["Delay"] = 0; row["Shuffle"] = false; row["Repeat"] = 0;
            frame.Rows.Add(row);
            var items = ds.Tables["PlayItem"];
            // Item 9 points at frame 8, which does not exist, and must be dropped. Items 4 and 2
            // keep row order, not id order. Their Order of 5 and null Delay are replaced on
            // reading.
            foreach (var (id, frameId, name) in new[] { (4, 7, "b.jpg"), (9, 8, "stray.jpg"), (2, 7, "a.jpg") })
            {
                var r = items.NewRow();
                r["PlayItemID"] = id; r["FrameID"] = frameId; r["FileName"] = name; r["Delay"] = DBNull.Value; r["Order"] = 5;
                items.Rows.Add(r);
            }

            var read = new Playlist();
            read.Read(ds);

            Assert.Equal(1, read.Version);
            // With no DisplayName column, the display name falls back to the file name.
            Assert.Equal("old.ems", read.DisplayName);
            var f = read.Frames.Single();
            Assert.Equal("7", f.Name);
            // Missing Opacity and InsertOverridingPlaylist columns read as 100 and true.
            Assert.Equal(100, f.Opacity);
            Assert.True(f.InsertOverridingPlaylist);
            Assert.Equal(new[] { "b.jpg", "a.jpg" }, f.Items.Select(i => i.FileName));
            // Both items had Order 5; reading renumbers them 0 and 1 in row order.
            Assert.Equal(new[] { 0, 1 }, f.Items.Select(i => i.Order));
            Assert.Equal(new[] { 1.0, 1.0 }, f.Items.Select(i => i.Delay));
            // LastFrameID is the only frame id, 7, and LastPlayItemID is 4 because stray item 9 is
            // not counted.
            Assert.Equal(7, read.LastFrameID);
            Assert.Equal(4, read.LastPlayItemID);
        }
    }
}
