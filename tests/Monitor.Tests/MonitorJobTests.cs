using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using EmsCommandCenter;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>The monitor's jobs, each run through DalteZo.exe started with mono as the README starts it.</summary>
    public class MonitorJobTests
    {
        [Fact]
        public void Watchdog_StartsPlayer_PingsIt_UploadsPlaylist_AndRestartsItWhenItStopsAnswering()
        {
            using (var rig = new MonitorRig())
            using (var ftp = new FtpServer(17101, "17110-17119"))
            {
                // Stands in for the player on 17100, the command port set below, and records each
                // message it receives.
                var peer = new PlayerPeer(17100);
                rig.Settings.CommandPort = 17100;
                rig.Settings.PullPort = 17101;
                rig.Settings.AutoRestartPlayer = true;
                // A preview every round: the player's last screenshot is uploaded, then a new one asked for.
                rig.Settings.PreviewInterval = 500;
                rig.Settings.DisablePreview = false;
                // The monitor uploads this file's content, jpeg, as the preview, and the wait
                // below expects it under the name 1002003.jpg.
                rig.Settings.PreviewFile = Path.Combine(rig.Root, "preview.jpg");
                File.WriteAllText(rig.Settings.PreviewFile, "jpeg");
                rig.Settings.PreviewServer = "127.0.0.1";
                rig.Settings.PreviewPort = 17101;
                rig.Settings.PreviewUser = "anonymous";
                rig.Settings.PreviewPassword = "";
                rig.Start();

                Assert.True(MonitorRig.WaitFor(() => rig.PlayerStarts.Length == 1), "player not started\n" + rig.Log());
                // The player is started with the rig's player number, 1002003.
                Assert.Contains("-playerid=1002003", rig.PlayerStarts[0]);
                // A ping round sends PLAYLIST to the player and uploads
                // 001-002-003.txt_completed2, whose name is the player number 1002003 split into
                // three groups of three digits.
                Assert.True(MonitorRig.WaitFor(() => peer.Received.Contains("PLAYLIST") && ftp.Read("001-002-003.txt_completed2").Contains("File=Media/a.jpg")), "no ping round\n" + rig.Log());
                Assert.Equal("PING", peer.Received[0]);
                Assert.True(MonitorRig.WaitFor(() => peer.Received.Contains("PREVIEW NOW") && ftp.Read("1002003.jpg") == "jpeg", 10), "no preview\n" + rig.Log());
                // As long as the peer keeps answering, the player must not be restarted.
                Assert.Single(rig.PlayerStarts);

                // The player stops answering: the monitor ends it and starts it again.
                peer.Dispose();
                Assert.True(MonitorRig.WaitFor(() => rig.PlayerStarts.Length >= 2), "player not restarted\n" + rig.Log());
                // Each PlayerStarts entry begins with the process id, followed by a space.
                int firstPid = int.Parse(rig.PlayerStarts[0].Split(' ')[0]);
                // The hung player must be ended, not just replaced, so its /proc entry has to
                // vanish.
                Assert.True(MonitorRig.WaitFor(() => !Directory.Exists("/proc/" + firstPid), 10), "hung player left running");
            }
        }

        [Fact]
        public void Pull_DownloadsChangedFiles_JoinsSegments_AsksPlayerToPublish_AndUploadsCompletedIndex()
        {
            using (var rig = new MonitorRig())
            using (var ftp = new FtpServer(17103, "17120-17129", "staging1", "pullsecret"))
            {
                var peer = new PlayerPeer(17102);
                // Files the player already has: one the same as on the server, one changed there.
                Directory.CreateDirectory(Path.Combine(rig.Root, "Media"));
                File.WriteAllText(Path.Combine(rig.Root, "Media", "same.txt"), "same");
                File.WriteAllText(Path.Combine(rig.Root, "Media", "changed.txt"), "old");
                // On the server, same.txt keeps its content, changed.txt differs, new.txt is new,
                // and big.bin is split into two numbered segments plus a _final part.
                ftp.Put("Media/same.txt", "same");
                ftp.Put("Media/changed.txt", "changed");
                ftp.Put("Media/new.txt", "new file");
                ftp.Put("Media/big.bin.001_segment", "AAA");
                ftp.Put("Media/big.bin.002_segment", "BBB");
                ftp.Put("Media/big.bin_final", "CC");
                // The index lists only paths and sizes: same.txt matches the local 4 bytes, while
                // changed.txt's 7 differs from the 3 bytes of the local old.
                string index =
                    "File=Media/same.txt\r\nSize=4\r\n#END\r\n" +
                    "File=Media/changed.txt\r\nSize=7\r\n#END\r\n" +
                    "File=Media/new.txt\r\nSize=8\r\n#END\r\n" +
                    "File=Media/big.bin.001_segment\r\nSize=3\r\n#END\r\n" +
                    "File=Media/big.bin.002_segment\r\nSize=3\r\n#END\r\n" +
                    "File=Media/big.bin_final\r\nSize=2\r\n#END\r\n";
                ftp.Put("index.txt", index);

                rig.Settings.CommandPort = 17102;
                rig.Settings.EnablePull = true;
                rig.Settings.PullPort = 17103;
                rig.Settings.PullUser = "staging1";
                // Stored as the command center stores passwords (DPAPI).
                rig.Settings.PullPassword = EmsAppData.Encrypt("pullsecret");
                rig.Settings.PullInterval = 60000;
                rig.Start();

                // The pull ends with the monitor uploading the index it applied, as
                // 001-002-003.txt_completed.
                Assert.True(MonitorRig.WaitFor(() => ftp.Read("001-002-003.txt_completed").Trim() == index.Trim()), "pull did not complete\n" + rig.Log());
                string media = Path.Combine(rig.Staging, "Media");
                Assert.Equal("new file", File.ReadAllText(Path.Combine(media, "new.txt")));
                Assert.Equal("changed", File.ReadAllText(Path.Combine(media, "changed.txt")));
                Assert.False(File.Exists(Path.Combine(media, "same.txt")));
                // The segments are joined in number order with the _final part last: AAA + BBB +
                // CC.
                Assert.Equal("AAABBBCC", File.ReadAllText(Path.Combine(media, "big.bin")));
                Assert.Equal("DO", File.ReadAllText(Path.Combine(rig.Staging, "REQUIRE_PUBLISH.txt")));
                Assert.True(MonitorRig.WaitFor(() => peer.Received.Contains("PUBLISH_QUIT"), 10), "PUBLISH_QUIT not sent");
                // The replaced live file is kept, with its old content, in a bak-* folder under
                // the live Media folder.
                Assert.Contains(Directory.GetDirectories(Path.Combine(rig.Root, "Media"), "bak-*"), d => File.ReadAllText(Path.Combine(d, "changed.txt")) == "old");
                peer.Dispose();
            }
        }

        [Fact]
        public void StatusReport_SendsPlayerStatus_AndObeysRestartAndExit()
        {
            using (var rig = new MonitorRig())
            using (var http = new HttpListener())
            {
                http.Prefixes.Add("http://127.0.0.1:17104/");
                http.Start();
                // The monitor fills the placeholders with the player number, memory and time.
                rig.Settings.PingUrl = "http://127.0.0.1:17104/Ping.ashx?PlayerID={0}&Memory={1}&Time={2}";
                // The player executable does not exist, so no player runs while the monitor
                // reports.
                rig.Settings.Executable = Path.Combine(rig.PlayerDir, "missing.exe");
                rig.Start();

                // OK, then RESTART, then EXIT to whoever reports after that.
                string[] replies = { "OK", "RESTART" };
                var queries = new System.Collections.Generic.List<string>();
                bool firstGoneBeforeLast = false;
                var end = DateTime.Now.AddSeconds(40);
                var ctxTask = http.GetContextAsync();
                // Serves requests until 40 s have passed or none of the rig's processes is left.
                // The 1 s wait lets both conditions be checked again while no request arrives.
                while (DateTime.Now < end && rig.OwnProcesses().Count > 0)
                {
                    if (!ctxTask.Wait(1000)) continue;
                    var ctx = ctxTask.Result;
                    // Asking for the next request before answering this one leaves a pending
                    // request open for a monitor started by RESTART.
                    ctxTask = http.GetContextAsync();
                    queries.Add(ctx.Request.Url.Query);
                    // A third report that arrives after the first monitor has exited can only come
                    // from a monitor that the RESTART reply started.
                    if (queries.Count > 2 && rig.Monitor.HasExited) firstGoneBeforeLast = true;
                    // The first reply is OK, the second RESTART, and every later one EXIT.
                    string reply = queries.Count <= replies.Length ? replies[queries.Count - 1] : "EXIT";
                    byte[] b = Encoding.UTF8.GetBytes(reply);
                    ctx.Response.OutputStream.Write(b, 0, b.Length);
                    ctx.Response.Close();
                }

                Assert.True(queries.Count >= 3, "status reports: " + queries.Count + "\n" + rig.Log());
                // The first report carries the player number and zeros for memory and time, since
                // no player is running.
                Assert.StartsWith("?PlayerID=1002003&Memory=0&Time=0&MonitorVersion=3100&PlayerVersion=", queries[0]);
                Assert.True(firstGoneBeforeLast, "RESTART did not start a new monitor");
                Assert.True(MonitorRig.WaitFor(() => rig.OwnProcesses().Count == 0, 15), "EXIT did not end the monitor");
            }
        }

        [Fact]
        public void AutoUpdate_DownloadsPlayerFiles_QuitsPlayer_CopiesThem_AndDeploysNewMonitor()
        {
            using (var rig = new MonitorRig())
            using (var ftp = new FtpServer(17106, "17130-17139"))
            {
                var peer = new PlayerPeer(17105);
                // The update: a player file and a new monitor (with the library its start needs).
                ftp.Put("Player/EmsScreen.exe", "new player");
                ftp.Put("Player/Monitor/deployed.txt", "new monitor");
                Directory.CreateDirectory(Path.Combine(ftp.Folder, "Player", "Monitor"));
                // These are copied from the build rather than written by Put, so they are real
                // binaries that the deployed monitor can run.
                foreach (string f in new[] { "DalteZo.exe", "EmsCommandCenter.dll" })
                    File.Copy(Path.Combine(MonitorRig.BuiltBin, f), Path.Combine(ftp.Folder, "Player", "Monitor", f));
                var list = new StringBuilder();
                // The update list gives each file's path below Player and its true size, read from
                // the FTP folder.
                foreach (string f in new[] { "EmsScreen.exe", "Monitor/deployed.txt", "Monitor/DalteZo.exe", "Monitor/EmsCommandCenter.dll" })
                    list.AppendFormat("File={0}\r\nSize={1}\r\n#END\r\n", f, new FileInfo(Path.Combine(ftp.Folder, "Player", f)).Length);
                ftp.Put("EmsScreen.txt", list.ToString());

                rig.Settings.CommandPort = 17105;
                rig.Settings.AutoUpdate = true;
                rig.Settings.PullPort = 17106;
                rig.Settings.PullInterval = 60000;
                rig.Start();

                // The new monitor's files land in the running monitor's own bin folder; on failure
                // the logs of both the rig and the Player/Monitor folder are shown.
                Assert.True(MonitorRig.WaitFor(() => File.ReadAllText(Path.Combine(rig.Bin, "deployed.txt")) == "new monitor", 40), "monitor not deployed\n" + rig.Log() + rig.Log(Path.Combine(rig.PlayerDir, "Monitor")));
                // The player was told to QUIT, and its executable was replaced with the downloaded
                // one.
                Assert.Contains("QUIT", peer.Received);
                Assert.Equal("new player", File.ReadAllText(Path.Combine(rig.PlayerDir, "EmsScreen.exe")));
                // The old monitor process must end once it has deployed the new one.
                Assert.True(rig.Monitor.WaitForExit(10000), "old monitor still running");
                // The deployed monitor starts again from its own folder.
                Assert.True(MonitorRig.WaitFor(() => rig.Log().Split('\n').Count(l => l.Contains("[STARTUP] AutoRestartPlayer")) >= 2), "monitor not started again\n" + rig.Log());
                peer.Dispose();
            }
        }
    }
}
