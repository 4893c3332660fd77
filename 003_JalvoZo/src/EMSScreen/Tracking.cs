/*
 * Writes timestamped lines to a per-day file under the track folder, separate from Logger but
 * built the same way: static fields hold folder, base name, resolved path and last date, and
 * InitFileName rebuilds the dated path on a date change before every write. Overloads format a
 * message or flatten an exception chain and pass it to the two-argument WriteLog, which swallows
 * any failure. GetPath is a standalone helper for making a file path relative.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Text;

namespace EMSScreen
{
    public class Tracking
    {
        public static string LogFolder = "track";
        public static string LogFileName = string.Empty;
        private static string LogFullPath = string.Empty;
        /// <summary>
        /// The far-past start forces the first InitFileName call to build the path.
        /// </summary>
        private static DateTime LastDate = new DateTime(1900, 1, 1);
        private static void InitFileName()
        {
            bool reload = false;

            if (LogFileName == string.Empty)
            {
                LogFileName = Path.GetFileNameWithoutExtension(Application.ExecutablePath) + ".log";
                reload = true;
            }

            var currentDate = DateTime.Now;
            if (currentDate.Date != LastDate.Date)
            {
                LastDate = currentDate.Date;
                reload = true;
            }

            if (LogFullPath == string.Empty)
            {
                reload = true;
            }

            if (reload)
            {
                string fname = Path.GetFileNameWithoutExtension(LogFileName);
                string fext = Path.GetExtension(LogFileName);

                string fLogName = fname + "_" + LastDate.ToString("yyyyMMdd") + fext;

                // With a relative folder, base name app.log resolves to the startup directory,
                // then track, then app_ plus the yyyyMMdd date plus .log.
                LogFullPath = Path.Combine(Path.IsPathRooted(LogFolder) ? LogFolder : Path.Combine(Application.StartupPath, LogFolder), fLogName);
            }

            string fPath = Path.GetDirectoryName(LogFullPath);
            if (!Directory.Exists(fPath))
            {
                Directory.CreateDirectory(fPath);
            }
        }

        public static void SetLogFile(string FullPath)
        {
            LogFolder = Path.GetDirectoryName(FullPath);
            LogFileName = Path.GetFileName(FullPath);
        }

        /// <summary>
        /// Resolves path to an absolute form; if file begins with it, returns the remainder after
        /// the separator, otherwise file unchanged. Example: path data under C:\app and file
        /// C:\app\data\x.txt give x.txt.
        /// </summary>
        public static string GetPath(string file, string path)
        {
            path = Path.GetFullPath(path);
            if (!file.StartsWith(path))
                return file;

            // The + 1 skips the separator that follows the folder.
            return file.Substring(path.Length + 1);
        }

        public static void WriteLog(string Prefix, string Message)
        {
            try
            {
                InitFileName();

                String logString = String.Format("{0} [{1}] {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), Prefix, Message);
                // The using block disposes the writer even when WriteLine throws.
                using (StreamWriter w = File.AppendText(LogFullPath))
                {
                    w.WriteLine(logString);
                    w.Close();
                }
            }
            catch
            {

            }
        }

        public static void WriteLog(string Prefix, string Message, params object[] StrParams)
        {
            try
            {
                WriteLog(Prefix, string.Format(Message, StrParams));
            }
            catch
            {

            }
        }

        public static void WriteLog(String prefix, Exception ex)
        {
            int depth = 0;

            StringBuilder sb = new StringBuilder();

            // Each inner exception goes one tab deeper; the tabs prefix only the first line of
            // each appended block.
            while (ex != null)
            {
                // write the exception to the stream
                indent(sb, depth);
                sb.Append(ex.ToString());
                sb.Append(":");
                sb.AppendLine(ex.Message);

                // write additional exception info to the stream
                indent(sb, depth + 1);
                sb.AppendLine(ex.Source);
                sb.AppendLine(ex.StackTrace);

                ex = ex.InnerException;
                depth++;
            }

            WriteLog(prefix, sb.ToString());
        }

        private static void indent(StringBuilder sb, int depth)
        {
            // for each level, write a tab
            for (int i = 0; i < depth; i++)
            {
                sb.Append('\t');
            }
        }
}
}
