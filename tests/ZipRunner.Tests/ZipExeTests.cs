/*
 * Tests ZipExe in-process: how its switches are parsed, how files inside an archive are read,
 * replaced and deleted by name, and how extraction flattens folders. Each test instance works in
 * its own temporary folder, which Dispose deletes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace ZipRunner.Tests
{
    public class ZipExeTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose() => Directory.Delete(dir, true);

        [Fact]
        public void ArgumentsApplyInOrderAndABadNumberGivesZero()
        {
            // Later switches win: the second -data replaces the first and -preview replaces
            // -configure. The non-numeric -y gives 0, and a one-part -scale sets only the width.
            ZipExe zip = new ZipExe(new[] { "-data=a.epc", "-x=5", "-y=five", "-scale=800", "-playerid=P1", "-configure", "-preview", "-data=b.epc", "other" });
            Assert.Equal("b.epc", zip.DATA_FILE);
            Assert.Equal(5, zip.X);
            Assert.Equal(0, zip.Y);
            // Without -width, the width defaults to the primary screen's working-area width.
            Assert.Equal(Screen.PrimaryScreen.WorkingArea.Width, zip.WIDTH);
            Assert.Equal(800, zip.PlaylistWidth);
            Assert.Equal(0, zip.PlaylistHeight);
            Assert.Equal("P1", zip.PLAYER_ID);
            Assert.Equal(ZipMode.Previewing, zip.MODE);
        }

        /// <summary>
        /// Returns true to fit the callback shape that ReadFile and WriteFile take.
        /// </summary>
        static bool Write(Stream s, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            s.Write(bytes, 0, bytes.Length);
            return true;
        }

        static string Read(ZipExe zip, string fileName)
        {
            string text = null;
            // The callback reads the entry's stream whole, and the assert requires ReadFile to
            // report success.
            Assert.True(zip.ReadFile(fileName, s => { text = new StreamReader(s).ReadToEnd(); return true; }));
            return text;
        }

        [Fact]
        public void ArchiveFilesAreFoundByNameRewrittenWholeAndDeleted()
        {
            string path = Path.Combine(dir, "a.epc");
            ZipExe zip = new ZipExe(path);
            // The archive file does not exist yet, so the lookup fails rather than throwing.
            Assert.False(zip.ReadFile("a.txt", s => true));
            zip.WriteFile("a.txt", s => Write(s, "a longer text"));
            // The shorter write proves the entry is replaced whole. Overwriting in place would
            // read back "shortger text".
            zip.WriteFile("a.txt", s => Write(s, "short"));
            Assert.Equal("short", Read(zip, "a.txt"));
            Assert.False(zip.ReadFile("b.txt", s => true));

            // Another archive handle adds an entry inside a folder, which ReadFile then finds by
            // its bare file name.
            using (ZipArchive archive = ZipFile.Open(path, ZipArchiveMode.Update))
            using (StreamWriter w = new StreamWriter(archive.CreateEntry("sub/c.txt").Open()))
                w.Write("in a folder");
            Assert.Equal("in a folder", Read(zip, "c.txt"));

            // Only the named entry is removed; the entry in the folder survives.
            zip.DeleteFile("a.txt");
            Assert.False(zip.ReadFile("a.txt", s => true));
            Assert.Equal("in a folder", Read(zip, "c.txt"));
        }

        [Fact]
        public async Task ExtractAllFlattensTheFilesAndSkipsFolderEntries()
        {
            string path = Path.Combine(dir, "b.epc");
            using (ZipArchive archive = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // A folder entry, which extraction must skip rather than turn into a file.
                archive.CreateEntry("sub/");
                using (StreamWriter w = new StreamWriter(archive.CreateEntry("sub/c.txt").Open()))
                    w.Write("in a folder");
            }
            string target = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;
            await new ZipExe(path).ExtractAll(target);
            // The nested file lands directly in the target, with no sub folder.
            Assert.Equal(new[] { Path.Combine(target, "c.txt") }, Directory.GetFiles(target));
        }
    }
}
