/*
 * Appends timestamped lines to a per-day log file whose name gets a yyyyMMdd suffix. Every
 * WriteLog overload ends in the two-string one, which rebuilds the path through InitFileName and
 * then appends under a lock. The static fields hold the folder, base name and cached path shared
 * by all callers.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace TELLERA
{
    public class Logger
    {
        public static string LogFolder = @"log";
        public static string LogFileName = string.Empty;
        static string LogFullPath = string.Empty;
        /// <summary>
        /// Starts far in the past so the first call always sees a new date and builds the path.
        /// </summary>
        static DateTime LastDate = new DateTime(1900, 1, 1);

        static void InitFileName()
        {
            bool reset = false;

            if( LogFileName == string.Empty )
            {
                LogFileName = Path.GetFileNameWithoutExtension(Application.ExecutablePath) + ".log";
                reset = true;
            }

            DateTime now = DateTime.Now;
            if( now.Date != LastDate.Date )
            {
                LastDate = now.Date;
                reset = true;
            }

            if( LogFullPath == string.Empty )
                reset = true;

            if( reset )
            {
                string sFileName = LogFileName;
                string sExt = Path.GetExtension(sFileName);
                string sFile = Path.GetFileNameWithoutExtension(sFileName);
                // For example, "app.log" becomes "app_" plus the date digits plus ".log".
                string s = sFile + "_" + LastDate.ToString("yyyyMMdd") + sExt;

                // A relative folder is resolved against the executable's folder, not the current
                // directory.
                string sBaseFolder = Path.IsPathRooted(LogFolder) ? LogFolder : Path.Combine(Application.StartupPath, LogFolder);
                LogFullPath = Path.Combine(sBaseFolder, s);
            }

            if( !Directory.Exists(Path.GetDirectoryName(LogFullPath)) )
                Directory.CreateDirectory( Path.GetDirectoryName(LogFullPath) );
        }

        public static void SetLogFile(string FullPath)
        {
            LogFolder = Path.GetDirectoryName(FullPath);
            LogFileName = Path.GetFileName(FullPath);
        }

        static object locker = new object();

        public static void WriteLog(string Prefix, string Message)
        {
            try
            {
                InitFileName();

                // The timestamp and text are formatted outside the lock, so only the file append
                // is serialized.
                string s = String.Format( "{0} [{1}] {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), Prefix, Message );

                // Each write opens, appends and closes the file, so no handle stays open between
                // calls.
                lock( locker )
                {
                    StreamWriter sw = File.AppendText(LogFullPath);
                    sw.WriteLine(s);
                    sw.Close();
                }
            }
            catch( Exception e2 )
            {
                // Write failures go to the console and never reach the caller.
                Console.WriteLine( e2.Message );
            }
        }

        public static void WriteLog( string Prefix, string Message, params object[] StrParams )
        {
            try
            {
                // A format string that does not match its arguments throws here, and that
                // exception is swallowed, so nothing is logged.
                WriteLog(Prefix, string.Format(Message, StrParams));
            }
            catch
            {
            }
        }

        public static void WriteLog( string prefix, Exception ex )
        {
            int depth = 0;
            StringBuilder sb = new StringBuilder();

            // Walks the inner-exception chain, indenting each level one tab deeper than its
            // parent.
            while( ex != null )
            {
                indent(sb, depth);
                sb.Append( ex.ToString() );
                sb.Append(':');
                sb.AppendLine(ex.Message);

                indent(sb, depth + 1);
                sb.AppendLine(ex.Source);
                sb.AppendLine(ex.StackTrace);
                
                ex = ex.InnerException;
                depth++;
            }
            
            WriteLog(prefix, sb.ToString());
        }

        static void indent(StringBuilder sb, int depth)
        {
            for( int i = 0; i < depth; i++ )
                sb.Append('\t');
        }
    }
}
