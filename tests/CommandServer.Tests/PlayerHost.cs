using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using EMSScreen;
using Newtonsoft.Json;

namespace CommandServer.Tests
{
    /// <summary>
    /// Runs in the copied test assembly inside &lt;root&gt;/Player/: starts the player the way EMSService.Main does
    /// once the licence check has passed (the licence stand-in always refuses, so tests begin behind it).
    /// </summary>
    public static class PlayerHost
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // As Main: the display from player.json
            EMSService.Display = JsonConvert.DeserializeObject<DisplayInfo>(File.ReadAllText(Path.Combine(EMSConsts.GetBasePath(), "player.json")));
            // As Main after CheckValidLicense
            EMSService.EmsServiceObj = new EMSService();
            // The player's HTTP listener port is fixed in code (8027, the shipped port): move it into this project's range.
            typeof(EMSService).GetField("httpPrefix", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(EMSService.EmsServiceObj, args[0]);
            Directory.CreateDirectory(EMSConsts.GetPluginTempPath(EMSService.PlayerID));
            Application.Run(EMSService.EmsServiceObj);
            return 0;
        }
    }

    /// <summary>A temporary EMS_ROOT with the player (this test assembly as its host) pointed at the stand-in.</summary>
    public sealed class PlayerRun : IDisposable
    {
        public const int DisplayID = 7;
        public readonly string Root = Path.Combine(Path.GetTempPath(), "cstest-player-" + Guid.NewGuid().ToString("N"));
        public string PlayerDir => Path.Combine(Root, "Player");
        Process host;

        public PlayerRun(ServerFixture server)
        {
            foreach (var d in new[] { "Player", "DB", "Media", "Playlist", "Plugin", "Audio", "Staging" })
                Directory.CreateDirectory(Path.Combine(Root, d));
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var f in Directory.GetFiles(bin))
                if (f.EndsWith(".dll") || f.EndsWith(".exe") || f.EndsWith(".config"))
                    File.Copy(f, Path.Combine(PlayerDir, Path.GetFileName(f)));
            var screen = XDocument.Load(Path.Combine(bin, "ems_screen.xml"));
            var desc = screen.Root.Element("ScreenDescriptor");
            desc.Element("WinScrIndex").Value = "-1";
            desc.Element("Width").Value = "320";
            desc.Element("Height").Value = "240";
            desc.Element("TcpPortNo").Value = "17403";
            desc.Element("CommandServer").Value = server.Url;
            screen.Save(Path.Combine(PlayerDir, "ems_screen.xml"));
            File.WriteAllText(Path.Combine(Root, "player.json"), $"{{ \"DisplayGroupID\": 1, \"DisplayID\": {DisplayID}, \"PlayerID\": 1, \"DisplayName\": \"Screen1\" }}");
        }

        public void Start()
        {
            var info = new ProcessStartInfo("mono", $"\"{Path.Combine(PlayerDir, Path.GetFileName(typeof(PlayerHost).Assembly.Location))}\" http://localhost:17402/")
            {
                WorkingDirectory = PlayerDir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            host = Process.Start(info);
            host.OutputDataReceived += (s, e) => { };
            host.ErrorDataReceived += (s, e) => { };
            host.BeginOutputReadLine();
            host.BeginErrorReadLine();
        }

        public bool WaitForExit(int ms) => host.WaitForExit(ms);

        public void Dispose()
        {
            try { if (!host.HasExited) host.Kill(); host.WaitForExit(5000); } catch { }
            try { Directory.Delete(Root, true); } catch { }
        }
    }
}
