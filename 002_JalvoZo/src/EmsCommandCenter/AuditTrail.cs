/*
 * Records audit entries either by appending them to a per-day local file or by posting them to a
 * command server. Each call picks the target by whether GlobalSettings.CommandServerAddress is
 * set. The DataSet, DataTable, format-string and Exception overloads each turn their input into
 * text and end in WriteLog(Prefix, Message), which builds the entry. On each write, InitFileName
 * resolves the local path from the shared LogFolder, LogFileName and LastDate fields. SetLogFile
 * therefore has to run before the first write of a day for its values to shape that day's path.
 * Remote posts go through one shared HttpClient that Login can replace.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Xml.Serialization;
using System.Net;
using System.Net.Http;

namespace EmsCommandCenter
{
    public class AuditTrail
    {
        /// <summary>
        /// Both start as the process's working directory. ExecutablePath only feeds the default log
        /// name, and StartupPath is the base for a relative LogFolder.
        /// </summary>
        public static string ExecutablePath = System.IO.Directory.GetCurrentDirectory();
        public static string StartupPath = System.IO.Directory.GetCurrentDirectory();
        static HttpClient client = new HttpClient();
        /// <summary>
        /// Null or empty address means local mode, so entries go to the file instead of the server.
        /// </summary>
        public static bool IsLocal => string.IsNullOrEmpty(GlobalSettings.CommandServerAddress);
        public static void Login(string userName, string password)
        {
            var credential = new NetworkCredential(userName, password);
            var handler = new HttpClientHandler() { Credentials = credential };
            // Replaces the shared client, so every later remote post from any caller carries these
            // credentials.
            client = new HttpClient(handler);
        }

        // Where to store the log files
        public static string LogFolder = "audit";

        // Name to use for this run, used as the prefix of the log file names
        public static string LogFileName = string.Empty;
        /// <summary>
        /// Resolved file path for the current day. It stays empty until InitFileName first builds
        /// it.
        /// </summary>
        static string LogFullPath = string.Empty;
        /// <summary>
        /// Starts at a day that is never today, so the first InitFileName call always rebuilds the
        /// path.
        /// </summary>
        private static DateTime LastDate = new DateTime(1900, 1, 1);
        /// <summary>
        /// Rebuilds LogFullPath when no name is set, the day has changed, or no path exists yet,
        /// then makes sure its folder exists. Example: LogFileName App.log with the relative
        /// LogFolder audit gives StartupPath\audit\App_ plus the eight-digit yyyyMMdd day plus
        /// .log. The first write after midnight starts a new file.
        /// </summary>
        private static void InitFileName()
        {
            bool NeedRefresh = false;
            if (LogFileName == string.Empty)
            {
                // Default name is the last path segment of ExecutablePath, without any extension,
                // followed by .log.
                LogFileName = Path.GetFileNameWithoutExtension(ExecutablePath) + ".log";
                NeedRefresh = true;
            }
            DateTime Now = DateTime.Now;
            if (Now.Date != LastDate.Date)
            {
                LastDate = Now.Date;
                NeedRefresh = true;
            }
            if (LogFullPath == string.Empty)
                NeedRefresh = true;
            if (NeedRefresh)
            {
                string FileName = Path.GetFileNameWithoutExtension(LogFileName);
                string ext = Path.GetExtension(LogFileName);
                string FileDateFormat = "yyyyMMdd";
                string f = FileName + "_" + LastDate.ToString(FileDateFormat) + ext;
                // A rooted LogFolder is used as is; a relative one is placed under StartupPath.
                LogFullPath = Path.Combine(Path.IsPathRooted(LogFolder) ? LogFolder : Path.Combine(StartupPath, LogFolder), f);
            }
            string s = Path.GetDirectoryName(LogFullPath);
            // Checked on every call, so a folder removed while the program runs is recreated
            // before the next append.
            if (!Directory.Exists(s))
                Directory.CreateDirectory(s);
        }

        /// <summary>
        /// Splits a full path into folder and name: C:\logs\run.log gives C:\logs and run.log.
        /// InitFileName still inserts the day, giving C:\logs\run_ plus yyyyMMdd plus .log once it
        /// rebuilds the path.
        /// </summary>
        public static void SetLogFile(string FullPath)
        {
            LogFolder = Path.GetDirectoryName(FullPath);
            LogFileName = Path.GetFileName(FullPath);
        }

        /// <summary>
        /// Serializes local appends so concurrent writes don't collide on the file.
        /// </summary>
        static object locker = new object();

        /// <summary>
        /// Appends the DataSet's XML on a new line after Message. Both go in as format arguments,
        /// so braces inside them are not parsed as format items.
        /// </summary>
        public static void WriteLog(string Prefix, string Message, DataSet ds)
        {
            StringWriter sw = new StringWriter();
            ds.WriteXml(sw);
            WriteLog(Prefix, "{0}{1}{2}", Message, Environment.NewLine, sw.ToString());
        }

        public static void WriteLog(string Prefix, string Message, DataTable dt)
        {
            StringWriter sw = new StringWriter();
            dt.WriteXml(sw);
            WriteLog(Prefix, "{0}{1}{2}", Message, Environment.NewLine, sw.ToString());
        }

        /// <summary>
        /// Local mode appends "timestamp [user:prefix] message". Remote mode posts "(prefix)
        /// message" to the server's /audit address. If the reply body is anything but OK, the entry
        /// and the reply go to Logger instead. Being async void, callers cannot await this method;
        /// all its exceptions are caught here.
        /// </summary>
        public static async void WriteLog(string Prefix, string Message)
        {
            try
            {
                // Runs in remote mode as well, so the local audit folder is created even when
                // nothing is written to it.
                InitFileName();
                string s = string.Format("{0} [{1}:{2}] {3}",
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                        EmsAppData.UserName, Prefix, Message);
                if (IsLocal)
                {
                    lock (locker)
                    {
                        using (StreamWriter sr = System.IO.File.AppendText(LogFullPath))
                        {
                            sr.WriteLine(s);
                            sr.Close();
                        }
                    }
                }
                else
                {
                    using (var stringContent = new StringContent(string.Format("({0}) {1}", Prefix, Message)))
                    {
                        var urib = new UriBuilder(GlobalSettings.CommandServerAddress + "/audit");
                        using (var response = await client.PostAsync(urib.Uri, stringContent))
                        {
                            string result = await response.Content.ReadAsStringAsync();
                            if (result != "OK")
                            {
                                Logger.WriteLog(Prefix, Message);
                                Logger.WriteLog("REMOTE", result ?? "");
                            }
                        }
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Message is a composite format string. A format error is caught here and nothing is
        /// logged.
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
        /// Walks the InnerException chain into one entry, indenting each level one more tab. With
        /// one inner exception, the outer header has no tab and its Source line one tab. The inner
        /// header has one tab and its Source line two. Stack traces are not indented.
        /// </summary>
        public static void WriteLog(string prefix, Exception ex)
        {
            int indentCount = 0;
            StringBuilder exMsg = new StringBuilder();
            while (ex != null)
            {
                indent(exMsg, indentCount);
                exMsg.Append(ex.ToString());
                exMsg.Append(":");
                exMsg.AppendLine(ex.Message);
                indent(exMsg, indentCount + 1);
                exMsg.AppendLine(ex.Source);
                exMsg.AppendLine(ex.StackTrace);
                ex = ex.InnerException;
                indentCount++;
            }
            WriteLog(prefix, exMsg.ToString());
        }
        private static void indent(StringBuilder sb, int depth)
        {
            for (int i = 0; i < depth; i++)
                sb.Append('\t');
        }
        /// <summary>
        /// Serializes with data's runtime type rather than T, so a derived object keeps its own
        /// members. Null data throws at GetType.
        /// </summary>
        public static string Xml<T>(T data)
        {
            XmlSerializer xsData = new XmlSerializer(data.GetType());
            StringWriter sw = new StringWriter();
            xsData.Serialize(sw, data);
            return sw.ToString();
        }
    }
}
