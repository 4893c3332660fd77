using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace CommandServer.Tests
{
    /// <summary>
    /// Starts the built command-server stand-in (run/Server/CommandServer.dll) once for the test run, on a port of
    /// this project's range, with its data folder in a fresh temp folder.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public const int Port = 17401;
        public readonly string Url = $"http://127.0.0.1:{Port}/";
        public readonly string Data = Path.Combine(Path.GetTempPath(), "cstest-" + Guid.NewGuid().ToString("N"));
        readonly Process process;

        public ServerFixture()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "run", "Server", "CommandServer.dll"))) dir = dir.Parent;
            var dll = Path.Combine(dir.FullName, "run", "Server", "CommandServer.dll");
            // DOTNET_HOST_PATH names the dotnet host when it is set; otherwise dotnet is looked up
            // on PATH.
            var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet",
                $"\"{dll}\" --urls {Url.TrimEnd('/')} --data \"{Data}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            process = Process.Start(info);
            // Both outputs are redirected and drained by empty handlers, so the child never blocks
            // on a full pipe.
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Retries every 100 ms while the process is alive, for up to 300 failed probes (about
            // 30 s). After that, or once the process has exited, the filter lets the WebException
            // escape and the fixture fails.
            for (int i = 0; ; i++)
            {
                try
                {
                    using (var wc = new WebClient()) if (wc.DownloadString(Url + "api/publish") == "OK") break;
                }
                catch (WebException) when (i < 300 && !process.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
            Thread.Sleep(500);
            // The probe may have been answered by some other holder of the port while this process
            // failed to bind it and exited, so the process is checked again after a short wait.
            if (process.HasExited) throw new InvalidOperationException("the stand-in did not start (port " + Port + " taken?)");
        }

        public string DataFile(params string[] parts) => Path.Combine(Data, Path.Combine(parts));

        public void Dispose()
        {
            try { process.Kill(); process.WaitForExit(5000); } catch { }
            try { Directory.Delete(Data, true); } catch { }
        }
    }

    /// <summary>
    /// One ServerFixture instance is shared by every class marked [Collection("server")], and xUnit
    /// runs that collection's tests one at a time.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }
}
