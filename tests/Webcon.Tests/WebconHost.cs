/*
 * Runs the web console once per test collection over its own temporary run folder and stands in
 * for the player on a loopback TCP port. The constructor copies the run folders, writes a screen
 * descriptor that points the console at that port, and starts a listener thread. It then launches
 * the start script and polls the login page until the site answers. Each message the console sends
 * lands in Received, where tests read it through NextMessage or empty it with ClearMessages.
 * Dispose stops the script, the listener and the folder in that order.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Webcon.Tests
{
	/// <summary>
	/// Starts the web console once for the collection, the way the README does (004_Eltador/webcon.sh:
	/// fastcgi-mono-server4 behind nginx), on test ports, over a temp run folder copied from the build
	/// output, and listens as the player on the TCP port its ems_screen.xml names.
	/// </summary>
	public sealed class WebconHost : IDisposable
	{
		public const int HttpPort = 17280, FcgiPort = 17281, PlayerPort = 17282;
		public readonly string Root;
		public readonly string BaseUrl = "http://127.0.0.1:" + HttpPort + "/";
		/// <summary>
		/// Filled by the listener thread with one entry per accepted connection.
		/// </summary>
		public readonly BlockingCollection<string> Received = new BlockingCollection<string>();
		readonly Process host;
		readonly TcpListener player;

		public WebconHost()
		{
			string repo = AppDomain.CurrentDomain.BaseDirectory;
			// BaseDirectory ends in a slash, so the slash is trimmed before each step up. Without
			// the trim, GetDirectoryName of "/r/bin/" would return "/r/bin" and the walk would not
			// climb.
			while (!File.Exists(Path.Combine(repo, "EMS.slnx")))
				repo = Path.GetDirectoryName(repo.TrimEnd('/'));
			// Each host gets a fresh folder, so files written by the console never leak between
			// runs.
			Root = Path.Combine(Path.GetTempPath(), "webcon-" + Guid.NewGuid().ToString("N"));
			CopyDir(Path.Combine(repo, "run", "Webcon"), Path.Combine(Root, "Webcon"));
			CopyDir(Path.Combine(repo, "004_Eltador", "run", "DB"), Path.Combine(Root, "DB"));
			foreach (string d in new[] { "Media", "Playlist", "Plugin" })
				CopyDir(Path.Combine(repo, "run", d), Path.Combine(Root, d));
			Directory.CreateDirectory(Path.Combine(Root, "Player"));
			// TcpHostname and TcpPortNo must match the listener below, or the console's messages
			// go nowhere.
			File.WriteAllText(Path.Combine(Root, "Player", "ems_screen.xml"),
				"<EMSScreen><ScreenDescriptor><ScrName>Screen1</ScrName><WinScrIndex>0</WinScrIndex><Left>0</Left><Top>0</Top>" +
				"<Width>1024</Width><Height>768</Height><BackColorR>0</BackColorR><BackColorG>0</BackColorG><BackColorB>0</BackColorB>" +
				"<TcpHostname>127.0.0.1</TcpHostname><TcpPortNo>" + PlayerPort + "</TcpPortNo><ComPort>0</ComPort></ScreenDescriptor></EMSScreen>");

			// The listener is open before the script starts, so the console can reach the player
			// as soon as it is up.
			player = new TcpListener(IPAddress.Loopback, PlayerPort);
			player.Start();
			new Thread(Listen) { IsBackground = true }.Start();

			// Root is passed to the script as its only argument, quoted so a path with spaces
			// stays one argument.
			var psi = new ProcessStartInfo("bash", "\"" + Path.Combine(repo, "004_Eltador", "webcon.sh") + "\" \"" + Root + "\"")
			{ UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			psi.EnvironmentVariables["WEBCON_PORT"] = HttpPort.ToString();
			psi.EnvironmentVariables["WEBCON_FCGI_PORT"] = FcgiPort.ToString();
			host = Process.Start(psi);
			// Both pipes are drained asynchronously, so a chatty child cannot block on a full
			// pipe.
			host.BeginOutputReadLine();
			host.BeginErrorReadLine();

			// the first request compiles the pages: wait until the login page answers
			var web = new WebSession(BaseUrl);
			// Each failed attempt waits 500 ms. The filter swallows exceptions only while i < 120,
			// so after about a minute the next failure escapes the constructor.
			for (int i = 0; ; i++)
			{
				try { if (web.Get("default.aspx").Contains("txtUsername")) break; }
				catch when (i < 120) { }
				Thread.Sleep(500);
			}
		}

		void Listen()
		{
			// Any exception ends the thread quietly, including the one AcceptTcpClient throws once
			// Dispose stops the listener.
			try
			{
				while (true)
				{
					using (TcpClient c = player.AcceptTcpClient())
					{
						NetworkStream s = c.GetStream();
						var msg = new StringBuilder();
						var buf = new byte[256];
						int n;
						// Reads in 256-byte ASCII chunks until the text gathered so far ends with
						// <EMS_EOT>, or until the peer closes and Read returns 0.
						while (!msg.ToString().EndsWith("<EMS_EOT>") && (n = s.Read(buf, 0, buf.Length)) > 0)
							msg.Append(Encoding.ASCII.GetString(buf, 0, n));
						// The reply comes only after the whole message, and the message is queued
						// after replying.
						byte[] ok = Encoding.ASCII.GetBytes("OK");
						s.Write(ok, 0, ok.Length);
						Received.Add(msg.ToString());
					}
				}
			}
			catch (Exception) { }
		}

		/// <summary>The next message the player received, within 10 s.</summary>
		public string NextMessage()
		{
			string msg;
			Assert.True(Received.TryTake(out msg, 10000), "the player got no TCP message");
			return msg;
		}

		public void ClearMessages()
		{
			string msg;
			// Empties the queue without waiting, so a leftover message cannot satisfy a later
			// NextMessage.
			while (Received.TryTake(out msg)) { }
		}

		public string PathOf(string relative) => Path.Combine(Root, relative);

		static void CopyDir(string from, string to)
		{
			Directory.CreateDirectory(to);
			// File.Copy does not overwrite, which is fine because the targets live under a new
			// Root.
			foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
			foreach (string d in Directory.GetDirectories(from)) CopyDir(d, Path.Combine(to, Path.GetFileName(d)));
		}

		public void Dispose()
		{
			// SIGTERM lets the script stop nginx and the fastcgi server
			Process.Start("kill", "-TERM " + host.Id).WaitForExit();
			host.WaitForExit(15000);
			player.Stop();
			// Only IOException is ignored here; any other exception from the delete propagates.
			try { Directory.Delete(Root, true); } catch (IOException) { }
		}
	}

	/// <summary>
	/// Tests marked with this collection share one WebconHost, built before the first test and
	/// disposed after the last.
	/// </summary>
	[CollectionDefinition("webcon")]
	public class WebconCollection : ICollectionFixture<WebconHost> { }
}
