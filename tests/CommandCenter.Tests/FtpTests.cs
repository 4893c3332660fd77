/*
 * Starts a real FTP server as a child process on loopback. It then checks that
 * PublishOperations.CreateDir builds a nested path one level at a time, and that it returns false
 * when a level is blocked. The server serves a temporary folder as its root, so results are
 * checked directly on disk. The finally block kills the server whatever the outcome.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using EmsCommandCenter;
using Xunit;

namespace CommandCenter.Tests
{
    public class FtpTests
    {
        [Fact]
        public void CreatesFolderAndItsParentsOnTheDisplaysFtp()
        {
            using (var dir = new TempDir())
            {
                var root = dir.File("ftp");
                Directory.CreateDirectory(Path.Combine(root, "Media"));
                // A real FTP server on loopback (Debian's python3-pyftpdlib), passive ports in this project's range.
                var ftp = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                    $"-m pyftpdlib -i 127.0.0.1 -p 17310 -r 17380-17399 -w -u player -P pw -d \"{root}\"")
                    { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
                try
                {
                    // Reading both redirected streams asynchronously keeps the server from
                    // stalling on a full output pipe.
                    ftp.BeginErrorReadLine();
                    ftp.BeginOutputReadLine();
                    // The server needs a moment to bind its port; a CreateDir call before it
                    // listens would fail to connect.
                    WaitForPort(17310);
                    var display = new EmsDisplay { DisplayName = "Lobby", FtpUid = "player", FtpPwd = "pw" };
                    var baseUri = new Uri("ftp://127.0.0.1:17310/");

                    // Only Media exists beforehand, so each level below it has to be created in
                    // turn.
                    Assert.True(PublishOperations.CreateDir(baseUri, display, "Media/2026/March"));
                    Assert.True(Directory.Exists(Path.Combine(root, "Media", "2026", "March")));

                    // A level that can be neither listed nor made (a file stands there) stops it.
                    File.WriteAllText(Path.Combine(root, "Blocked"), "");
                    Assert.False(PublishOperations.CreateDir(baseUri, display, "Blocked/Deeper"));
                }
                finally
                {
                    ftp.Kill();
                    ftp.WaitForExit();
                }
            }
        }

        /// <summary>
        /// Tries to connect up to 100 times, 100 ms apart, so for about ten seconds. It returns
        /// quietly even if the port never opens, and the test's own calls then fail.
        /// </summary>
        static void WaitForPort(int port)
        {
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
        }
    }
}
