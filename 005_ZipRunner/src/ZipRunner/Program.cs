/*
 * Starts the FormRun window and offers helpers that unpack a plugin archive into a working folder
 * and launch its plugin.exe with switches for area, duration, configuration or preview. LoadZip,
 * RunZip and ConfigureZip share one pattern: extract into a folder named after the archive under
 * workFolder, retry in a random-named folder if that throws, then build the process. RunZip and
 * ConfigureZip start it and delete the folder on exit. LoadZip returns it unstarted. The CreateZip
 * overloads build archives, either by asking a plugin executable to do so or by packing the plugin
 * assembly, ZipRunner and in-root references.
 */
using TELLERA;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ZipRunner
{
    public static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);            
            Application.Run(new FormRun()); 
        }

        /// <summary>
        /// Returns a configured but unstarted Process, so the caller decides when to call Start and
        /// must handle the working folder, since no Exited handler is attached here. When logPath
        /// is null or empty the plugin logs into its own working folder.
        /// </summary>
        public static async Task<Process> LoadZip(string zipFile, string workFolder, string playerID,
            Rectangle area, int duration, int plWidth = 0, int plHeight = 0, string logPath = null, bool preview = false)
        {
            string workingPath = Path.Combine(workFolder, Path.GetFileName(zipFile));
            Directory.CreateDirectory(workingPath);
            ZipExe zip = new ZipExe(zipFile);
            try
            {
                await zip.ExtractAll(workingPath);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("LoadZip", ex);
                // The retry happens once in a fresh random-named folder. If this second extraction
                // also throws, the exception leaves the method.
                workingPath = Path.Combine(workFolder, Path.GetRandomFileName());
                Directory.CreateDirectory(workingPath);
                await zip.ExtractAll(workingPath);
            }
            // Double quotes are removed because the ID sits inside a quoted argument, e.g. ab"c
            // becomes abc. A null playerID stays null and interpolates as an empty -playerid
            // value.
            string safePlayerID = playerID?.Replace("\"", "");
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(workingPath, "plugin.exe"),
                $"\"-data={zipFile}\" \"-x={area.Left}\" \"-y={area.Top}\" \"-width={area.Width}\" \"-height={area.Height}\" \"-duration={duration}\" \"-scale={plWidth},{plHeight}\" \"-log={(string.IsNullOrEmpty(logPath) ? workingPath : logPath)}\" {(preview ? "-preview" : "")} \"-playerid={safePlayerID}\"");
            info.WorkingDirectory = workingPath;
            info.UseShellExecute = false;
            return new Process() { StartInfo = info, EnableRaisingEvents = true };
        }

        public static async Task<Process> RunZip(string zipFile, string workFolder)
        {
            // Defaults to the primary screen's working area, which excludes taskbars, and a
            // duration of 10.
            return await RunZip(zipFile, workFolder, Screen.PrimaryScreen.WorkingArea, 10);
        }

        public static async Task<Process> RunZip(string zipFile, string workFolder,
            Rectangle area, int duration)
        {
            string workingPath = Path.Combine(workFolder, Path.GetFileName(zipFile));
            Directory.CreateDirectory(workingPath);
            ZipExe zip = new ZipExe(zipFile);
            try
            {
                await zip.ExtractAll(workingPath);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("RunZip", ex);
                workingPath = Path.Combine(workFolder, Path.GetRandomFileName());
                Directory.CreateDirectory(workingPath);
                await zip.ExtractAll(workingPath);
            }
            Process result = Process.Start(new ProcessStartInfo(Path.Combine(workingPath, "plugin.exe"),
                $"\"-data={zipFile}\" \"-x={area.Left}\" \"-y={area.Top}\" \"-width={area.Width}\" \"-height={area.Height}\" \"-duration={duration}\"")
            { WorkingDirectory = workingPath });
            // Exited is only raised when EnableRaisingEvents is true.
            result.EnableRaisingEvents = true;
            result.Exited += (s, e) =>
            {
                try
                {
                    // Removes the whole extracted copy recursively. An IOException, such as one
                    // from files still in use, is logged instead of thrown.
                    Directory.Delete(workingPath, true);
                }
                catch (IOException ex)
                {
                    Logger.WriteLog("RunZip", ex);
                }
            };
            return result;
        }

        public delegate void ConfigurationCompleted(string zipFile);

        public static async Task<Process> ConfigureZip(string zipFile, string workFolder, string playerID, ConfigurationCompleted completed = null)
        {
            string workingPath = Path.Combine(workFolder, Path.GetFileName(zipFile));
            Directory.CreateDirectory(workingPath);
            ZipExe zip = new ZipExe(zipFile);
            try
            {
                await zip.ExtractAll(workingPath);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("ConfigureZip", ex);
                workingPath = Path.Combine(workFolder, Path.GetRandomFileName());
                Directory.CreateDirectory(workingPath);
                await zip.ExtractAll(workingPath);
            }
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(workingPath, "plugin.exe"),
                $"\"-data={zipFile}\" -configure -log=\"{Path.Combine(Application.StartupPath, "log", Path.GetFileName(zipFile) + ".log")}\"");
            // -playerid is appended only when an ID is given, with quotes stripped as in LoadZip.
            if(!string.IsNullOrEmpty(playerID))
            {
                info.Arguments += $" \"-playerid={playerID.Replace("\"", "")}\"";
            }
            info.WorkingDirectory = workingPath;
            Process result = Process.Start(info);
            result.EnableRaisingEvents = true;
            result.Exited += (s, e) =>
            {
                try
                {
                    Directory.Delete(workingPath, true);
                }
                catch (IOException ex)
                {
                    Logger.WriteLog("ConfigureZip", ex);
                }
                // The callback runs after the cleanup attempt and receives the original archive
                // path, not the working folder.
                if (completed != null) completed(zipFile);
            };
            return result;
        }

        public static void CreateZip(string zipFile, string exeFile)
        {
            // Runs the plugin executable from its own folder with -create so it builds the archive
            // itself, and blocks until it exits.
            Process p = Process.Start(new ProcessStartInfo(exeFile, $"\"-create={zipFile}\"")
            { WorkingDirectory = Path.GetDirectoryName(exeFile) });
            p.WaitForExit();
            p.Close();
        }

        public static void CreateZip(string root, string zipFile, System.Reflection.Assembly asm)
        {
            ZipExe zip = new ZipExe(zipFile);

            // The plugin assembly is stored under the fixed name plugin.exe, the name that
            // LoadZip, RunZip and ConfigureZip launch after extraction.
            zip.WriteFile("plugin.exe", asm.Location);
            zip.WriteFile("plugin.exe.config", asm.Location + ".config");

            zip.WriteFile("ZipRunner.exe", Path.Combine(Path.GetDirectoryName(asm.Location), "ZipRunner.exe"));
            zip.WriteFile("ZipRunner.exe.config", Path.Combine(Path.GetDirectoryName(asm.Location), "ZipRunner.exe.config"));

            // Holds full assembly names already visited, shared across the recursive
            // LoadDependencies calls.
            HashSet<string> refSet = new HashSet<string>();
 
            LoadDependencies(root, zip, refSet, asm);

            foreach (string file in Directory.GetFiles(root))
            {
                string name = Path.GetFileNameWithoutExtension(file);
                // Skips any file whose base name occurs anywhere in the plugin's path, e.g. for
                // C:\bin\Clock.exe both Clock.exe.config (base name Clock.exe) and Clock.pdb are
                // skipped.
                if (asm.Location.Contains(name)) continue;
                string ext = Path.GetExtension(file).ToLower();
                // Extensions are compared in lower case, so .PDB and .Xml are excluded too.
                if (ext == ".pdb" || ext == ".xml") continue;
                zip.WriteFile(Path.GetFileName(file), file);
            }
        }

        /// <summary>
        /// Walks references depth-first. Each full name is recorded before loading, so a repeated
        /// or cyclic reference is visited once. Only assemblies whose file path starts with root
        /// are packed and recursed into. A reference that fails to load is logged and the loop
        /// moves on.
        /// </summary>
        public static void LoadDependencies(string root, ZipExe zip, HashSet<string> refSet, System.Reflection.Assembly asm)
        {
            foreach (var name in asm.GetReferencedAssemblies())
            {
                try
                {
                    if (!string.IsNullOrEmpty(name.FullName) && !refSet.Contains(name.FullName))
                    {
                        refSet.Add(name.FullName);
                        System.Reflection.Assembly temp = System.Reflection.Assembly.Load(name);
                        if (File.Exists(temp.Location) && temp.Location.StartsWith(root))
                        {
                            zip.WriteFile(Path.GetFileName(temp.Location), temp.Location);
                            LoadDependencies(root, zip, refSet, temp);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("Plugin", ex);
                }
            }
        }
    }
}
