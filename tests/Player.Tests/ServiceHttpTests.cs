/*
 * Starts a player over a temporary root that holds files in its Media, Playlist, Plugin and DB
 * folders, then talks to the player's HTTP listener on localhost:8027. Files are requested by bare
 * file name, with no folder in the URL, and the test checks their content type and bytes. A large
 * download is held open on a raw socket while a second client fetches the same file. Raw requests
 * with dot segments, written with both slash and backslash, must never return the DB file's text.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Player.Tests
{
    /// <summary>
    /// The player's HTTP listener (port 8027, fixed in the player's code; no other test project uses it and
    /// the player tests run one at a time).
    /// </summary>
    public class ServiceHttpTests
    {
        [Fact]
        public async Task Listener_ServesMediaPlaylistAndPluginFiles()
        {
            using (var root = new PlayerRoot(17020))
            {
                root.WriteFile("Media/pic.png", new byte[] { 137, 80, 78, 71 });
                root.WriteFile("Playlist/list.ems", "<EMSScreenFile/>");
                root.WriteFile("Plugin/page.html", "<html>plugin</html>");
                // 32 << 20 is 33,554,432 zero bytes, large enough that sending the file cannot
                // finish while the raw client below stops reading.
                root.WriteFile("Media/big.bin", new byte[32 << 20]);
                root.Start();
                using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                {
                    // The URL names only the file, so the listener must find pic.png under Media,
                    // list.ems under Playlist and page.html under Plugin.
                    HttpResponseMessage png = await http.GetAsync("http://localhost:8027/pic.png");
                    Assert.Equal("image/png", png.Content.Headers.ContentType.MediaType);
                    Assert.Equal(new byte[] { 137, 80, 78, 71 }, await png.Content.ReadAsByteArrayAsync());
                    Assert.Equal("<EMSScreenFile/>", await http.GetStringAsync("http://localhost:8027/list.ems"));
                    HttpResponseMessage html = await http.GetAsync("http://localhost:8027/page.html");
                    Assert.Equal("text/html", html.Content.Headers.ContentType.MediaType);
                    Assert.Equal("<html>plugin</html>", await html.Content.ReadAsStringAsync());

                    // A file that one request is still sending is served to a second request as well.
                    using (var slow = new TcpClient("127.0.0.1", 8027))
                    {
                        byte[] req = Encoding.ASCII.GetBytes("GET /big.bin HTTP/1.1\r\nHost: localhost:8027\r\n\r\n");
                        slow.GetStream().Write(req, 0, req.Length);
                        slow.GetStream().ReadByte();    // sending has begun; it stalls until this client reads on
                        // The second full download must finish within the client's 10-second
                        // timeout while the first send is still stalled.
                        Assert.Equal(32 << 20, (await http.GetByteArrayAsync("http://localhost:8027/big.bin")).Length);
                    }
                }
            }
        }

        [Fact]
        public void Listener_RefusesPathsOutsideItsFolders()
        {
            using (var root = new PlayerRoot(17021))
            {
                root.WriteFile("DB/secret.xml", "SECRET-DB");
                root.WriteFile("Media/ok.png", "OK-MEDIA");
                root.Start();
                // Raw requests: an HTTP client would drop the dot segments before sending.
                Assert.Contains("OK-MEDIA", RawGet("/ok.png"));
                Assert.DoesNotContain("SECRET-DB", RawGet("/../DB/secret.xml"));
                // The same escape is tried with backslash separators.
                Assert.DoesNotContain("SECRET-DB", RawGet("/..\\DB\\secret.xml"));
            }
        }

        static string RawGet(string path)
        {
            using (var c = new TcpClient("127.0.0.1", 8027))
            {
                var s = c.GetStream();
                // The 10,000 ms read timeout stops a listener that never closes from hanging the
                // test; the IOException it raises is swallowed, and whatever arrived is returned.
                s.ReadTimeout = 10000;
                // "Connection: close" asks the listener to close after the response, so CopyTo
                // ends at end of stream.
                byte[] req = Encoding.ASCII.GetBytes("GET " + path + " HTTP/1.1\r\nHost: localhost:8027\r\nConnection: close\r\n\r\n");
                s.Write(req, 0, req.Length);
                var ms = new MemoryStream();
                try { s.CopyTo(ms); } catch (IOException) { }
                return Encoding.ASCII.GetString(ms.ToArray());
            }
        }
    }
}
