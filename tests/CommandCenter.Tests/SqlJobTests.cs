/*
 * Checks that both Login and CreateDatabase open connections to the server and port named in the
 * settings file. The loopback listener on port 17320 counts every connection it accepts, so growth
 * in that count shows which call reached it.
 */
using System.Data.SqlClient;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using EmsCommandCenter;
using TELLERA;
using Xunit;

namespace CommandCenter.Tests
{
    public class SqlJobTests
    {
        [Fact]
        public async Task SqlJobsGoToTheServerTheSettingsName()
        {
            using (var dir = new TempDir())
            {
                // No SQL Server here: the settings name a loopback port whose listener hangs up at once.
                var listener = new TcpListener(IPAddress.Loopback, 17320);
                listener.Start();
                int calls = 0;
                var hangUp = Task.Run(async () => { while (true) { var c = await listener.AcceptTcpClientAsync(); calls++; c.Close(); } });
                EmsAppData.StartupPath = dir.Path;
                var registry = new AppRegistry(EmsAppData.GetSettingsFile());
                registry.SetAppSetting(EmsAppData.SERVER_KEY, "127.0.0.1");
                registry.SetAppSetting(EmsAppData.PORT_KEY, "17320");
                registry.SetAppSetting(EmsAppData.DATABASE_KEY, "EMS");
                registry.SetAppSetting(EmsAppData.USER_KEY, "sa");
                registry.SetAppSetting(EmsAppData.PASSWORD_KEY, EmsAppData.Encrypt("pw"));
                registry.SaveSettings();

                // The refused session makes Login fail with SqlException, and the count taken next
                // separates Login's connections from those of CreateDatabase.
                await Assert.ThrowsAsync<SqlException>(() => AccessOperations.Login("admin", "admin"));
                int loginCalls = calls;
                // CreateDatabase reports the same failure by returning false instead of throwing.
                Assert.False(EmsAppData.CreateDatabase());
                listener.Stop();
                // Both counts must grow: at least one connection from Login, then at least one
                // more from CreateDatabase.
                Assert.True(loginCalls > 0 && calls > loginCalls);
            }
        }
    }
}
