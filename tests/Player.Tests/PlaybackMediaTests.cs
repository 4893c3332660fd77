/*
 * Checks that each kind of playlist item the player supports reaches the screen. Each test builds
 * a root from one or more frames with Start, writes the files its items name, and only then calls
 * root.Start, so the player finds its content on its first read. Success is judged by polling what
 * Played and Track report, with the player's log as the failure message. Leaving the using block
 * kills the player and deletes the root.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;
using static Player.Tests.PlaybackContent;

namespace Player.Tests
{
    /// <summary>
    /// Each media type that runs here, from the schedule's playlist to the screen.
    /// </summary>
    public class PlaybackMediaTests
    {
        [Fact]
        public void Pictures_EachFormatPlays()
        {
            // Each item lasts half a second, so all four should appear well within the default 15
            // s wait.
            using (var root = Start(17055, Of(0.5, "a.jpg", "b.png", "c.bmp", "d.gif")))
            {
                Picture(root, "Media/a.jpg", Color.Red);
                Picture(root, "Media/b.png", Color.Green);
                Picture(root, "Media/c.bmp", Color.Blue);
                Picture(root, "Media/d.gif", Color.White);
                root.Start();
                Assert.True(PlayerRoot.WaitFor(() => Played(root).Count >= 4), root.Log());
                // The first four plays must follow playlist order, which makes them one full pass.
                Assert.Equal(new[] { "a.jpg", "b.png", "c.bmp", "d.gif" }, Played(root).Take(4));
            }
        }

        [Fact]
        public void RefreshingPictures_ReadTheirOwnPicture()
        {
            using (var root = Start(17056, Of(0.5, "cam.jpgx", "cam2.pngx")))
            {
                // The .jpgx item holds only the text "200"; the picture itself is written beside
                // it under the same name without the x.
                root.WriteFile("Media/cam.jpgx", "200");
                Picture(root, "Media/cam.jpg", Color.Red);
                root.WriteFile("Media/cam2.pngx", "200");
                Picture(root, "Media/cam2.png", Color.Green);
                root.Start();
                Assert.True(PlayerRoot.WaitFor(() => Played(root).Count >= 2), root.Log());
                // Both items are reported played under their .jpgx and .pngx names, not under the
                // picture names.
                Assert.Equal(new[] { "cam.jpgx", "cam2.pngx" }, Played(root).Take(2));
            }
        }

        [Fact]
        public void NestedPlaylist_PlaysItsOwnFrames()
        {
            // The outer item lasts 30 s, longer than the test waits, so any repeat of p.png must
            // come from the nested playlist cycling its own frames.
            using (var root = Start(17057, Of(30, "inner.ems")))
            {
                WritePlaylist(root, "inner.ems", Of(0.5, "p.png", "q.png"));
                Picture(root, "Media/p.png", Color.Red);
                Picture(root, "Media/q.png", Color.Green);
                root.Start();
                // One q.png and two p.png plays mean the inner list played p, then q, and wrapped
                // back to p.
                Assert.True(PlayerRoot.WaitFor(() => Played(root).Count(x => x == "q.png") >= 1 && Played(root).Count(x => x == "p.png") >= 2), root.Log());
                Assert.Contains("inner.ems", Played(root));
            }
        }

        [Fact]
        public void PluginArchive_RunsWithTheFrameAreaAndPlaylistSize_AtItsTurn_StoppedAfterIt()
        {
            using (var root = Start(17058, Of(6, "a.png", "clock.epc")))
            {
                Picture(root, "Media/a.png", Color.Red);
                // The program is built at this path and then packed into the archive under the
                // name plugin.exe.
                string exe = root.PathOf("plugin.exe");
                // the plug-in writes its process id and arguments to the log path it is given
                Program(exe, "string log = Array.Find(a, x => x.StartsWith(\"-log=\")).Substring(5); " +
                             "File.WriteAllText(log, System.Diagnostics.Process.GetCurrentProcess().Id + \"\\n\" + string.Join(\" \", a)); Thread.Sleep(60000);");
                new ZipRunner.ZipExe(root.PathOf("Media/clock.epc")).WriteFile("plugin.exe", exe);
                root.Start();

                string log = root.PathOf("Player/log/clock.epc.log");
                // Polls until the argument line has been written and the archive is reported
                // played; 20 s allows for the 6 s a.png item before it.
                Assert.True(PlayerRoot.WaitFor(() => File.ReadAllText(log).Contains("-duration") && Played(root).Contains("clock.epc"), 20000), root.Log());
                string[] lines = File.ReadAllText(log).Split('\n');
                // lines[0] holds the process id and lines[1] the joined arguments, so each
                // expected argument is checked as a substring; -duration=6 matches the item
                // length.
                Assert.Contains("-width=160", lines[1]);
                Assert.Contains("-height=120", lines[1]);
                Assert.Contains("-duration=6", lines[1]);
                Assert.Contains("-scale=1280,720", lines[1]);
                // started at its turn, not when preloaded 5 s before it
                Assert.True(File.GetLastWriteTime(log) >= Track(root).First(x => x.Item2.StartsWith("PLAY/") && x.Item3 == "clock.epc").Item1, root.Log());

                // a.png playing a second time means the cycle has moved past the plug-in.
                Assert.True(PlayerRoot.WaitFor(() => Played(root).Count(x => x == "a.png") >= 2, 20000), root.Log());
                // GetProcessById throws ArgumentException once no process has that id, which also
                // counts as exited.
                Assert.True(PlayerRoot.WaitFor(() => { try { return Process.GetProcessById(int.Parse(lines[0])).HasExited; } catch (ArgumentException) { return true; } }, 5000));
            }
        }

        [Fact]
        public void PluginScript_StartedWithScreenHostPort_RefreshMediaRebuildsItsMedia()
        {
            var script = Of(60, "news.plugin");
            var media = Of(60, "news.png");
            // Only the second frame, holding the picture, is moved to X 160.
            media.X = 160;
            using (var root = Start(17059, script, media))
            {
                // The file names the script to run and the plug-in name NEWS that the refresh
                // command below targets.
                root.WriteFile("Plugin/news.plugin", "ScriptName=news.exe\nPluginName=NEWS\n");
                // The script connects to the host and port passed as a[1] and a[2], reads the
                // greeting, then sends REFRESH_MEDIA for NEWS addressed to the screen named in
                // a[0].
                Program(root.PathOf("Plugin/news.exe"),
                    "var c = new TcpClient(a[1], int.Parse(a[2])); var s = c.GetStream(); s.Read(new byte[1024], 0, 1024); " +
                    "var m = Encoding.UTF8.GetBytes(\"TO:EMSSCREEN;SCRNAME:\" + a[0] + \";CMD:REFRESH_MEDIA;PLUGINNAME:NEWS<EMS_EOT>\"); " +
                    "s.Write(m, 0, m.Length); Thread.Sleep(60000);");
                Picture(root, "Media/news.png", Color.Red);
                root.Start();

                // A second LOAD of news.png shows its media was rebuilt, while a single LOAD of
                // news.plugin shows the plug-in itself was not loaded again.
                Assert.True(PlayerRoot.WaitFor(() => Track(root).Count(x => x.Item2.StartsWith("LOAD/") && x.Item3 == "news.png") >= 2, 20000), root.Log());
                Assert.Equal(1, Track(root).Count(x => x.Item2.StartsWith("LOAD/") && x.Item3 == "news.plugin"));
            }
        }

        [Fact]
        public void PluginScript_SettingsInItsIni_RunsItsScriptAndShows()
        {
            using (var root = Start(17062, Of(60, "news.html.plugin")))
            {
                root.WriteFile("Plugin/news.html.plugin", "<html><body>news</body></html>");
                // Here the settings sit in a separate .ini beside the .plugin file, which holds
                // HTML instead.
                root.WriteFile("Plugin/news.html.plugin.ini", "ScriptName=news.exe\n");
                Program(root.PathOf("Plugin/news.exe"), "File.WriteAllText(\"ran.txt\", a[0]);");
                root.Start();
                // ran.txt under Plugin/ holding "TestScreen", the ScrName in ems_screen.xml, shows
                // the script ran in Plugin/ with the screen name as its first argument.
                Assert.True(PlayerRoot.WaitFor(() => File.ReadAllText(root.PathOf("Plugin/ran.txt")) == "TestScreen" && Played(root).Contains("news.html.plugin")), root.Log());
            }
        }

        [Fact]
        public void Executable_Ex2_RunsInItsFolder()
        {
            using (var root = Start(17060, Of(60, "tool.ex2")))
            {
                Program(root.PathOf("Media/tool.ex2"), "File.WriteAllText(\"ran.txt\", \"yes\");");
                root.Start();
                // ran.txt appearing under Media/ shows the program ran with Media/ as its working
                // directory.
                Assert.True(PlayerRoot.WaitFor(() => File.Exists(root.PathOf("Media/ran.txt"))), root.Log());
            }
        }

        /// <summary>Renderers and devices through their stand-ins: the item is built and played.</summary>
        [Theory]
        [InlineData("page.htm", "<html><body>page</body></html>")]
        [InlineData("site.url", "http://127.0.0.1/")]
        [InlineData("clip.mp4", "not really a video")]
        [InlineData("tv.tva", "<configuration><appSettings><add key=\"video\" value=\"cam\"/><add key=\"audio\" value=\"mic\"/></appSettings></configuration>")]
        [InlineData("stream.tvlc", "<configuration><appSettings><add key=\"options\" value=\"rtsp://127.0.0.1/s :network-caching=300\"/></appSettings></configuration>")]
        [InlineData("VIDEO1.directx", "")]
        public void StandIns_ItemPlays(string file, string content)
        {
            // All cases share port 17061; they run one after another because parallelization is
            // disabled for the assembly.
            using (var root = Start(17061, Of(60, file)))
            {
                // The content is written as given; the test checks only that the item is reported
                // played.
                root.WriteFile("Media/" + file, content);
                root.Start();
                Assert.True(PlayerRoot.WaitFor(() => Played(root).Contains(file)), root.Log());
            }
        }
    }
}
