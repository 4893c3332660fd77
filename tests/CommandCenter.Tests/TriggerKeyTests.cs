/*
 * Saves hot keys with TriggerDataOperations.SaveHotKeys and reads them back with ReadKey. The test
 * checks the line file key.xml, and ReadKey's fallback from key.json to key.xml and then to twelve
 * default keys.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EmsCommandLib.EMS;
using JalvoZo.Models;
using Xunit;

namespace CommandCenter.Tests
{
    public class TriggerKeyTests
    {
        [Fact]
        public async Task HotKeysAreSavedAndReadBack()
        {
            using (var dir = new TempDir())
            {
                var key = new EmsTriggerData { Version = 2 };
                key.Files.Add(new EmsKeyFile { HotKey = 0x73, File = "f4.ems", VoiceName = "Alex" });
                key.Files.Add(new EmsKeyFile { HotKey = 0x70, File = "f1.ems" });
                key.Files.Add(new EmsKeyFile { HotKey = 0x41, File = "a.ems" });
                await TriggerDataOperations.SaveHotKeys(key, dir.Path);

                // key.xml: one line per function key from F1, blank lines for the keys between.
                Assert.Equal(new[] { "f1.ems", "", "", "f4.ems" }, File.ReadAllLines(dir.File("key.xml")));
                var read = await TriggerDataOperations.ReadKey(dir.Path);
                // While key.json is present, all three keys come back in saved order, and a voice
                // name that was never set reads as an empty string.
                Assert.Equal(new[] { (0x73, "f4.ems", "Alex"), (0x70, "f1.ems", ""), (0x41, "a.ems", "") }, read.Files.Select(f => (f.HotKey, f.File, f.VoiceName)));

                // Without key.json the line file is read; with neither, twelve empty keys.
                File.Delete(dir.File("key.json"));
                Assert.Equal(new[] { "f1.ems", "", "", "f4.ems" }, (await TriggerDataOperations.ReadKey(dir.Path)).Files.Select(f => f.File));
                File.Delete(dir.File("key.xml"));
                Assert.Equal(12, (await TriggerDataOperations.ReadKey(dir.Path)).Files.Count);
            }
        }
    }
}
