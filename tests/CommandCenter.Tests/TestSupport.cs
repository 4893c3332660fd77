using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using EmsCommandCenter;

namespace CommandCenter.Tests
{
    /// <summary>A fresh temp folder. The library's log and audit files (whose path is fixed at the first write) go to one temp folder for the run.</summary>
    public sealed class TempDir : IDisposable
    {
        static readonly string LogRoot = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cctest-logs");
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cctest-" + Guid.NewGuid().ToString("N"));

        public TempDir()
        {
            Directory.CreateDirectory(Path);
            Logger.LogFolder = System.IO.Path.Combine(LogRoot, "log");
            AuditTrail.LogFolder = System.IO.Path.Combine(LogRoot, "audit");
            GlobalSettings.CommandServerAddress = null;
        }

        public string File(string name) => System.IO.Path.Combine(Path, name);

        public void Dispose()
        {
            GlobalSettings.CommandServerAddress = null;
            try { Directory.Delete(Path, true); } catch { }
        }
    }

    /// <summary>
    /// A loopback peer that frames like the player's TCP service: a greeting on connect, every
    /// answer written as "\r\n" + text + "&lt;EMS_EOT&gt;\r\n". It takes one connection, reads one
    /// message and writes the answers the test gives for it.
    /// </summary>
    public sealed class PlayerPeer : IDisposable
    {
        const string EOT = "<EMS_EOT>";
        readonly TcpListener listener;
        public readonly Task<string> Received;

        public PlayerPeer(int port, Func<string, IEnumerable<string>> answer, bool splitWrites = false)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Received = Task.Run(async () =>
            {
                using (var client = await listener.AcceptTcpClientAsync())
                using (var stream = client.GetStream())
                {
                    Write(stream, "LANNETRO Signage Player 3.58 (2023)\r\n", false);
                    var data = "";
                    var buffer = new byte[256];
                    while (!data.Contains(EOT))
                    {
                        int n = stream.Read(buffer, 0, buffer.Length);
                        if (n == 0) break;
                        data += Encoding.ASCII.GetString(buffer, 0, n);
                    }
                    var message = data.Substring(0, Math.Max(0, data.IndexOf(EOT)));
                    // Writing stops where the other side has hung up.
                    try { foreach (var a in answer(message)) Write(stream, a, splitWrites); } catch (IOException) { }
                    // Stay until the other side closes.
                    try { while (stream.Read(buffer, 0, buffer.Length) > 0) { } } catch { }
                    return message;
                }
            });
        }

        static void Write(NetworkStream stream, string text, bool split)
        {
            var bytes = Encoding.UTF8.GetBytes("\r\n" + text + EOT + "\r\n");
            if (!split)
            {
                stream.Write(bytes, 0, bytes.Length);
                return;
            }
            // Cut the frame inside its end marker, so a read ends with half a marker.
            int half = bytes.Length - 6;
            stream.Write(bytes, 0, half);
            stream.Flush();
            System.Threading.Thread.Sleep(50);
            stream.Write(bytes, half, bytes.Length - half);
        }

        public void Dispose() => listener.Stop();
    }
}
