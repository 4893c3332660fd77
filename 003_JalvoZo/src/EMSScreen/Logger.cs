/*
 * Appends timestamped lines to a text log whose file name carries the current day, so output rolls
 * to a new file when the date changes. The folder, base name, resolved path and last date are
 * static fields shared by every caller. Each write first runs InitFileName to rebuild the path
 * when needed and create the folder, then opens, appends and closes the file. The format and
 * exception overloads only build a message and hand it to the two-argument WriteLog, which
 * swallows any failure.
 */
using System;
using System.Net.Security;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace EMSScreen
{
    public class Logger
    {
        public static string LogFolder = "log";
        public static string LogFileName = string.Empty;
        private static string LogFullPath = string.Empty;
        /// <summary>
        /// Starting far in the past makes the first call see a date change and build the path.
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

                // For base name app.log this gives app_ plus the eight-digit yyyyMMdd date plus
                // .log.
                string fLogName = fname + "_" + LastDate.ToString("yyyyMMdd") + fext;

                // A relative folder is placed under the executable's startup directory; a rooted
                // one is used as is.
                LogFullPath = Path.Combine(Path.IsPathRooted(LogFolder) ? LogFolder : Path.Combine(Application.StartupPath, LogFolder), fLogName);
            }

            string fPath = Path.GetDirectoryName(LogFullPath);
            if (!System.IO.Directory.Exists(fPath))
            {
                System.IO.Directory.CreateDirectory(fPath);
            }
        }

        public static void SetLogFile(string FullPath)
        {
            // The new name is used only when InitFileName next rebuilds the path: on the first
            // write or after the date changes.
            LogFolder = Path.GetDirectoryName(FullPath);
            LogFileName = Path.GetFileName(FullPath);
        }

        public static void WriteLog(string Prefix, string Message)
        {
            try
            {
                InitFileName();

                String logString = String.Format("{0} [{1}] {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), Prefix, Message);
                StreamWriter w = File.AppendText(LogFullPath);
                w.WriteLine(logString);
                w.Close();
            }
            catch
            {

            }
        }

        public static void WriteLog(string Prefix, string Message, params object[] StrParams)
        {
            try
            {
                // A malformed format string throws here and the line is dropped.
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
