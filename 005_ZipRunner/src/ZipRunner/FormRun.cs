using TELLERA;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ZipRunner
{
    /// <summary>
    /// Does the job the command line names on a plug-in archive, then closes:
    /// -data=archive runs it (-x= -y= -width= -height= -duration=), -configure configures it
    /// (-playerid=), -preview previews it (-scale= -log= -playerid=), and
    /// -create=archive plugin.exe has the plug-in pack itself into the archive.
    /// </summary>
    public partial class FormRun : Form
    {
        public FormRun()
        {
            InitializeComponent();
        }

        private async void FormRun_Load(object sender, EventArgs e)
        {
            string[] args = Environment.GetCommandLineArgs();
            try
            {
                string create = args.FirstOrDefault(a => a.StartsWith("-create="));
                if (create != null)
                {
                    Text = "Creating " + create.Substring(8);
                    Program.CreateZip(Path.GetFullPath(create.Substring(8)), Path.GetFullPath(args.Last()));
                    Close();
                    return;
                }

                ZipExe zip = new ZipExe(args);
                // The plug-in runs in its work folder, so it gets the archive's full path.
                string zipFile = Path.GetFullPath(zip.DATA_FILE);
                string workFolder = Path.GetTempPath();
                Rectangle area = new Rectangle(zip.X, zip.Y, zip.WIDTH, zip.HEIGHT);
                Text = zip.MODE + " " + zipFile;
                switch (zip.MODE)
                {
                    case ZipMode.Executing:
                        Process run = zip.DURATION == 0 ? await Program.RunZip(zipFile, workFolder)
                            : await Program.RunZip(zipFile, workFolder, area, zip.DURATION);
                        run.Exited += (s, a) => BeginInvoke(new Action(Close));
                        break;
                    case ZipMode.Configuring:
                        await Program.ConfigureZip(zipFile, workFolder, zip.PLAYER_ID, f => BeginInvoke(new Action(Close)));
                        break;
                    case ZipMode.Previewing:
                        Process preview = await Program.LoadZip(zipFile, workFolder, zip.PLAYER_ID, area, zip.DURATION,
                            zip.PlaylistWidth, zip.PlaylistHeight, zip.LOG_DIRECTORY, preview: true);
                        preview.Exited += (s, a) =>
                        {
                            Directory.Delete(preview.StartInfo.WorkingDirectory, true);
                            BeginInvoke(new Action(Close));
                        };
                        preview.Start();
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("FormRun", ex);
                Close();
            }
        }
    }
}
