/*
 * Runs the player as a separate mono process in a temp root (PlayerRun), connected to the shared
 * command-server fixture, and checks three paths through the server. These are a command sent with
 * PublishOperations.SendViaWeb, audio queued over HTTP and then played, and tracking logs uploaded
 * gzip-compressed. xUnit builds a new instance for each test, so each test has its own player.
 * Dispose kills that player and clears the library's static command server address.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using EmsCommandCenter;
using Xunit;

namespace CommandServer.Tests
{
    /// <summary>The player (behind the licence, in a temp root) connected to the started stand-in.</summary>
    [Collection("server")]
    public class PlayerTests : IDisposable
    {
        readonly ServerFixture server;
        readonly PlayerRun player;

        public PlayerTests(ServerFixture server)
        {
            this.server = server;
            player = new PlayerRun(server);
        }

        public void Dispose()
        {
            GlobalSettings.CommandServerAddress = null;
            player.Dispose();
        }

        static void WaitFor(Func<bool> condition, int seconds = 60)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); !condition(); Thread.Sleep(200))
                Assert.True(DateTime.Now < end, "timed out");
        }

        [Fact]
        public async Task CommandSentThroughTheLibraryReachesThePlayer()
        {
            player.Start();
            Logger.LogFolder = Path.Combine(player.Root, "cc-log");
            // The API address is the fixture URL plus api, the same form that LoadSettings
            // produces from a saved address.
            GlobalSettings.CommandServerAddress = server.Url + "api";
            var display = new EmsDisplay { DisplayID = PlayerRun.DisplayID };

            // Until the player has joined the hub the server answers NOT CONNECTED and SendViaWeb gives false.
            var end = DateTime.Now.AddSeconds(60);
            while (!await PublishOperations.SendViaWeb(display, "QUIT"))
            {
                Assert.True(DateTime.Now < end, "player never joined the hub");
                await Task.Delay(500);
            }
            // QUIT must make the player process exit on its own within 30 seconds.
            Assert.True(player.WaitForExit(30000));
        }

        [Fact]
        public void PlayerPlaysQueuedAudioAndDequeuesIt()
        {
            player.Start();
            // 0.1 s of 8 kHz 8-bit mono silence
            var wav = new MemoryStream();
            var w = new BinaryWriter(wav);
            // Builds a 44-byte WAV header. The RIFF size is 36 plus the 800 data bytes, followed
            // by a 16-byte PCM format chunk: one channel, 8000 samples and 8000 bytes a second,
            // 1-byte blocks of 8 bits. At 8000 bytes a second, 800 bytes last 0.1 s.
            w.Write("RIFF".ToCharArray()); w.Write(36 + 800); w.Write("WAVEfmt ".ToCharArray()); w.Write(16);
            w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
            w.Write("data".ToCharArray()); w.Write(800); w.Write(new byte[800]);
            using (var wc = new WebClient())
            {
                var queued = new string[2];
                for (int i = 0; i < queued.Length; i++)
                {
                    // The server answers with the queued item's id as ASCII text, and that id
                    // names the .wav file under audio/<DisplayID> in the server's data folder.
                    var id = wc.UploadData(server.Url + "api/signage/audio?DisplayID=" + PlayerRun.DisplayID, wav.ToArray());
                    queued[i] = server.DataFile("audio", PlayerRun.DisplayID.ToString(), System.Text.Encoding.ASCII.GetString(id) + ".wav");
                    Assert.True(File.Exists(queued[i]));
                }

                // Asks the server to play until it answers OK; the next wait then needs both
                // queued files gone from the data folder.
                WaitFor(() => wc.UploadString(server.Url + "api/signage/play?DisplayID=" + PlayerRun.DisplayID, "") == "OK");
                WaitFor(() => !File.Exists(queued[0]) && !File.Exists(queued[1]));
            }
            var played = Directory.GetFiles(player.PlayerDir, "*.wav");
            Assert.Equal(2, played.Length);
            // Each played copy in the player folder must equal the uploaded WAV byte for byte.
            Assert.All(played, f => Assert.Equal(wav.ToArray(), File.ReadAllBytes(f)));
        }

        [Fact]
        public void PlayerUploadsItsCompressedLogs()
        {
            // The log file is written before Start, so it is already there when the player starts.
            Directory.CreateDirectory(Path.Combine(player.PlayerDir, "track"));
            File.WriteAllText(Path.Combine(player.PlayerDir, "track", "track_20260101.log"), "an old day's tracking");
            player.Start();

            var uploaded = server.DataFile("logs", PlayerRun.DisplayID.ToString(), "track_20260101.log.gz");
            string Read()
            {
                // Returns null while the upload is missing or cannot yet be decompressed whole, so
                // the wait keeps polling.
                try { using (var gz = new GZipStream(File.OpenRead(uploaded), CompressionMode.Decompress)) return new StreamReader(gz).ReadToEnd(); }
                catch (Exception) { return null; } // not there yet, or still being written
            }
            WaitFor(() => Read() == "an old day's tracking");
            // After the upload the player must delete its local copy.
            WaitFor(() => !File.Exists(Path.Combine(player.PlayerDir, "track", "track_20260101.log")));
        }
    }
}
