/*
 * Writes settings through AppRegistry, loads them into the library's static settings and checks
 * what the library derives from them: the work folder, the command server address, the audit
 * folder and the SQL Server connection strings. The first test finds its settings file through
 * EmsAppData.StartupPath. The second passes an explicit file and rebuilds the connection strings
 * as each password key is added: none, then plain, then encrypted, then one that cannot be
 * decrypted.
 */
using System.Security.Cryptography;
using System.Threading.Tasks;
using EmsCommandCenter;
using TELLERA;
using Xunit;

// The library keeps its settings in statics (GlobalSettings, EmsAppData): run the tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CommandCenter.Tests
{
    public class SettingsTests
    {
        [Fact]
        public async Task SettingsFileRoundTripsWithEncryptedPassword()
        {
            using (var dir = new TempDir())
            {
                // Points the library at this temp folder before GetSettingsFile is asked for the
                // settings path, so every later call in the test uses the same file.
                EmsAppData.StartupPath = dir.Path;
                var registry = new AppRegistry(EmsAppData.GetSettingsFile());
                registry.SetAppSetting(EmsAppData.SERVER_KEY, "127.0.0.1");
                registry.SetAppSetting(EmsAppData.PORT_KEY, "1433");
                registry.SetAppSetting(EmsAppData.DATABASE_KEY, "EMS");
                registry.SetAppSetting(EmsAppData.USER_KEY, "sa");
                registry.SetAppSetting(EmsAppData.PASSWORD_KEY, EmsAppData.Encrypt("s3cret;pw"));
                registry.SetAppSetting(EmsAppData.WORK_FOLDER_KEY, dir.File("work"));
                registry.SetAppSetting(EmsAppData.COMMAND_SERVER_ADDRESS_KEY, "http://127.0.0.1:5080/");
                registry.SaveSettings();
                // The password went through Encrypt, so its plain text must not appear anywhere in
                // the saved file.
                Assert.DoesNotContain("s3cret", System.IO.File.ReadAllText(EmsAppData.GetSettingsFile()));

                await GlobalSettings.LoadSettings(new AppRegistry(EmsAppData.GetSettingsFile()), false);
                Assert.True(GlobalSettings.Loaded);
                Assert.Equal(dir.File("work"), GlobalSettings.WorkFolder);
                Assert.Equal("http://127.0.0.1:5080/api", GlobalSettings.CommandServerAddress);
                // TempDir had set a full temp path here, so this shows LoadSettings replaced it
                // with the relative folder audit.
                Assert.Equal("audit", AuditTrail.LogFolder);

                GlobalSettings.PlayerExecutableFolder = dir.File("Player");
                GlobalSettings.SaveSettings();
                var reread = new AppRegistry(EmsAppData.GetSettingsFile());
                Assert.Equal(dir.File("Player"), reread.GetAppSetting(EmsAppData.PLAYER_EXECUTABLE_FOLDER_KEY));
                Assert.Equal("Server=127.0.0.1,1433;Database=EMS;User ID=sa;Password=s3cret;pw", EmsAppData.GetDbConnString());
            }
        }

        [Fact]
        public void ConnectionStringPicksPasswordKeyInOrder()
        {
            using (var dir = new TempDir())
            {
                var file = dir.File("settings.xml");
                var registry = new AppRegistry(file);
                registry.SetAppSetting(EmsAppData.SERVER_KEY, "db01");
                registry.SetAppSetting(EmsAppData.DATABASE_KEY, "EMS");
                registry.SetAppSetting(EmsAppData.USER_KEY, "sa");
                registry.SaveSettings();
                // With no password key the user name is dropped and Windows authentication
                // (Integrated Security=SSPI) is used instead.
                Assert.Equal("Server=db01;Database=EMS;Integrated Security=SSPI", EmsAppData.GetDbConnString(file));
                // The master string leaves out the configured database and puts Database=master
                // last.
                Assert.Equal("Server=db01;Integrated Security=SSPI;Database=master", EmsAppData.GetMasterConnString(new AppRegistry(file)));

                registry.SetAppSetting(EmsAppData.OLD_PASSWORD_KEY, "plain");
                registry.SaveSettings();
                // The value under OLD_PASSWORD_KEY is taken as plain text and goes into the string
                // unchanged.
                Assert.Equal("Server=db01;Database=EMS;User ID=sa;Password=plain", EmsAppData.GetDbConnString(file));
                Assert.Equal("Server=db01;User ID=sa;Password=plain;Database=master", EmsAppData.GetMasterConnString(new AppRegistry(file)));

                // The encrypted key wins over the plain one; a value this machine did not encrypt is refused.
                registry.SetAppSetting(EmsAppData.PASSWORD_KEY, EmsAppData.Encrypt("secret"));
                registry.SaveSettings();
                Assert.Equal("Server=db01;Database=EMS;User ID=sa;Password=secret", EmsAppData.GetDbConnString(file));
                registry.SetAppSetting(EmsAppData.PASSWORD_KEY, System.Convert.ToBase64String(new byte[64]));
                registry.SaveSettings();
                Assert.ThrowsAny<CryptographicException>(() => EmsAppData.GetDbConnString(file));
            }
        }
    }
}
