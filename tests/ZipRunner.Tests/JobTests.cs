/*
 * Runs ZipRunner.exe under mono as a separate process, against an archive the create job packs
 * from the test plug-in. xUnit builds a new instance per test, so each test gets its own random
 * folder and archive name, and Dispose deletes the folder. The other jobs then run, configure or
 * preview that archive. Each test checks the lines the plug-in appended and that the extraction
 * folder is gone.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace ZipRunner.Tests
{
    // Each job as a user starts it: mono ZipRunner.exe <switches>, on an archive made from the test plug-in.
    // The plug-in appends one line per start to "<archive>.txt": mode, area, duration, playlist size, player: text.
    public class JobTests : IDisposable
    {
        /// <summary>
        /// Test output folder holding ZipRunner.exe, TestPlugin.exe and their config files.
        /// </summary>
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        /// <summary>
        /// This name also names the work folder under the temp path.
        /// </summary>
        readonly string name = Path.GetRandomFileName() + ".epc";
        string ZipFile => Path.Combine(dir, name);
        // RunZip, ConfigureZip and LoadZip extract into <temp>/<archive name>.
        string WorkFolder => Path.Combine(Path.GetTempPath(), name);
        /// <summary>
        /// Reread on every use, so it reflects every job that has finished.
        /// </summary>
        string[] Runs => File.ReadAllLines(ZipFile + ".txt");

        public void Dispose() => Directory.Delete(dir, true);

        void ZipRunner(params string[] args)
        {
            // Every argument is double-quoted, and the working directory is dir, so relative
            // archive names resolve there. For example, ("-x=10") runs mono "<Bin>/ZipRunner.exe"
            // "-x=10".
            using (Process p = Process.Start(new ProcessStartInfo("mono",
                $"\"{Path.Combine(Bin, "ZipRunner.exe")}\" " + string.Join(" ", args.Select(a => $"\"{a}\"")))
                { WorkingDirectory = dir, UseShellExecute = false }))
            {
                // Waits up to 60 s, then kills the process and fails the test.
                if (!p.WaitForExit(60000))
                {
                    p.Kill();
                    Assert.Fail("ZipRunner did not end");
                }
            }
        }

        // The create job: the plug-in's folder as its maker ships it; ZipRunner has it pack itself.
        void Create()
        {
            string plugin = Directory.CreateDirectory(Path.Combine(dir, "plugin")).FullName;
            foreach (string file in new[] { "TestPlugin.exe", "TestPlugin.exe.config", "ZipRunner.exe", "ZipRunner.exe.config" })
                File.Copy(Path.Combine(Bin, file), Path.Combine(plugin, file));
            // The bare name makes the archive land in dir, the working directory.
            ZipRunner("-create=" + name, Path.Combine(plugin, "TestPlugin.exe"));
        }

        [Fact]
        public void CreatePacksThePluginAndZipRunner()
        {
            Create();
            // The plug-in executable is expected under the name plugin.exe, and the entries are
            // compared in order.
            using (ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(ZipFile))
                Assert.Equal(new[] { "plugin.exe", "plugin.exe.config", "ZipRunner.exe", "ZipRunner.exe.config" },
                    archive.Entries.Select(e => e.Name));
        }

        [Fact]
        public void RunShowsThePluginInTheGivenAreaAndRemovesItsWorkFolder()
        {
            Create();
            ZipRunner("-data=" + name, "-x=10", "-y=20", "-width=300", "-height=200", "-duration=1");
            // 0x0 is the scale when none is given, and nothing sits before the colon when no
            // player id is given.
            Assert.Equal(new[] { "Executing 10,20,300,200 1 0x0 : not configured" }, Runs);
            Assert.False(Directory.Exists(WorkFolder));
        }

        [Fact]
        public void ConfigureWritesTheConfigurationIntoTheArchiveForTheNextRun()
        {
            Create();
            // Configuring stores the result in the archive, so the second, separate run reports
            // "configured for 7".
            ZipRunner("-data=" + ZipFile, "-configure", "-playerid=7");
            ZipRunner("-data=" + ZipFile, "-duration=1");
            Assert.Collection(Runs,
                r => Assert.Matches("^Configuring .* 7: configured for 7$", r),
                r => Assert.Matches("^Executing .* 1 0x0 : configured for 7$", r));
            Assert.False(Directory.Exists(WorkFolder));
        }

        [Fact]
        public void PreviewPassesTheScaleAndPlayerAndRemovesItsWorkFolder()
        {
            Create();
            ZipRunner("-data=" + ZipFile, "-preview", "-scale=800,600", "-playerid=9", "-x=1", "-y=2", "-width=300", "-height=200", "-duration=1");
            // -scale=800,600 reaches the plug-in as 800x600.
            Assert.Equal(new[] { "Previewing 1,2,300,200 1 800x600 9: not configured" }, Runs);
            Assert.False(Directory.Exists(WorkFolder));
        }
    }
}
