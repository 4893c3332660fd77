using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using EMSScreen;
using Newtonsoft.Json;
using Xunit;

// The player keeps its state in statics and the HTTP listener has a fixed port: one player at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Player.Tests
{
    /// <summary>
    /// Runs in the copied test assembly inside &lt;root&gt;/Player/: it starts the player the way
    /// EMSService.Main does once the licence check has passed (the licence stand-in always refuses,
    /// so tests begin behind it). Arguments after --host: -KILLTIME HHmm.
    /// </summary>
    public static class PlayerHost
    {
        [STAThread]
        public static int Main(string[] args)
        {
            int run = Array.IndexOf(args, "--run");
            if (run >= 0)   // a test's scenario run inside the root: --run <Type> <StaticMethod>, method takes string[] and returns int
                return (int)typeof(PlayerHost).Assembly.GetType(args[run + 1]).GetMethod(args[run + 2]).Invoke(null, new object[] { args });

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].ToUpper() == "-KILLTIME" && i + 1 < args.Length)
                {
                    string hhmm = args[i + 1];
                    EMSService.KillTime = new DateTime(2000, 1, 1, Convert.ToInt32(hhmm.Substring(0, 2)), Convert.ToInt32(hhmm.Substring(2, 2)), 0);
                    EMSService.KillTimeEnabled = true;
                }
            }

            // As Main: the display from player.json
            string file = Path.Combine(EMSConsts.GetBasePath(), "player.json");
            if (File.Exists(file))
                EMSService.Display = JsonConvert.DeserializeObject<DisplayInfo>(File.ReadAllText(file));

            // As Main after CheckValidLicense
            EMSService.EmsServiceObj = new EMSService();
            if (!Directory.Exists(EMSConsts.GetPluginTempPath(EMSService.PlayerID)))
                Directory.CreateDirectory(EMSConsts.GetPluginTempPath(EMSService.PlayerID));
            Application.Run(EMSService.EmsServiceObj);
            return 0;
        }
    }

    /// <summary>
    /// A temporary EMS_ROOT (Player/ with the player's files and ems_screen.xml, DB/, Media/, Playlist/,
    /// Plugin/, Audio/, Staging/) and the player started in it behind the licence.
    /// </summary>
    public sealed class PlayerRoot : IDisposable
    {
        public const string EOT = "<EMS_EOT>";

        public readonly string Root;
        public readonly string PlayerDir;
        public readonly int Port;
        public Process Host { get; private set; }
        private readonly List<Process> extraHosts = new List<Process>();
        private readonly Dictionary<Process, StringBuilder> outputs = new Dictionary<Process, StringBuilder>();

        /// <summary>What a started host wrote to stdout/stderr.</summary>
        public string Output(Process p)
        {
            StringBuilder sb;
            if (!outputs.TryGetValue(p, out sb)) return "";
            lock (sb) return sb.ToString();
        }

        /// <summary>Lays out the root; ems_screen.xml gets the port, no command server.</summary>
        public PlayerRoot(int port)
        {
            Port = port;
            Root = Path.Combine(Path.GetTempPath(), "ems-player-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            PlayerDir = Path.Combine(Root, "Player");
            Directory.CreateDirectory(PlayerDir);
            foreach (string d in new[] { "DB", "Media", "Playlist", "Plugin", "Audio", "Staging" })
                Directory.CreateDirectory(Path.Combine(Root, d));

            string bin = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string f in Directory.GetFiles(bin))
            {
                string ext = Path.GetExtension(f).ToLower();
                if (ext == ".dll" || ext == ".exe" || ext == ".config")
                    File.Copy(f, Path.Combine(PlayerDir, Path.GetFileName(f)));
            }
            WriteScreenFile();
            WriteFile("player.json", "{ \"DisplayGroupID\": 1, \"DisplayID\": 1, \"PlayerID\": 1, \"DisplayName\": \"Test\" }");
        }

        /// <summary>Full path of a file below the root, e.g. "DB/EmsPlay.xml".</summary>
        public string PathOf(string relative)
        {
            return Path.Combine(Root, relative.Replace('\\', '/'));
        }

        public void WriteFile(string relative, string text)
        {
            string path = PathOf(relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        public void WriteFile(string relative, byte[] data)
        {
            string path = PathOf(relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
        }

        /// <summary>Player/ems_screen.xml: the shipped fields, this root's port, extra values by name.</summary>
        public void WriteScreenFile(IDictionary<string, string> values = null)
        {
            var v = new Dictionary<string, string>
            {
                { "ScrName", "TestScreen" }, { "WinScrIndex", "-1" }, { "Left", "0" }, { "Top", "0" },
                { "Width", "320" }, { "Height", "240" }, { "BackColorR", "0" }, { "BackColorG", "0" }, { "BackColorB", "0" },
                { "TcpHostname", "127.0.0.1" }, { "TcpPortNo", Port.ToString() }, { "ComPort", "0" },
                { "RestartOnPublish", "false" }, { "LiveCaptureTimerDelay", "1000" }, { "QuitIfPortTaken", "true" },
                { "KillViaTakenPort", "false" }, { "AudioEndPoint", "" }, { "AudioMuted", "false" },
                { "PreloadRetainIfRepeat", "false" }, { "PreloadPostponeConstruct", "false" }, { "PreloadPostponeSize", "1" },
                { "CommandServer", "" }, { "ProjectCode", "" }
            };
            if (values != null)
                foreach (var kv in values) v[kv.Key] = kv.Value;
            var sb = new StringBuilder("<?xml version=\"1.0\" standalone=\"yes\"?>\n<EMSScreen>\n  <ScreenDescriptor>\n");
            foreach (var kv in v)
                sb.AppendFormat("    <{0}>{1}</{0}>\n", kv.Key, System.Security.SecurityElement.Escape(kv.Value));
            sb.Append("  </ScreenDescriptor>\n</EMSScreen>\n");
            WriteFile("Player/ems_screen.xml", sb.ToString());
        }

        /// <summary>Starts the player in Player/ (working directory too, as the README starts it).</summary>
        public Process StartHost(params string[] args)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(PlayerDir, Path.GetFileName(typeof(PlayerHost).Assembly.Location)) + "\" --host " + string.Join(" ", args));
            psi.WorkingDirectory = PlayerDir;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process p = Process.Start(psi);
            var output = new StringBuilder();
            outputs[p] = output;
            p.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            p.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            extraHosts.Add(p);
            return p;
        }

        /// <summary>Starts the player and waits until its TCP service greets.</summary>
        public PlayerRoot Start(params string[] args)
        {
            Host = StartHost(args);
            DateTime until = DateTime.Now.AddSeconds(60);
            while (DateTime.Now < until)
            {
                if (Host.HasExited)
                    throw new Exception("player exited at start: " + Output(Host) + Log());
                try
                {
                    using (var c = Connect(2000))
                        return this;
                }
                catch (Exception)
                {
                    Thread.Sleep(200);
                }
            }
            throw new TimeoutException("player did not listen on " + Port + ": " + Log());
        }

        public PlayerClient Connect(int timeoutMs = 10000)
        {
            return new PlayerClient(Port, timeoutMs);
        }

        /// <summary>One command on a new connection; the first reply.</summary>
        public string Command(string cmd)
        {
            using (var c = Connect())
            {
                c.Send(cmd + EOT);
                return c.ReadReply();
            }
        }

        public static bool WaitExit(Process p, int ms)
        {
            return p.WaitForExit(ms);
        }

        /// <summary>The player's log (Player/log/*.log), for failure messages.</summary>
        public string Log()
        {
            string dir = Path.Combine(PlayerDir, "log");
            if (!Directory.Exists(dir)) return "";
            var sb = new StringBuilder();
            foreach (string f in Directory.GetFiles(dir, "*.log"))
                sb.Append(File.ReadAllText(f));
            return sb.ToString();
        }

        /// <summary>Waits for a condition, polling.</summary>
        public static bool WaitFor(Func<bool> cond, int ms = 15000)
        {
            DateTime until = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < until)
            {
                try { if (cond()) return true; } catch { }
                Thread.Sleep(100);
            }
            try { return cond(); } catch { return false; }
        }

        public void Dispose()
        {
            foreach (Process p in extraHosts)
            {
                try
                {
                    if (!p.HasExited)
                    {
                        p.Kill();
                        p.WaitForExit(5000);
                    }
                }
                catch { }
            }
            try { Directory.Delete(Root, true); } catch { }
        }
    }

    /// <summary>A TCP connection to the player: the greeting read, then replies split at &lt;EMS_EOT&gt;.</summary>
    public sealed class PlayerClient : IDisposable
    {
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly StringBuilder pending = new StringBuilder();
        public readonly string Greeting;

        public PlayerClient(int port, int timeoutMs)
        {
            client = new TcpClient();
            client.Connect("127.0.0.1", port);
            stream = client.GetStream();
            stream.ReadTimeout = timeoutMs;
            Greeting = ReadReply();
        }

        public void Send(string raw)
        {
            byte[] b = Encoding.UTF8.GetBytes(raw);
            stream.Write(b, 0, b.Length);
            stream.Flush();
        }

        /// <summary>The next reply, without its framing; throws on timeout or close.</summary>
        public string ReadReply()
        {
            byte[] buf = new byte[4096];
            while (true)
            {
                string s = pending.ToString();
                int i = s.IndexOf(PlayerRoot.EOT);
                if (i >= 0)
                {
                    pending.Remove(0, i + PlayerRoot.EOT.Length);
                    return s.Substring(0, i).Trim();
                }
                int n = stream.Read(buf, 0, buf.Length);
                if (n <= 0)
                    throw new IOException("connection closed; pending: " + s);
                pending.Append(Encoding.UTF8.GetString(buf, 0, n));
            }
        }

        /// <summary>Replies up to and including one equal to <paramref name="last"/>.</summary>
        public List<string> ReadUntil(string last)
        {
            var list = new List<string>();
            string r;
            do
            {
                r = ReadReply();
                list.Add(r);
            } while (r != last);
            return list;
        }

        public void Dispose()
        {
            try { client.Close(); } catch { }
        }
    }
}
