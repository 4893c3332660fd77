/*
 * Runs the EmsCommandCenter library's file and web operations in remote mode, with
 * GlobalSettings.CommandServerAddress pointing them at the server that the shared ServerFixture
 * starts. Each test instance gets its own temporary folder, which holds the source files, the
 * downloads, the log and the work paths. The constructor sets these static settings before any
 * call, and Dispose clears the address and removes the folder. Results are checked through the
 * library's own read calls and also on the server's disk through DataFile. The "server" collection
 * stops these tests from running in parallel with other tests that share the fixture and the
 * static settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EmsCommandCenter;
using EmsCommandCenter.EMS.Operations;
using Xunit;

namespace CommandServer.Tests
{
    /// <summary>The library's remote mode (GlobalSettings.CommandServerAddress set) against the started stand-in.</summary>
    [Collection("server")]
    public class LibraryTests : IDisposable
    {
        readonly ServerFixture server;
        /// <summary>
        /// The GUID in "N" format is 32 hex digits with no dashes, so each test instance gets a
        /// separate folder.
        /// </summary>
        readonly string local = Path.Combine(Path.GetTempPath(), "cstest-lib-" + Guid.NewGuid().ToString("N"));

        public LibraryTests(ServerFixture server)
        {
            this.server = server;
            Directory.CreateDirectory(local);
            Logger.LogFolder = Path.Combine(local, "log");
            // "api" is appended straight to the fixture's URL, with no separator added.
            GlobalSettings.CommandServerAddress = server.Url + "api";
            GlobalSettings.WorkFolder = Path.Combine(local, "work");
        }

        public void Dispose()
        {
            // The address is set back to null so later code using the static settings does not
            // stay in remote mode; folder removal is best effort and ignores any error.
            GlobalSettings.CommandServerAddress = null;
            try { Directory.Delete(local, true); } catch { }
        }

        [Fact]
        public async Task FileOperationsWorkOnTheServersWorkFolder()
        {
            var source = Path.Combine(local, "clip.txt");
            File.WriteAllText(source, "line 1\nline 2");
            var media = Path.Combine(GlobalSettings.WorkFolder, "DISPLAY_GROUP_1", "Media");

            await FileOperations.CreateDirectory(media);
            await FileOperations.Upload(source, Path.Combine(media, "clip.txt"));
            Assert.True(await FileOperations.FileExists(Path.Combine(media, "clip.txt")));
            Assert.Equal(new[] { "line 1", "line 2" }, await FileOperations.ReadAllLines(Path.Combine(media, "clip.txt")));

            var copy = await FileOperations.CopyFile(Path.Combine(media, "clip.txt"), Path.Combine(media, "copy.txt"));
            // The copy's checksum matches the local source's checksum, so neither the upload nor
            // the server-side copy changed the content.
            Assert.Equal(EmsFileInfo.CalcChecksum(source), copy.Checksum);
            var list = await FileOperations.GetList(media);
            // Both sides are sorted, so the test does not depend on the order GetList returns.
            Assert.Equal(new[] { Path.Combine(media, "clip.txt"), Path.Combine(media, "copy.txt") }, list.Select(x => x.FullPath).OrderBy(x => x));

            // changedOnly compares against the local copy: one of the same length written later stays.
            var down = Path.Combine(local, "down");
            await FileOperations.DownloadDirectory(media, down, true);
            Assert.Equal("line 1\nline 2", File.ReadAllText(Path.Combine(down, "copy.txt")));
            File.WriteAllText(Path.Combine(down, "copy.txt"), "LINE 1\nLINE 2");
            await FileOperations.DownloadDirectory(media, down, true);
            Assert.Equal("LINE 1\nLINE 2", File.ReadAllText(Path.Combine(down, "copy.txt")));

            await FileOperations.DeleteFile(Path.Combine(media, "clip.txt"));
            Assert.False(await FileOperations.FileExists(Path.Combine(media, "clip.txt")));
            // Deleting clip.txt must leave its sibling copy.txt on the server's disk.
            Assert.True(File.Exists(server.DataFile("work", "DISPLAY_GROUP_1", "Media", "copy.txt")));

            // A new name with the query's own delimiters in it arrives whole.
            await FileOperations.CopyFile(Path.Combine(media, "copy.txt"), Path.Combine(media, "R&D=1+1.txt"));
            Assert.True(File.Exists(server.DataFile("work", "DISPLAY_GROUP_1", "Media", "R&D=1+1.txt")));
        }

        [Fact]
        public async Task WebOperationsSignInAndKeepGroupsAndDisplays()
        {
            var login = await WebOperations.Login("operator", "secret");
            Assert.Equal("operator", login.UserName);

            var group = new EmsDisplayGroup { GroupName = "Lobby", CompanyID = login.ActiveCompanyID };
            var groupID = await WebOperations.AddDisplayGroup(group);
            // AddDisplayGroup both returns the new ID and stores it on the group object, and the
            // display below relies on that stored ID.
            Assert.Equal(groupID, group.DisplayGroupID);
            var display = new EmsDisplay { DisplayName = "Screen A", DisplayGroupID = group.DisplayGroupID, CompanyID = login.ActiveCompanyID };
            await WebOperations.AddDisplay(display);

            Assert.Equal("Lobby", (await WebOperations.DisplayGroup(group.DisplayGroupID)).GroupName);
            Assert.Contains(await WebOperations.DisplayGroups(login.ActiveCompanyID), g => g.DisplayGroupID == group.DisplayGroupID);
            // The group's display list must hold exactly the one display added above.
            Assert.Equal(new[] { "Screen A" }, (await WebOperations.DisplaysInGroup(group.DisplayGroupID)).Select(d => d.DisplayName));
        }
    }
}
