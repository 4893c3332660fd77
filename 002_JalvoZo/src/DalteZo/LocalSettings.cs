/*
 * Parses a line-based index text into per-file records and checks a file on disk against its
 * record, and keeps the application settings in an XML file beside the executable. IndexParser
 * splits the text into non-empty lines and gives out one StagingFile per GetFile call; callers
 * loop while Pending is true. StagingFile.IsUpdated compares an MD5 hash of the file when the
 * record carries a checksum, and otherwise compares size and last-write time.
 * LocalSettingsManager.Load reads LocalSettings from the XML file and pushes its values into
 * Properties.Settings.Default, or, when the file is absent or unreadable, builds a LocalSettings
 * from the current Properties.Settings.Default values. Save goes the other way, capturing
 * Properties.Settings.Default and writing it as XML.
 */
using System;
using EmsCommandCenter;
using System.IO;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Collections.Specialized;

namespace DalteZo
{
    /// <summary>
    /// A record is a run of lines ending at a line that starts with "#END"; within it, lines that
    /// start with none of the four prefixes are ignored, and a repeated key overwrites the earlier
    /// value.
    /// </summary>
    public class IndexParser
    {
        /// <summary>
        /// Matching uses a case-sensitive StartsWith at the start of the line, and the value is the
        /// rest of the line, so "Size=1024" yields 1024 and "size=1024" is ignored.
        /// </summary>
        const string FILE = "File=";
        const string SIZE = "Size=";
        const string TIME = "Time=";
        const string CHECKSUM = "Checksum=";

        /// <summary>
        /// One index record. A field whose line is absent keeps its default: null for strings, 0
        /// for Size and DateTime.MinValue for Time.
        /// </summary>
        public class StagingFile
        {
            public string File;
            public Int64 Size;
            public DateTime Time;
            public string Checksum;

            /// <summary>
            /// Static, so every StagingFile instance hashes through this one MD5 object.
            /// </summary>
            static MD5 md5 = MD5.Create();

            /// <summary>
            /// Returns true when the file on disk differs from this record. testCheckSum receives
            /// the computed hash only in the checksum branch and is left unchanged otherwise. A
            /// missing file throws in either branch, from File.OpenRead or from FileInfo.Length.
            /// </summary>
            public bool IsUpdated(string file, ref string testCheckSum)
            {
                if (!string.IsNullOrEmpty(Checksum))
                {
                    using (var stream = System.IO.File.OpenRead(file))
                    {
                        byte[] hash = md5.ComputeHash(stream);
                        // BitConverter.ToString writes two uppercase hex digits per byte joined by
                        // hyphens, so a 16-byte MD5 hash becomes 47 characters. The stored
                        // Checksum must be in exactly this form, because the comparison is a plain
                        // string inequality.
                        testCheckSum = BitConverter.ToString(hash);
                        return Checksum != testCheckSum;
                    }
                }
                FileInfo inf = new FileInfo(file);
                // Without a checksum, the file counts as updated if its length differs from Size
                // or if its last-write time is earlier than the recorded Time. For example, with
                // Size=100 and a 100-byte file written after Time, the result is false.
                return inf.Length != Size || inf.LastWriteTime < Time;
            }
        }

        /// <summary>
        /// Cursor into lines. Only GetLine advances it, and Pending compares it with the line
        /// count.
        /// </summary>
        private int lineNo;
        private string[] lines;

        public IndexParser(string index)
        {
            this.lineNo = 0;
            // Splitting on both '\r' and '\n' with RemoveEmptyEntries handles CRLF, LF and CR
            // endings alike and drops blank lines, so GetFile never sees an empty line. Lines
            // holding only spaces are kept.
            this.lines = index.Split(new char[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Consumes lines up to and including the next "#END" line, or to the end of input if no
        /// terminator follows, so a final record without "#END" is still returned. When no lines
        /// remain, it returns a StagingFile with every field at its default, which is why callers
        /// test Pending first.
        /// </summary>
        public StagingFile GetFile()
        {
            StagingFile file = new StagingFile();
            string line = "";
            // line starts as an empty string so the loop body runs at least once while lines
            // remain. The "#END" test applies to the line just read, so the terminator is consumed
            // here and the next call starts on the following record.
            while ((this.Pending()) && !line.StartsWith("#END"))
            {
                line = GetLine();
                if (line.StartsWith(FILE)) file.File = line.Substring(FILE.Length);
                else if (line.StartsWith(SIZE)) Int64.TryParse(line.Substring(SIZE.Length), out file.Size);
                else if (line.StartsWith(TIME)) DateTime.TryParse(line.Substring(TIME.Length), out file.Time);
                else if (line.StartsWith(CHECKSUM)) file.Checksum = line.Substring(CHECKSUM.Length);
            }
            return file;
        }

        /// <summary>
        /// Returns an empty string once the lines are used up. GetFile never reaches that case,
        /// because it checks Pending before each call.
        /// </summary>
        private string GetLine()
        {
            if (this.Pending())
                return this.lines[this.lineNo++];
            return "";
        }

        public bool Pending()
        {
            return (this.lineNo < this.lines.Length);
        }
    }


    public class LocalSettingsManager
    {
        public const String LocalSettingsFile = "DalteZo.local.config";

        /// <summary>
        /// Looks for the file in Application.StartupPath, the folder of the running executable. A
        /// successful read also overwrites Properties.Settings.Default, so code reading the
        /// settings afterwards sees the file's values.
        /// </summary>
        public static LocalSettings Load()
        {
            String p = Path.Combine(System.Windows.Forms.Application.StartupPath, LocalSettingsFile);
            if (File.Exists(p))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(LocalSettings));
                using (TextReader reader = new StreamReader(p))
                {
                    try
                    {
                        // An element missing from the XML leaves that property at its type default
                        // (0, false or null), and CopyToSettings then writes that default over the
                        // Properties.Settings.Default value.
                        LocalSettings settings = (LocalSettings)serializer.Deserialize(reader);
                        // Deserialization must succeed before anything is copied, so a malformed
                        // file never half-updates Properties.Settings.Default.
                        settings.CopyToSettings();
                        return settings;
                    }
                    catch (Exception x)
                    {
                        // A read or parse error is only logged under the name LoadAppSettings, and
                        // Load falls through to the fallback below instead of throwing.
                        Logger.WriteLog("LoadAppSettings", x.Message);
                    }
                    reader.Close();
                }
            }
            // Fallback: a snapshot of the current Properties.Settings.Default values. Nothing is
            // written to disk here.
            LocalSettings sets = new LocalSettings();
            sets.CopyFromSettings();
            return sets;
        }

        /// <summary>
        /// Saves whatever Properties.Settings.Default holds at the moment of the call, so changes
        /// must be applied there first. The existing file is replaced, and any I/O or serialization
        /// exception reaches the caller.
        /// </summary>
        public static void Save()
        {
            String p = Path.Combine(System.Windows.Forms.Application.StartupPath, LocalSettingsFile);
            LocalSettings settings = new LocalSettings();
            settings.CopyFromSettings();
            XmlSerializer serializer = new XmlSerializer(typeof(LocalSettings));
            using (TextWriter writer = new StreamWriter(p))
            {
                serializer.Serialize(writer, settings);
                writer.Close();
            }
        }
    }

    /// <summary>
    /// XML-serializable mirror of Properties.Settings.Default. A new setting persists only if it is
    /// added here and to both CopyFromSettings and CopyToSettings; without the CopyToSettings line,
    /// a loaded value never reaches the running settings.
    /// </summary>
    public class LocalSettings
    {

        [Description("X-position of the Monitor window if ScreenIndex is -1")]
        public int X { get; set; }

        [Description("Y-position of the Monitor window if ScreenIndex is -1")]
        public int Y { get; set; }

        [Description("Command line parameters to pass to TelleraScreen.exe")]
        public string Parameters { get; set; }

        [Description("The port number that Monitor can connect, to send commands to Player. Used with CommandServer")]
        public int CommandPort { get; set; }

        [Description("The address that Monitor can connect, to send commands to Player. Used with CommandPort")]
        public string CommandServer { get; set; }

        [Description("The timeout used when Monitor sends commands to Player at CommandServer and CommandPort. Also determines how long Monitor will wait for a reply before restarting Player.")]
        public int CommandTimeout { get; set; }

        [Description("The screen on which to position the Monitor window. If a valid ScreenIndex is provided, the Monitor window will be positioned automatically within the screen based on Gravity. Use -1 set Monitor window at X and Y position. First ScreenIndex is 0, Second is 1 and so on.")]
        public int ScreenIndex { get; set; }

        [Description("N=North (Top Center), NE = North East (Top Right), NW = North West (Top Left), E = East (Middle Right), W = (Middle Left), S = South (Bottom Center), SE = South East (Bottom Right), SW = South West (Bottom Left), Z = Middle Center. Only used when ScreenIndex is valid.")]
        public string Gravity { get; set; }

        [Description("The interval between attempts to ping Player, to identify if Player should be restarted. In milliseconds. Must be less than PreviewInterval")]
        public int RefreshInterval { get; set; }

        [Description("True = Enable automatical pulling of files from Staging in Command Center. False = Disabled.")]
        public bool EnablePull { get; set; }

        [Description("Pull from -P PullPort PullUser@PullServer:PullPort/PullFolder")]
        public string PullServer { get; set; }

        [Description("Pull from -P PullPort PullUser@PullServer:PullPort/PullFolder")]
        public int PullPort { get; set; }

        [Description("Pull from -P PullPort PullUser@PullServer:PullPort/PullFolder")]
        public string PullUser { get; set; }

        [Description("Pull from -P PullPort PullUser@PullServer:PullPort/PullFolder")]
        public string PullPassword { get; set; }

        [Description("Pull from -P PullPort PullUser@PullServer:PullPort/PullFolder")]
        public string PullFolder { get; set; }

        [Description("The interval between attempts to pull from server. In milliseconds.")]
        public int PullInterval { get; set; }

        [Description("The full path to the Staging folder, which will contain all files downloaded from PullServer and waiting to be published.")]
        public string StagingFolder { get; set; }

        [Description("The full path to the Player root folder, which will contain all files Player files, including the Media, Schedule, Playlist and Staging folders.")]
        public string LiveFolder { get; set; }

        [Description("True = Show taskbar icon. False = No taskbar icon.")]
        public bool ShowIcon { get; set; }

        [Description("The interval between attempts to generate preview image (screenshot) of player. In milliseconds. Must be more than RefreshInterval. Actual interval is the smallest mutltiple of RefreshInterval.")]
        public int PreviewInterval { get; set; }

        [Description("The full path to the screenshot that will be generated for preview.")]
        public string PreviewFile { get; set; }

        [Description("The address of the destination server to upload generated preview image.")]
        public string PreviewServer { get; set; }

        [Description("The port of the destination server to upload generated preview image.")]
        public int PreviewPort { get; set; }

        [Description("The user to login to the destination server to upload generated preview image.")]
        public string PreviewUser { get; set; }

        [Description("The password to login to the destination server to upload generated preview image.")]
        public string PreviewPassword { get; set; }

        [Description("True = Enable auto deployment of new player EXE files from PullServer.")]
        public bool AutoUpdate { get; set; }

        [Description("The full path to a local folder to store downloaded Player EXE files before deploying.")]
        public string TempPath { get; set; }

        [Description("Full path to TelleraScreen.exe, including the executable file name")]
        public string Executable { get; set; }

        [Description("The HTTP/HTTPS URL of the server that records Monitor and Player status. {0} is replaced with the Player ID, {1} is replaced with memory usage and {2} is replaced with CPU execution time.")]
        public string PingUrl { get; set; }

        [Description("The full path to the file that stores the Player ID.")]
        public string PlayerFile { get; set; }

        [Description("The HTTP/HTTPS URL of the server that can register for a new Player ID. {0} is replaced with the Player ID and {1} is replaced with the player name.")]
        public string SetupUrl { get; set; }

        [Description("True = Use playlist named according to player ID. False = Use playlist as provided by the Schedule.")]
        public bool PerDisplay { get; set; }

        [Description("True = Start Player if ping to player fails. False = Do NOT start player when ping to player fails.")]
        public bool AutoRestartPlayer { get; set; }

        [Description("The type of window to display for Monitor. NORMAL = Normal window, INVISIBLE = Hidden, MINI = Small icon")]
        public string DisplayMode { get; set; }

        public bool FtpKeepAlive { get; set; }

        [Description("True = No preview generated. False = Screenshot are captured according to PreviewInterval for preview that is uploaded to the preview server.")]
        public bool DisablePreview { get; set; }

        public FtpModeType FtpMode { get; set; }

        /// <summary>
        /// XmlSerializer writes this collection as a list of string elements, and a null collection
        /// is omitted from the XML.
        /// </summary>
        [Description("List of URLs to ping to test for Internet connection.")]
        public StringCollection PingList { get; set; }

        [Description("The interval to wait after starting a player before starting to ping for the Player. In milliseconds.")]
        public int RestartCoolOff { get; set; }

        [Description("The hash for the FTP SSL certificate on the server")]
        public string FtpCertHash { get; set; }

        public bool ClickToClose {  get; set; }

        /// <summary>
        /// Fills every property from Properties.Settings.Default. Each assignment is independent,
        /// so their order does not matter.
        /// </summary>
        public void CopyFromSettings()
        {
            X = Properties.Settings.Default.X;
            Y = Properties.Settings.Default.Y;
            Parameters = Properties.Settings.Default.Parameters;
            CommandPort = Properties.Settings.Default.CommandPort;
            CommandServer = Properties.Settings.Default.CommandServer;
            CommandTimeout = Properties.Settings.Default.CommandTimeout;
            ScreenIndex = Properties.Settings.Default.ScreenIndex;
            Gravity = Properties.Settings.Default.Gravity;
            RefreshInterval = Properties.Settings.Default.RefreshInterval;
            EnablePull = Properties.Settings.Default.EnablePull;
            PullServer = Properties.Settings.Default.PullServer;
            PullPort = Properties.Settings.Default.PullPort;
            PullUser = Properties.Settings.Default.PullUser;
            PullPassword = Properties.Settings.Default.PullPassword;
            PullFolder = Properties.Settings.Default.PullFolder;
            PullInterval = Properties.Settings.Default.PullInterval;
            StagingFolder = Properties.Settings.Default.StagingFolder;
            LiveFolder = Properties.Settings.Default.LiveFolder;
            ShowIcon = Properties.Settings.Default.ShowIcon;
            ClickToClose = Properties.Settings.Default.ClickToClose;
            PreviewInterval = Properties.Settings.Default.PreviewInterval;
            PreviewFile = Properties.Settings.Default.PreviewFile;
            PreviewServer = Properties.Settings.Default.PreviewServer;
            PreviewPort = Properties.Settings.Default.PreviewPort;
            PreviewUser = Properties.Settings.Default.PreviewUser;
            PreviewPassword = Properties.Settings.Default.PreviewPassword;
            AutoUpdate = Properties.Settings.Default.AutoUpdate;
            TempPath = Properties.Settings.Default.TempPath;
            Executable = Properties.Settings.Default.Executable;
            PingUrl = Properties.Settings.Default.PingUrl;
            PlayerFile = Properties.Settings.Default.PlayerFile;
            SetupUrl = Properties.Settings.Default.SetupUrl;
            PerDisplay = Properties.Settings.Default.PerDisplay;
            AutoRestartPlayer = Properties.Settings.Default.AutoRestartPlayer;
            DisplayMode = Properties.Settings.Default.DisplayMode;
            FtpKeepAlive = Properties.Settings.Default.FtpKeepAlive;
            DisablePreview = Properties.Settings.Default.DisablePreview;
            FtpMode = Properties.Settings.Default.FtpMode;
            // StringCollection is a reference type, so this shares the same collection object with
            // Properties.Settings.Default and copies no items.
            PingList = Properties.Settings.Default.PingList;
            RestartCoolOff = Properties.Settings.Default.RestartCoolOff;
            FtpCertHash = Properties.Settings.Default.FtpCertHash;
        }

        /// <summary>
        /// Writes every property into Properties.Settings.Default in memory only, without calling
        /// its Save method.
        /// </summary>
        public void CopyToSettings()
        {
            Properties.Settings.Default.X = X;
            Properties.Settings.Default.Y = Y;
            Properties.Settings.Default.Parameters = Parameters;
            Properties.Settings.Default.CommandPort = CommandPort;
            Properties.Settings.Default.CommandServer = CommandServer;
            Properties.Settings.Default.CommandTimeout = CommandTimeout;
            Properties.Settings.Default.ScreenIndex = ScreenIndex;
            Properties.Settings.Default.Gravity = Gravity;
            Properties.Settings.Default.RefreshInterval = RefreshInterval;
            Properties.Settings.Default.EnablePull = EnablePull;
            Properties.Settings.Default.PullServer = PullServer;
            Properties.Settings.Default.PullPort = PullPort;
            Properties.Settings.Default.PullUser = PullUser;
            Properties.Settings.Default.PullPassword = PullPassword;
            Properties.Settings.Default.PullFolder = PullFolder;
            Properties.Settings.Default.PullInterval = PullInterval;
            Properties.Settings.Default.StagingFolder = StagingFolder;
            Properties.Settings.Default.LiveFolder = LiveFolder;
            Properties.Settings.Default.ShowIcon = ShowIcon;
            Properties.Settings.Default.ClickToClose = ClickToClose;
            Properties.Settings.Default.PreviewInterval = PreviewInterval;
            Properties.Settings.Default.PreviewFile = PreviewFile;
            Properties.Settings.Default.PreviewServer = PreviewServer;
            Properties.Settings.Default.PreviewPort = PreviewPort;
            Properties.Settings.Default.PreviewUser = PreviewUser;
            Properties.Settings.Default.PreviewPassword = PreviewPassword;
            Properties.Settings.Default.AutoUpdate = AutoUpdate;
            Properties.Settings.Default.TempPath = TempPath;
            Properties.Settings.Default.Executable = Executable;
            Properties.Settings.Default.PingUrl = PingUrl;
            Properties.Settings.Default.PlayerFile = PlayerFile;
            Properties.Settings.Default.SetupUrl = SetupUrl;
            Properties.Settings.Default.PerDisplay = PerDisplay;
            Properties.Settings.Default.AutoRestartPlayer = AutoRestartPlayer;
            Properties.Settings.Default.DisplayMode = DisplayMode;
            Properties.Settings.Default.FtpKeepAlive = FtpKeepAlive;
            Properties.Settings.Default.DisablePreview = DisablePreview;
            Properties.Settings.Default.FtpMode = FtpMode;
            Properties.Settings.Default.PingList = PingList;
            Properties.Settings.Default.RestartCoolOff = RestartCoolOff;
            Properties.Settings.Default.FtpCertHash = FtpCertHash;
        }
    }
}
