/*
 * Provides the out-of-process fixtures for the monitor tests. MonitorRig lays out a temporary run
 * folder, copies the built monitor into it, writes its settings file and launches it under mono.
 * PlayerPeer speaks the player's framed TCP text on loopback, and FtpServer runs pyftpdlib over a
 * temporary folder. A test builds a rig and adjusts Settings before calling Start, which
 * serializes them before launching, so later changes do not reach the monitor. Log gathers the
 * monitor's output and log folder for assert messages, WaitFor is the shared polling helper, and
 * test parallelization is off for the assembly so fixtures binding ports and sharing settings
 * never overlap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using DalteZo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Monitor.Tests
{
    /// <summary>
    /// A run folder in /tmp laid out as the monitor expects (Monitor/bin, Player, Staging), with a
    /// copy of the built monitor in Monitor/bin, started with mono as the README starts it.
    /// Dispose ends every process whose command line names this folder (monitor copies, fake player).
    /// </summary>
    sealed class MonitorRig : IDisposable
    {
        /// <summary>
        /// A fresh GUID keeps each rig's folder unique. OwnProcesses relies on this path appearing
        /// in a process command line to find what the rig started.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "monitor-test-" + Guid.NewGuid().ToString("N"));
        public string Bin => Path.Combine(Root, "Monitor", "bin");
        public string PlayerDir => Path.Combine(Root, "Player");
        public string Staging => Path.Combine(Root, "Staging");
        public string PlayerScript => Path.Combine(PlayerDir, "player.sh");
        public string StartedFile => Path.Combine(PlayerDir, "started.txt");
        /// <summary>
        /// Filled from the process-wide settings and then overridden in the constructor; Start
        /// writes it out as the monitor's settings file.
        /// </summary>
        public readonly LocalSettings Settings = new LocalSettings();
        public Process Monitor;
        /// <summary>
        /// Appended to from the output and error callbacks on other threads, so every access takes
        /// a lock on it.
        /// </summary>
        readonly StringBuilder output = new StringBuilder();

        /// <summary>The build output of the monitor (DalteZo.exe with its libraries).</summary>
        public static string BuiltBin => AppDomain.CurrentDomain.BaseDirectory;

        public MonitorRig()
        {
            Directory.CreateDirectory(Bin);
            Directory.CreateDirectory(PlayerDir);
            // Only files named from DalteZo.exe and library assemblies are copied; test-runner and
            // test assemblies are left out.
            foreach (string f in Directory.GetFiles(BuiltBin))
            {
                string n = Path.GetFileName(f);
                if (n.StartsWith("DalteZo.exe") || (n.EndsWith(".dll") && !n.StartsWith("xunit") && !n.StartsWith("Microsoft.TestPlatform") && !n.StartsWith("Monitor.Tests")))
                    File.Copy(f, Path.Combine(Bin, n));
            }
            // Settings.PlayerFile points at this file below.
            File.WriteAllText(Path.Combine(Bin, "Player.txt"), "1002003");
            // Stand-in for the player's executable: records its pid and arguments, then stays up.
            File.WriteAllText(PlayerScript, "#!/bin/sh\necho \"$$ $*\" >> \"" + StartedFile + "\"\nexec sleep 60\n");
            // The script must be executable before the monitor can launch it as
            // Settings.Executable, and WaitForExit ensures this before the constructor returns.
            Process.Start("chmod", "+x \"" + PlayerScript + "\"").WaitForExit();

            Settings.CopyFromSettings();
            Settings.X = 0; Settings.Y = 0; Settings.ScreenIndex = 0; Settings.Gravity = "SE";
            Settings.DisplayMode = "NORMAL"; Settings.ShowIcon = true; Settings.Parameters = "";
            Settings.CommandServer = "127.0.0.1"; Settings.CommandTimeout = 2000;
            Settings.RefreshInterval = 500; Settings.RestartCoolOff = 0;
            Settings.Executable = PlayerScript; Settings.PlayerFile = Path.Combine(Bin, "Player.txt");
            Settings.StagingFolder = Staging; Settings.LiveFolder = Root; Settings.TempPath = Path.Combine(Root, "Temp");
            Settings.PingUrl = "http://127.0.0.1:17198/Ping.ashx?PlayerID={0}&Memory={1}&Time={2}";
            // Pull, auto-update, auto-restart and preview are switched off and the cool-off set to
            // 0, so the monitor only does what a test enables.
            Settings.EnablePull = false; Settings.AutoUpdate = false; Settings.AutoRestartPlayer = false;
            Settings.PreviewInterval = 0; Settings.DisablePreview = true;
            Settings.FtpMode = FtpModeType.Ftp; Settings.PerDisplay = false; Settings.PullFolder = "";
            Settings.PullServer = "127.0.0.1"; Settings.PullUser = "anonymous"; Settings.PullPassword = "";
            Settings.PullInterval = 1000; Settings.FtpCertHash = ""; Settings.ClickToClose = false;
            Settings.PingList = new System.Collections.Specialized.StringCollection();
        }

        public void Start()
        {
            // The file is written in Bin, the monitor's own folder, as an XmlSerializer document
            // of the rig's LocalSettings.
            using (var w = new StreamWriter(Path.Combine(Bin, LocalSettingsManager.LocalSettingsFile)))
                new XmlSerializer(typeof(LocalSettings)).Serialize(w, Settings);
            // The executable path is quoted so a folder name with spaces still passes as one
            // argument, and the working directory is the run folder.
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "DalteZo.exe") + "\"")
            {
                UseShellExecute = false,
                WorkingDirectory = Root,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // MONO_IOMAP=all lets mono resolve paths case-insensitively and with backslash
            // separators.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            Monitor = Process.Start(info);
            // Handlers are attached before BeginOutputReadLine/BeginErrorReadLine so no line is
            // missed. The null Data at end of stream appends an empty line.
            Monitor.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            Monitor.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            Monitor.BeginOutputReadLine();
            Monitor.BeginErrorReadLine();
        }

        /// <summary>
        /// Empty until the script has run once; each line is one player launch.
        /// </summary>
        public string[] PlayerStarts => File.Exists(StartedFile) ? File.ReadAllLines(StartedFile) : new string[0];

        /// <summary>Process ids whose command line names this run folder, this test process excluded.</summary>
        public List<int> OwnProcesses()
        {
            var ids = new List<int>();
            int self = Process.GetCurrentProcess().Id;
            // Scanning /proc ties this to Linux. Entries whose name is not a number are not
            // processes and are skipped, as is this process.
            foreach (string d in Directory.GetDirectories("/proc"))
            {
                if (!int.TryParse(Path.GetFileName(d), out int pid) || pid == self) continue;
                try
                {
                    // cmdline holds NUL-separated arguments and Contains matches Root anywhere in
                    // them. A process that exits mid-scan or cannot be read throws, and the catch
                    // ignores it.
                    if (File.ReadAllText(Path.Combine(d, "cmdline")).Contains(Root)) ids.Add(pid);
                }
                catch { }
            }
            return ids;
        }

        public string Log(string folder = null)
        {
            // Defaults to the log folder under Bin. Each file's text is joined, then the captured
            // process output is appended under the lock.
            string dir = Path.Combine(folder ?? Bin, "log");
            string log = Directory.Exists(dir) ? string.Join("\n", Directory.GetFiles(dir).Select(f => File.ReadAllText(f))) : "";
            lock (output) return log + "\n" + output;
        }

        public void Dispose()
        {
            // Player pids come from started.txt as well as /proc, because the sleep the script
            // execs into no longer has Root in its command line.
            var ids = OwnProcesses();
            foreach (string line in PlayerStarts)
                if (int.TryParse(line.Split(' ')[0], out int pid)) ids.Add(pid);
            foreach (int pid in ids)
            {
                // A failed kill, such as for a process already gone, is ignored so cleanup goes
                // on. The folder delete is best-effort too.
                try { Process.GetProcessById(pid).Kill(); } catch { }
            }
            try { Directory.Delete(Root, true); } catch { }
        }

        /// <summary>Polls until the condition holds; false after the timeout.</summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            // An exception from the condition counts as false. After the deadline the condition is
            // tried once more outside the try, so a late success still returns true and an
            // exception then propagates.
            var end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                try { if (condition()) return true; } catch { }
                Thread.Sleep(200);
            }
            return condition();
        }
    }

    /// <summary>
    /// Loopback peer with the player's TCP framing: a greeting on connect, every reply as
    /// "\r\n" + text + "&lt;EMS_EOT&gt;\r\n"; commands arrive between &lt;EMS_EOT&gt; marks. Answers
    /// PING with PONG and PLAYLIST with its play list; KEYUP and QUIT get no answer.
    /// </summary>
    sealed class PlayerPeer : IDisposable
    {
        const string EOT = "<EMS_EOT>";
        readonly TcpListener listener;
        readonly List<string> received = new List<string>();
        /// <summary>
        /// The reply to any command starting with PLAYLIST; a test may replace it before the
        /// monitor asks.
        /// </summary>
        public string Playlist = "File=Media/a.jpg\r\nDelay=10\r\n#END";

        public PlayerPeer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            // Accept runs on a background thread so it cannot keep the test process alive; each
            // client gets its own Serve thread.
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public string[] Received { get { lock (received) return received.ToArray(); } }

        void Accept()
        {
            try
            {
                // The loop ends when Stop in Dispose makes AcceptTcpClient throw, and the catch
                // swallows that.
                while (true)
                {
                    TcpClient c = listener.AcceptTcpClient();
                    new Thread(() => Serve(c)) { IsBackground = true }.Start();
                }
            }
            catch { }
        }

        static void Reply(NetworkStream ns, string msg)
        {
            // For example, Reply(ns, "PONG") sends "\r\nPONG<EMS_EOT>\r\n".
            byte[] b = Encoding.UTF8.GetBytes("\r\n" + msg + EOT + "\r\n");
            ns.Write(b, 0, b.Length);
        }

        void Serve(TcpClient c)
        {
            try
            {
                using (c)
                using (NetworkStream ns = c.GetStream())
                {
                    // The greeting goes out on connect, before any command is read.
                    Reply(ns, "Test player 3.58\r\n");
                    string pending = "";
                    byte[] buf = new byte[1024];
                    int n;
                    while ((n = ns.Read(buf, 0, buf.Length)) > 0)
                    {
                        // A read can split or merge commands, so text builds up in pending and is
                        // cut at each EOT, and a tail without EOT waits for the next read. For
                        // example, "PING<EMS_EOT>KEY" yields PING and leaves "KEY".
                        pending += Encoding.UTF8.GetString(buf, 0, n);
                        int i;
                        while ((i = pending.IndexOf(EOT)) >= 0)
                        {
                            string msg = pending.Substring(0, i).Trim();
                            pending = pending.Substring(i + EOT.Length);
                            // Trim drops the CRLF around each command. Empty pieces, such as the
                            // text before a leading EOT, are not recorded.
                            if (msg.Length == 0) continue;
                            lock (received) received.Add(msg);
                            // Matching is case-insensitive. Commands not listed, such as KEYUP or
                            // QUIT, are recorded but get no reply.
                            string up = msg.ToUpper();
                            if (up == "PING") Reply(ns, "PONG");
                            else if (up.StartsWith("PLAYLIST")) Reply(ns, Playlist);
                            else if (up == "PUBLISH_QUIT") Reply(ns, "Received PUBLISH signal.");
                            else if (up.StartsWith("PREVIEW")) Reply(ns, "PREVIEW is generated NOW.");
                        }
                    }
                }
            }
            catch { }
        }

        public void Dispose()
        {
            // Stopping the listener ends Accept; connections already accepted keep their Serve
            // threads until the client closes.
            listener.Stop();
        }
    }

    /// <summary>Debian's pyftpdlib serving a folder on loopback, with its own passive port range.</summary>
    sealed class FtpServer : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "monitor-ftp-" + Guid.NewGuid().ToString("N"));
        readonly Process server;

        public FtpServer(int port, string passiveRange, string user = null, string password = null)
        {
            Directory.CreateDirectory(Folder);
            string python = File.Exists("/usr/bin/python3") ? "/usr/bin/python3" : "python3";
            // -r sets the passive port range, -w allows writes and -d names the served folder.
            string args = string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -r {1} -w -d \"{2}\"", port, passiveRange, Folder);
            if (user != null) args += string.Format(" -u {0} -P {1}", user, password);
            server = Process.Start(new ProcessStartInfo(python, args) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            // Empty handlers plus the Begin…ReadLine calls keep both redirected pipes drained, so
            // the server does not block on a full pipe.
            server.OutputDataReceived += (s, e) => { };
            server.ErrorDataReceived += (s, e) => { };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            // Waits up to 15 seconds for the control port to accept a TCP connection. A refused
            // connect throws, which WaitFor treats as not ready yet.
            Assert.True(MonitorRig.WaitFor(() => { using (var t = new TcpClient()) { t.Connect(IPAddress.Loopback, port); return true; } }, 15), "FTP server did not start");
        }

        public string Put(string file, string content)
        {
            // file may include subfolders, which are created first; the full path written is
            // returned.
            string p = Path.Combine(Folder, file);
            Directory.CreateDirectory(Path.GetDirectoryName(p));
            File.WriteAllText(p, content);
            return p;
        }

        public string Read(string file) => File.ReadAllText(Path.Combine(Folder, file));

        public void Dispose()
        {
            // Both steps are best-effort, so a server that already exited does not stop the folder
            // delete.
            try { server.Kill(); } catch { }
            try { Directory.Delete(Folder, true); } catch { }
        }
    }
}
