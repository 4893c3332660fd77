using System;
using System.IO;
using System.Windows.Forms;
using ZipRunner;

namespace TestPlugin
{
    // Its settings, kept in the archive's config.xml.
    public class PluginConfig : ZipConfiguration
    {
        public string Text = "not configured";

        public void Load(ZipExe zip) { }
    }

    // A plug-in as ZipRunner runs it: configuring saves "configured for <player>" into the archive;
    // every other run shows the saved text in its area for -duration= seconds (at least one). Each start appends one line
    // (mode, area, duration, playlist size, player, text) to "<archive>.txt" for the tests.
    static class Plugin
    {
        [STAThread]
        static void Main(string[] args)
        {
            ZipExe zip = new ZipExe(args);
            if (zip.MODE == ZipMode.Creating)
                return;

            PluginConfig config = zip.LoadConfig<PluginConfig>();
            if (zip.MODE == ZipMode.Configuring)
            {
                config.Text = "configured for " + zip.PLAYER_ID;
                zip.SaveConfig(config);
            }

            Form form = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual };
            form.Controls.Add(new Label { Text = config.Text, AutoSize = true });
            zip.SetForm(form);
            File.AppendAllText(zip.DATA_FILE + ".txt", $"{zip.MODE} {form.Left},{form.Top},{form.Width},{form.Height} {zip.DURATION} {zip.PlaylistWidth}x{zip.PlaylistHeight} {zip.PLAYER_ID}: {config.Text}\n");

            Timer timer = new Timer { Interval = Math.Max(zip.DURATION, 1) * 1000, Enabled = true };
            timer.Tick += (s, e) => form.Close();
            Application.Run(form);
        }
    }
}
