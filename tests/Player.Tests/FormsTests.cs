/*
 * Checks two of the player's forms by running each scenario in a separate host process inside a
 * prepared player root, then searching that process's output. A test builds a PlayerRoot on its
 * own port and writes any files the scenario needs. It then starts the host with the scenario's
 * class and method name, waits up to 60 seconds for it to exit and asserts on a line the scenario
 * printed. The setup scenario fills the setup form and reads the saved descriptor back. The hotkey
 * scenario drives the running player from a WinForms timer and counts plays in its tracking log.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using EMSScreen;
using Xunit;
using static Player.Tests.PlaybackContent;

namespace Player.Tests
{
    /// <summary>
    /// The player's own forms. The scenarios run inside &lt;root&gt;/Player (PlayerHost --run), where the
    /// player's paths point; they print what they saw and the tests check it.
    /// </summary>
    public class FormsTests
    {
        [Fact]
        public void Setup_SavesTheDescriptorThePlayerReadsBack()
        {
            // The expected line ends with 17066, the port given to PlayerRoot, which the scenario
            // never types into the form.
            using (var root = new PlayerRoot(17066))
            {
                var p = root.StartHost("--run", "Player.Tests.FormsTests", "SetupScenario");
                // A timeout fails with the host's output as the message, so a hung form still
                // shows what it printed.
                Assert.True(p.WaitForExit(60000), root.Output(p));
                Assert.Contains("READ Lobby 640 True 17066", root.Output(p));
            }
        }

        /// <summary>-SETUP's form: edit fields, Save, then the player's ReadScreenFile.</summary>
        public static int SetupScenario(string[] args)
        {
            // The form is shown and events are pumped so its controls exist before they are looked
            // up by name; Find with true searches nested containers.
            var form = new FormSetup();
            form.Show();
            Application.DoEvents();
            form.Controls.Find("fldScrName", true)[0].Text = "Lobby";
            form.Controls.Find("fldWidth", true)[0].Text = "640";
            ((CheckBox)form.Controls.Find("fldAudioMuted", true)[0]).Checked = true;
            ((Button)form.Controls.Find("btnSave", true)[0]).PerformClick();
            // Pumping again lets anything queued by the Save click run before the descriptor file
            // is read back.
            Application.DoEvents();

            var desc = new ScreenDescriptor();
            EMSService.ReadScreenFile(desc);
            // Name, width, muted flag and port go on one line for the test's Contains check.
            Console.WriteLine("READ {0} {1} {2} {3}", desc.ScrName, desc.Width, desc.AudioMuted, desc.TcpPortNo);
            return 0;
        }

        [Fact]
        public void Hotkey_RightPasswordLoadsTheKeyPlaylist_WrongDoesNothing()
        {
            using (var root = new PlayerRoot(17067))
            {
                // the web console's user file: User table with inline schema
                var users = new System.Data.DataSet("EmsPlayWeb");
                var t = users.Tables.Add("User");
                t.Columns.Add("UserID", typeof(int));
                t.Columns.Add("Username", typeof(string));
                t.Columns.Add("Passwd", typeof(string));
                t.Columns.Add("FullName", typeof(string));
                t.Rows.Add(1, "admin", "secret", "Administrator");
                // WriteSchema embeds the schema, so the column types survive when the file is read
                // back.
                users.WriteXml(root.PathOf("DB/EmsPlayWeb.xml"), System.Data.XmlWriteMode.WriteSchema);
                // one.ems is the playlist the hotkey should load: one frame playing a.png with
                // delay 30.
                WritePlaylist(root, "one.ems", Of(30, "a.png"));
                Picture(root, "Media/a.png", Color.Red);
                var p = root.StartHost("--run", "Player.Tests.FormsTests", "HotkeyScenario");
                Assert.True(p.WaitForExit(60000), root.Output(p));
                string output = root.Output(p);
                Assert.Contains("WRONG played 0", output);
                Assert.Contains("RIGHT played 1", output);
            }
        }

        /// <summary>
        /// The player behind the licence; once its screen is up, Playlist/key.xml names one.ems on
        /// line 1 and F1 is pressed twice: the password form gets a wrong password (then Cancel),
        /// then the right one of the web console's user.
        /// </summary>
        public static int HotkeyScenario(string[] args)
        {
            // The scenario creates the player's service itself and runs it as the message loop, so
            // the timer ticks on that loop's thread every 300 ms.
            EMSService.EmsServiceObj = new EMSService();
            var svc = EMSService.EmsServiceObj;
            string[] password = null;
            int step = 0;
            var timer = new System.Windows.Forms.Timer { Interval = 300 };
            // Each tick first answers an open password form if a password is queued. Otherwise it
            // advances step only while the screen exists and no password form is open.
            timer.Tick += (s, e) =>
            {
                var pass = Application.OpenForms.OfType<PasswordForm>().FirstOrDefault();
                if (pass != null && password != null)
                {
                    pass.Controls.Find("txtUsername", true)[0].Text = password[0];
                    pass.Controls.Find("txtPassword", true)[0].Text = password[1];
                    ((Button)pass.Controls.Find("btnOK", true)[0]).PerformClick();
                    // A wrong password leaves the form visible without an OK result, so Cancel
                    // closes it. Clearing password makes each F1 get answered once.
                    if (pass.Visible && pass.DialogResult != DialogResult.OK)
                        ((Button)pass.Controls.Find("btnCancel", true)[0]).PerformClick();
                    password = null;
                    return;
                }
                if (svc.emsScreen == null || pass != null)
                    return;
                // Counts PLAY lines ending in a.png, the only item of one.ems.
                int played = Played().Count(x => x.EndsWith("a.png"));
                switch (step++)
                {
                    case 0:
                        // key.xml is written just before the first F1, with one.ems on its first
                        // line.
                        File.WriteAllText(Path.Combine(EMSConsts.GetPlaylistPath(), "key.xml"), "one.ems\n");
                        password = new[] { "admin", "wrong" };
                        // BeginInvoke queues the key handler on the screen's own thread to run
                        // after this tick returns.
                        svc.emsScreen.BeginInvoke(new Action(() => svc.emsScreen.EMSScreen_KeyUp(svc.emsScreen, new KeyEventArgs(Keys.F1))));
                        break;
                    // Reached at least eight ticks (2.4 s) after the wrong attempt; if the wrong
                    // password loaded nothing, played is still 0.
                    case 8:
                        Console.WriteLine("WRONG played {0}", played);
                        password = new[] { "admin", "secret" };
                        svc.emsScreen.BeginInvoke(new Action(() => svc.emsScreen.EMSScreen_KeyUp(svc.emsScreen, new KeyEventArgs(Keys.F1))));
                        break;
                    default:
                        // After step 16 the scenario ends once a.png has played, or after step 100
                        // (at least about 30 s). That way a failed load still exits, with played 0
                        // printed.
                        if (step > 16 && (played > 0 || step > 100))
                        {
                            Console.WriteLine("RIGHT played {0}", played);
                            Application.Exit();
                        }
                        break;
                }
            };
            timer.Start();
            Application.Run(svc);
            return 0;
        }

        private static string[] Played()
        {
            // The track folder is looked up beside the host executable, and only lines containing
            // "[PLAY/" are kept.
            string dir = Path.Combine(Application.StartupPath, "track");
            if (!Directory.Exists(dir))
                return new string[0];
            return Directory.GetFiles(dir, "*.log").SelectMany(f => File.ReadAllLines(f)).Where(x => x.Contains("[PLAY/")).ToArray();
        }
    }
}
