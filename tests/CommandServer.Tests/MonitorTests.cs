/*
 * Runs the built monitor as a separate mono process from a copy in a temp folder and checks that
 * content placed in the fixture's pull folder reaches the monitor's staging folder. StartMonitor
 * copies the binaries and rewrites the shipped config, so that all paths point into this test's
 * folder and pulls go over HTTP to the shared command-server fixture. Dispose finds this test's
 * monitor processes through /proc, kills them and then removes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace CommandServer.Tests
{
    /// <summary>The monitor program (run/Monitor/bin/DalteZo.exe, copied to a temp folder) against the started stand-in.</summary>
    [Collection("server")]
    public class MonitorTests : IDisposable
    {
        const int PlayerID = 1001;
        readonly ServerFixture server;
        /// <summary>
        /// Each test instance gets its own folder, and MonitorsRunning matches process command
        /// lines against this path to find its monitors.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "cstest-mon-" + Guid.NewGuid().ToString("N"));
        Process monitor;

        public MonitorTests(ServerFixture server) => this.server = server;

        /// <summary>Starts a copy of the built monitor with its shipped settings pointed at the stand-in (pull in HTTP mode).</summary>
        void StartMonitor()
        {
            // Walks up from the test output folder until one of its ancestors contains
            // run/Monitor/bin, which holds the built monitor.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "run", "Monitor", "bin"))) dir = dir.Parent;
            var bin = Path.Combine(root, "Monitor", "bin");
            Directory.CreateDirectory(bin);
            foreach (var f in Directory.GetFiles(Path.Combine(dir.FullName, "run", "Monitor", "bin")))
                File.Copy(f, Path.Combine(bin, Path.GetFileName(f)));
            // PlayerFile below names this file, which holds the player number 1001.
            File.WriteAllText(Path.Combine(bin, "Player.txt"), PlayerID.ToString());
            var config = XDocument.Load(Path.Combine(bin, "DalteZo.local.config"));
            // Each name must already exist as an element under the config root, because Element
            // returns null for a missing one.
            void Set(string name, object value) => config.Root.Element(name).Value = value.ToString();
            // every path into this test's folder (no player there: the monitor's start of it fails and it carries on)
            Set("Executable", Path.Combine(root, "Player", "EmsScreen.exe"));
            Set("PlayerFile", Path.Combine(bin, "Player.txt"));
            Set("StagingFolder", Path.Combine(root, "Staging"));
            Set("LiveFolder", root);
            Set("TempPath", Path.Combine(root, "Temp"));
            Set("PreviewFile", Path.Combine(root, "preview.jpg"));
            Set("FtpMode", "Http");
            // Pulls go to the fixture's port 17401 as user monitor, which matches the pull/monitor
            // data folder the test fills.
            Set("PullPort", ServerFixture.Port);
            Set("PullUser", "monitor");
            Set("AutoUpdate", "false");
            Set("RefreshInterval", 1000);
            Set("CommandPort", 17499); // no player listens there
            Set("PingUrl", server.Url + "Ping.ashx?PlayerID={0}&Memory={1}&Time={2}");
            config.Save(Path.Combine(bin, "DalteZo.local.config"));

            // MONO_IOMAP=all lets mono resolve paths that differ in case or use backslashes.
            var info = new ProcessStartInfo("mono", $"\"{Path.Combine(bin, "DalteZo.exe")}\"") { WorkingDirectory = bin, UseShellExecute = false };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            monitor = Process.Start(info);
        }

        static void WaitFor(Func<bool> condition, int seconds = 30)
        {
            // Polls the condition every 200 ms and fails the test once the deadline has passed.
            for (var end = DateTime.Now.AddSeconds(seconds); !condition(); Thread.Sleep(200))
                Assert.True(DateTime.Now < end, "timed out");
        }

        public void Dispose()
        {
            foreach (var id in MonitorsRunning()) try { var p = Process.GetProcessById(id); p.Kill(); p.WaitForExit(5000); } catch { }
            // a monitor on its way out may still write its log: delete until the folder stays gone
            for (int i = 0; i < 5 && Directory.Exists(root); i++)
            {
                try { Directory.Delete(root, true); } catch { }
                Thread.Sleep(1000);
            }
        }

        /// <summary>Monitor processes running from this test's folder.</summary>
        int[] MonitorsRunning() => Directory.GetDirectories("/proc").Select(d => Path.GetFileName(d)).Where(d => d.All(char.IsDigit))
            .Where(d => { try { return File.ReadAllText($"/proc/{d}/cmdline").Contains(root); } catch { return false; } })
            .Select(int.Parse).ToArray();

        [Fact]
        public void MonitorPullsContentOverHttp()
        {
            var pull = server.DataFile("pull", "monitor");
            Directory.CreateDirectory(Path.Combine(pull, "Media"));
            File.WriteAllText(Path.Combine(pull, "Media", "news.txt"), "fresh news");
            var index = "#FILE\r\nFile=Media/news.txt\r\nSize=10\r\nTime=2026-01-01 00:00:00\r\n#END\r\n";
            File.WriteAllText(Path.Combine(pull, "index.txt"), index);
            StartMonitor();

            var completed = Path.Combine(pull, "000-001-001.txt_completed");
            // The completed index is named 000-001-001, which is PlayerID 1001 written as nine
            // digits in three groups, just as 1002003 gives 001-002-003 in the monitor job tests.
            // Waiting for the full content keeps a partial upload from passing.
            WaitFor(() => File.Exists(completed) && File.ReadAllText(completed) == index);
            // Size=10 in the index matches the ten bytes of fresh news, and the file keeps its
            // Media path under Staging.
            Assert.Equal("fresh news", File.ReadAllText(Path.Combine(root, "Staging", "Media", "news.txt")));
            Assert.True(File.Exists(Path.Combine(root, "Staging", "REQUIRE_PUBLISH.txt")));
        }
    }
}
