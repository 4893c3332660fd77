/*
 * Appends timestamped lines to a log file whose name carries the current date, so output moves to
 * a new file each day. Every basic write first calls InitFileName, which builds the path from
 * LogFolder, LogFileName and the date, and creates the folder. Write errors go to the console
 * instead of propagating. The format and exception overloads build their text and then call the
 * basic WriteLog.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace EmsCommandCenter
{
    public class Logger
    {
        /// <summary>
        /// Both default to the working directory at startup. With no LogFileName set, the name
        /// comes from the last segment of ExecutablePath; a directory ending in bin gives bin.log.
        /// </summary>
        public static string ExecutablePath = Directory.GetCurrentDirectory();
        public static string StartupPath = Directory.GetCurrentDirectory();
        public static string LogFolder = "log";
        public static string LogFileName = String.Empty;
        static string LogFullPath = string.Empty;
        /// <summary>
        /// An early sentinel date, so the first call always counts as a date change.
        /// </summary>
        static DateTime LastDate = new DateTime(1900, 01, 01);
        static object locker = new Object();

        /// <summary>
        /// Recomputes LogFullPath when the name is unset, the date has changed, or no path exists
        /// yet. The date stamp goes between name and extension, so app.log becomes
        /// app_yyyyMMdd.log. A relative LogFolder is resolved against StartupPath.
        /// </summary>
        static void InitFileName()
        {
            bool bChanged = false;

            if (LogFileName == String.Empty)
            {
                LogFileName = Path.GetFileNameWithoutExtension(ExecutablePath) + ".log";
                bChanged = true;
            }

            var today = DateTime.Now;
            if (today.Date != LastDate.Date)
            {
                LastDate = today.Date;
                bChanged = true;
            }

            if (LogFullPath == string.Empty)
            {
                bChanged = true;
            }

            if (bChanged)
            {
                var fullpath = LogFileName;
                var fname = Path.GetFileNameWithoutExtension(fullpath);
                var ext = Path.GetExtension(fullpath);
                var body = fname + "_" + LastDate.ToString("yyyyMMdd") + ext;
                var folder = Path.IsPathRooted(LogFolder) ? LogFolder : Path.Combine(StartupPath, LogFolder);
                LogFullPath = Path.Combine(folder, body);
            }

            var fdir = Path.GetDirectoryName(LogFullPath);
            if (!Directory.Exists(fdir))
            {
                Directory.CreateDirectory(fdir);
            }
        }

        /// <summary>
        /// Splits a full path into folder and name. These take effect when InitFileName next
        /// recomputes the path: on the first write, or after the date changes.
        /// </summary>
        public static void SetLogFile(string FullPath)
        {
            LogFolder = Path.GetDirectoryName(FullPath);
            LogFileName = Path.GetFileName(FullPath);
        }

        public static void WriteLog(string Prefix, string Message)
        {
            try
            {
                InitFileName();

                string st = string.Format("{0} [{1}] {2}",
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), Prefix, Message);

                // Only the append is locked. The writer is opened and closed for each line, so
                // each line is flushed before the lock is released.
                lock (locker)
                {
                    StreamWriter objWriter = System.IO.File.AppendText(LogFullPath);
                    objWriter.WriteLine(st);
                    objWriter.Close();
                }
            }
            catch (Exception ee)
            {
                Console.WriteLine(ee.Message);
            }
        }

        /// <summary>
        /// A format error is swallowed, so that line is dropped silently.
        /// </summary>
        public static void WriteLog(string Prefix, string Message, params object[] StrParams)
        {
            try
            {
                WriteLog(Prefix, string.Format(Message, StrParams));
            }
            catch { }
        }

        /// <summary>
        /// Logs the exception and each inner exception, one tab deeper per step. Each block holds
        /// ToString and Message at its depth, then Source and StackTrace one tab further in.
        /// </summary>
        public static void WriteLog(string prefix, Exception ex)
        {
            int level = 0;

            // use string builder to write all exceptions and inner exceptions
            StringBuilder sb = new StringBuilder();

            while (ex != null)
            {
                indent(sb, level);

                sb.Append(ex.ToString());
                sb.Append(":");
                sb.AppendLine(ex.Message);

                indent(sb, level + 1);

                sb.AppendLine(ex.Source);
                sb.AppendLine(ex.StackTrace);

                ex = ex.InnerException;
                level++;
            }

            WriteLog(prefix, sb.ToString());
        }

        /// <summary>
        /// Appends depth tab characters; depth 0 adds none.
        /// </summary>
        static void indent(StringBuilder sb, int depth)
        {
            for (int i = 0; i < depth; i++)
            {
                sb.Append('\t');
            }
        }

    }
}
