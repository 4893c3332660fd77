using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using EmsCommandCenter;

namespace DalteZo
{
    static class Program
    {
        const string DEPLOY_SWITCH = "-DEPLOY=";

        /// <summary>
        /// Starts the monitor strip. With "-DEPLOY=&lt;old monitor path&gt;", as passed by the
        /// self-update to the freshly downloaded copy, this copy first replaces the files of the old
        /// monitor's folder with its own and starts the old monitor again.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Logger.ExecutablePath = Application.ExecutablePath;
            Logger.StartupPath = Application.StartupPath;
            Logger.WriteLog("STARTUP", string.Join(" ", args));

            foreach (string arg in args)
            {
                if (arg.StartsWith(DEPLOY_SWITCH, StringComparison.OrdinalIgnoreCase))
                {
                    Deploy(arg.Substring(DEPLOY_SWITCH.Length));
                    return;
                }
            }

            LocalSettingsManager.Load();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormMonitor());
        }

        /// <summary>
        /// Copies this monitor's files over the old monitor's folder, retrying while the old
        /// monitor is still closing, then starts the old monitor's path.
        /// </summary>
        static void Deploy(string oldMonitor)
        {
            string target = Path.GetDirectoryName(oldMonitor);
            for (int attempt = 1; attempt <= 15; attempt++)
            {
                try
                {
                    Thread.Sleep(1000);
                    foreach (string file in Directory.GetFiles(Application.StartupPath))
                        File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
                    Logger.WriteLog("DEPLOY", "Monitor deployed to {0}", target);
                    Process.Start(new ProcessStartInfo(oldMonitor) { WorkingDirectory = target });
                    return;
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("DEPLOY", ex);
                }
            }
        }
    }
}
