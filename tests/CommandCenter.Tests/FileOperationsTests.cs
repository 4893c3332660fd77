/*
 * Runs the file operations against a local work folder inside a temporary directory. The steps
 * are: create a display group's folders, upload a clip, write its ._meta sidecar, duplicate it,
 * make a subfolder, list, copy, move, look up info, stream and delete. All steps share one media
 * folder and build on each other's results, so their order matters. The listing, for example,
 * expects the duplicate and the subfolder to be there already.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EmsCommandCenter;
using EmsCommandCenter.EMS.Operations;
using JalvoZo.Models;
using Xunit;

namespace CommandCenter.Tests
{
    public class FileOperationsTests
    {
        [Fact]
        public async Task LocalWorkFolderFileJobs()
        {
            using (var dir = new TempDir())
            {
                // With the work folder on a local path, FileOperations reports IsLocal, and the
                // calls below are expected to act on the disk directly.
                GlobalSettings.WorkFolder = dir.File("work");
                Assert.True(FileOperations.IsLocal);
                // The group's folders must exist before GetMediaFolder's path can be used.
                await DisplayGroupOperations.CreateWorkFolder(new EmsDisplayGroup { DisplayGroupID = 12 });
                var media = DisplayGroupOperations.GetMediaFolder(12);
                Assert.True(await FileOperations.DirectoryExists(media));

                var source = dir.File("clip.mp4");
                File.WriteAllText(source, "0123456789");
                var clip = Path.Combine(media, "clip.mp4");
                await FileOperations.Upload(source, clip);
                // The sidecar holds key=value lines; the ValidTill written here must come back on
                // the listed clip below.
                await FileOperations.WriteAllText(clip + "._meta", "ValidTill=2026-06-30T23:00:00");
                // Duplicating next to the original gives the name "clip 1.mp4", as the listing
                // expects.
                await FileOperations.Duplicate(clip);
                await FileOperations.CreateDirectory(Path.Combine(media, "sub"));

                var list = await FileOperations.GetList(media);
                // Folders first, then the files; the sidecar is not listed.
                Assert.Equal("sub", list[0].DisplayName);
                Assert.Equal(FileDirType.Directory, list[0].Type);
                Assert.Equal(new[] { "clip 1.mp4", "clip.mp4" }, list.Skip(1).Select(f => f.DisplayName).OrderBy(n => n));
                Assert.Equal(new System.DateTime(2026, 6, 30, 23, 0, 0), list.Single(f => f.DisplayName == "clip.mp4").ValidTill);
                // The pattern filters files only: the folder "sub" is listed although it does not
                // match *1.mp4.
                Assert.Equal(new[] { "sub", "clip 1.mp4" }, (await FileOperations.GetList(media, "*1.mp4")).Select(f => f.DisplayName));

                var copy = await FileOperations.CopyFile(clip, Path.Combine(media, "copy.mp4"));
                // The copy reports the same checksum as the uploaded source and the 10 bytes
                // written to it.
                Assert.Equal(EmsFileInfo.CalcChecksum(source), copy.Checksum);
                Assert.Equal(10, copy.Length);
                await FileOperations.MoveFile(Path.Combine(media, "copy.mp4"), Path.Combine(media, "moved.mp4"));
                Assert.True(await FileOperations.FileExists(Path.Combine(media, "moved.mp4")));

                // The third argument changes the lookup. With false, moved.mp4 is found in group
                // 12's media as a file. With true, the same name is reported missing.
                Assert.Equal(EmsInfoType.File, (await FileOperations.FindMediaInfo(12, "moved.mp4", false, null)).InfoType);
                Assert.Equal(EmsInfoType.Missing, (await FileOperations.FindMediaInfo(12, "moved.mp4", true, null)).InfoType);
                var folderInfo = await FileOperations.GetInfo(media);
                Assert.Equal(EmsInfoType.Directory, folderInfo.InfoType);
                Assert.Equal(4, folderInfo.Length);

                using (var s = new StreamReader(await FileOperations.DownloadStream(Path.Combine(media, "moved.mp4"))))
                    Assert.Equal("0123456789", s.ReadToEnd());
                await FileOperations.DeleteFile(Path.Combine(media, "moved.mp4"));
                // After deletion GetFdo still returns an object, with its FileInfo marked Missing
                // rather than absent.
                var gone = await FileOperations.GetFdo(Path.Combine(media, "moved.mp4"));
                Assert.Equal(EmsInfoType.Missing, gone.FileInfo.InfoType);

                await FileOperations.DeleteDirectory(DisplayGroupOperations.GetWorkFolder(12));
                Assert.False(Directory.Exists(DisplayGroupOperations.GetWorkFolder(12)));
            }
        }
    }
}
