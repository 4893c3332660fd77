/*
 * Defines database-mapped entity classes for visitors, options, publish progress, approvals,
 * schedules and access rights, along with the client code that talks to display players. The
 * entity classes use identity keys, foreign keys and JSON-ignored navigation properties.
 * AppRegistry keeps key/value settings in memory, loads them from an XML file when it is
 * constructed, and writes the whole list back only when SaveSettings is called. PublishLister and
 * PublishOperations use a text protocol over TCP in which every message ends with <EMS_EOT>.
 * PublishOperations also creates and probes FTP folders, calls an HTTP command server and formats
 * #FILE to #END index blocks. Display objects supply the TCP host and port and the FTP credentials
 * these calls use.
 */
namespace JalvoZo.Models {
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    /// <summary>
    /// A visitor entry with a database-generated ID; SeatID is a plain integer with no foreign-key
    /// attribute, so nothing in this class links it to another table.
    /// </summary>
    public class FbsVisitor {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key]
        public int ID { get; set; }
        public string Name { get; set; }
        public string PhoneNo { get; set; }
        public DateTime TimeStamp { get; set; }
        public int SeatID { get; set; }
    }
}

namespace JalvoZo.Models {
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Holds two timestamps in a row whose ID the database generates; nothing here limits the table
    /// to a single row.
    /// </summary>
    public class FbsVisitorSetting {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key]
        public int ID { get; set; }
        public DateTime LastAssignedSeat { get; set; }
        public DateTime LastVisitorTime { get; set; }
    }
}

namespace TELLERA {

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.Data;
    using System.Windows.Forms;

    /// <summary>
    /// Key/value settings store backed by an XML file; every read and write goes to RegList in
    /// memory, and the file changes only through SaveSettings, so callers must save after
    /// SetAppSetting, DeleteAppSetting or ClearAll to keep the change.
    /// </summary>
    public class AppRegistry {
        /// <summary>
        /// Path given to the constructor and used for both reading and writing; it never changes
        /// afterwards.
        /// </summary>
        private String SettingsFileName;
        /// <summary>
        /// Public and mutable, so callers can change it directly; keys are compared with ==, which
        /// is case-sensitive and ordinal, and the list can hold duplicate keys if the file does.
        /// </summary>
        public List<TELLERA.AppReg> RegList = new List<TELLERA.AppReg>();

        public AppRegistry(String strAppSettingFile) {
            SettingsFileName = strAppSettingFile;
            // Loads at once; a missing or unreadable file is swallowed and leaves RegList empty.
            ReadAppRegs();
        }

        public void SaveSettings() {
            WriteAppRegs();
        }

        public bool ContainsAppSetting(String regKey) {
            return RegList.Any(x => x.RegKey == regKey);
        }

        public String GetAppSetting(String regKey) {
            var result = RegList.FirstOrDefault(x => x.RegKey == regKey);
            // A missing key and a stored empty value both return an empty string; use
            // ContainsAppSetting to tell them apart.
            return result?.ValueStr ?? "";
        }

        public void SetAppSetting(String RegKey, String StrValue) {
            TELLERA.AppReg appAppReg = new TELLERA.AppReg();
            appAppReg.ValueStr = StrValue;
            SetAppSetting(RegKey, appAppReg);
        }

        /// <summary>
        /// Updates the first entry with this key or appends a new one; only ValueStr is copied, so
        /// value.RegKey is ignored, and a null value throws NullReferenceException.
        /// </summary>
        public void SetAppSetting(String regKey, TELLERA.AppReg value) {
            var item = RegList.FirstOrDefault(x => x.RegKey == regKey);
            if (item == null) {
                item = new TELLERA.AppReg() { RegKey = regKey };
                RegList.Add(item);
            }
            item.ValueStr = value.ValueStr;
        }

        public void DeleteAppSetting(String regKey) {
            // Removes every entry with the key, including duplicates loaded from the file.
            RegList.RemoveAll(x => x.RegKey == regKey);
        }

        protected void ReadAppRegs() {
            try {
                DataSet EMSData = new DataSet("AppRegistry");
                // ReadXml throws if the file is missing or malformed, and the catch below turns
                // that into no change, because RegList is cleared only after the read succeeds.
                EMSData.ReadXml(SettingsFileName);

                RegList.Clear();

                // Only the first table is read, whatever its name; rows need RegKey and ValueStr
                // columns, and a missing column throws midway, keeping the entries added so far.
                // Convert.ToString turns a DBNull cell into an empty string.
                foreach (DataRow dr in EMSData.Tables[0].Rows) {
                    TELLERA.AppReg eMSRegInfo = new TELLERA.AppReg();
                    eMSRegInfo.RegKey = Convert.ToString(dr["RegKey"]);
                    eMSRegInfo.ValueStr = Convert.ToString(dr["ValueStr"]);
                    RegList.Add(eMSRegInfo);
                }
            }
            catch (Exception) {
            }
        }

        protected void WriteAppRegs() {
            try {
                DataSet EMSData = new DataSet("AppRegistry");
                // The file is rebuilt from scratch each time as a DataSet named AppRegistry
                // holding one AppSetting table, which ReadAppRegs later reads back as Tables[0].
                DataTable RegistryTable = EMSData.Tables.Add("AppSetting");
                RegistryTable.Columns.Add("RegKey", System.Type.GetType("System.String"));
                RegistryTable.Columns.Add("ValueStr", System.Type.GetType("System.String"));
                foreach (TELLERA.AppReg eMSRegInfo in RegList) {
                    //Fill the table with data:
                    DataRow newRow = RegistryTable.NewRow();
                    newRow["RegKey"] = eMSRegInfo.RegKey;
                    // Null values are written as empty strings, so they come back empty after a
                    // reload.
                    newRow["ValueStr"] = eMSRegInfo.ValueStr ?? "";
                    RegistryTable.Rows.Add(newRow);
                }
                // Overwrites the whole file; any failure here or above is caught and discarded, so
                // a failed save is silent to the caller.
                EMSData.WriteXml(SettingsFileName);
            }
            catch (Exception ex) {
                _ = ex.Message;
            }
        }

        public void ClearAll() {
            // Clears memory only; the file keeps its entries until SaveSettings writes the empty
            // list.
            RegList.Clear();
        }
    }

    /// <summary>
    /// One setting row; AppRegistry matches on RegKey, and ValueStr is the only part SetAppSetting
    /// copies.
    /// </summary>
    public class AppReg {
        public String RegKey;
        public String ValueStr;
    }
}

namespace EmsCommandCenter {
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Per-company options row; DB_VERSION is a constant of the class while DbVersion is the stored
    /// value, and nothing in this class compares the two.
    /// </summary>
    public class EmsOptions {
        public const int DB_VERSION = 1;
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key]
        public int OptionID { get; set; }
        public int CompanyID { get; set; }
        [JsonIgnore]
        public virtual EmsCommandWeb.Data.Company Company { get; set; }
        [Display(Name = "Version")]
        public int DbVersion { get; set; }
        [Display(Name = "Offline Time Out (in minutes)")]
        public int OfflineTimeOutInMinutes { get; set; }
    }
}

namespace EmsCommandCenter {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Tracks one display within a publish run; both references are JSON-ignored, so serialized
    /// rows carry only the IDs, and Finish is nullable so a row can exist without a finish time.
    /// </summary>
    public class PublishDisplayInProgress {
        public int PublishID { get; set; }
        [JsonIgnore]
        [ForeignKey("PublishID")]
        public virtual PublishInProgress Publish { get; set; }
        public int DisplayID { get; set; }
        [JsonIgnore]
        [ForeignKey("DisplayID")]
        public virtual EmsDisplay Display { get; set; }
        public DateTime Start { get; set; }
        public DateTime? Finish { get; set; }
        public DisplayPublishPhases Phase { get; set; }
    }

    /// <summary>
    /// One publish run for a display group, with per-display progress in Displays; TotalFiles and
    /// CopiedFiles start at zero.
    /// </summary>
    public class PublishInProgress {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key]
        public int PublishID { get; set; }
        public int DisplayGroupID { get; set; }
        [JsonIgnore]
        [ForeignKey("DisplayGroupID")]
        public virtual EmsDisplayGroup DisplayGroup { get; set; }
        public int UserID { get; set; }
        public int TotalFiles { get; set; } = 0;
        public int CopiedFiles { get; set; } = 0;
        public DateTime Start { get; set; }
        public DateTime? Finish { get; set; }
        public PublishPhases Phase { get; set; }
        /// <summary>
        /// Not initialized here, so it stays null unless assigned.
        /// </summary>
        public List<PublishDisplayInProgress> Displays {get;set;}
    }
}

namespace EmsCommandCenter {
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Approval record for a display group, built either with the empty constructor or from a
    /// DataRow.
    /// </summary>
    public class EmsApproval {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key]
        public int ApprovalID { get; set; }
        public int DisplayGroupID { get; set; }
        [JsonIgnore]
        [ForeignKey("DisplayGroupID")]
        public virtual EmsDisplayGroup DisplayGroup { get; set; }
        public int ApprovedByID { get; set; }
        public DateTime ApprovalTime { get; set; }
        public int ApprovalLevel { get; set; }
        public int OriginalLevel { get; set; }
        public string FilePath { get; set; }
        public bool Rejected { get; set; }

        public EmsApproval() {
        }

        /// <summary>
        /// Every named column must exist in the row, since the DataRow indexer throws
        /// ArgumentException for an unknown column; each value goes through SqlExtract, with
        /// DateTime.Now and false passed along for ApprovalTime and Rejected.
        /// </summary>
        public EmsApproval(DataRow row) {
            ApprovalID = JalvoZo.Models.SqlExtract.GetInt32(row["ApprovalID"]);
            DisplayGroupID = JalvoZo.Models.SqlExtract.GetInt32(row["DisplayGroupID"]);
            ApprovedByID = JalvoZo.Models.SqlExtract.GetInt32(row["ApprovedByID"]);
            ApprovalTime = JalvoZo.Models.SqlExtract.GetDateTime(row["ApprovalTime"], DateTime.Now);
            ApprovalLevel = JalvoZo.Models.SqlExtract.GetInt32(row["ApprovalLevel"]);
            OriginalLevel = JalvoZo.Models.SqlExtract.GetInt32(row["OriginalLevel"]);
            FilePath = JalvoZo.Models.SqlExtract.GetString(row["FilePath"]);
            Rejected = JalvoZo.Models.SqlExtract.GetBoolean(row["Rejected"], false);
        }
    }

    /// <summary>
    /// Carries the ID of the display group a publish event concerns.
    /// </summary>
    public class PublishEventArgs : EventArgs {
        public int DisplayGroupID;

        public PublishEventArgs(int displayGroupID) {
            DisplayGroupID = displayGroupID;
        }
    }}

namespace EmsCommandCenter {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Sockets;
    using System.Net;
    using System.Text;

    /// <summary>
    /// One entry from a player's FILE listing; PublishLister fills the fields and leaves them at
    /// their defaults when a field is absent or fails to parse.
    /// </summary>
    public class PublishFile {
        public String File;
        public long Size;
        public DateTime LastWrite;
        public String Checksum;
    }

    /// <summary>
    /// Client side of the listing conversation with a player: send Command followed by
    /// &lt;EMS_EOT&gt;, then collect FILE entries and the player version until the player says END
    /// or closes. StartToEnd does this synchronously; Start runs the same exchange through
    /// BeginWrite and BeginRead callbacks and raises Process when done.
    /// </summary>
    public class PublishLister {
        public TcpClient Client = null;
        public NetworkStream Stream = null;
        /// <summary>
        /// Received text not yet consumed; a message split across reads waits here until its
        /// &lt;EMS_EOT&gt; arrives.
        /// </summary>
        public String Data;
        public byte[] Buffer = null;
        public String Command = null;
        public List<PublishFile> Files = null;
        /// <summary>
        /// Set when connecting or the synchronous conversation fails; Start and StartToEnd then
        /// return without doing anything.
        /// </summary>
        public bool Dead = false;
        /// <summary>
        /// Raised with no arguments when the asynchronous conversation ends, on END or when the
        /// server closes; Files and ClientVersion are complete only then.
        /// </summary>
        public event ProcessHandler Process;

        public class VersionInfo {
            /// <summary>
            /// Version parsed from an EMS PLAYER message; both parts stay 0 if none arrives.
            /// </summary>
            public int Release = 0, Level = 0;
        }
        public VersionInfo ClientVersion = new VersionInfo();

        public PublishLister(String host, int port, String command) {
            Init(host, port, command);
        }


        /// <summary>
        /// Connects immediately; if TcpClient throws, Dead is set and Stream, Buffer, Files and the
        /// rest keep their earlier values, which are null after construction.
        /// </summary>
        public void Init(String host, int port, String command) {
            try {
                this.Client = new TcpClient(host, port);
                this.Stream = this.Client.GetStream();
                this.Data = String.Empty;
                // Each read takes at most 512 bytes, so long messages arrive in several pieces and
                // are joined in Data.
                this.Buffer = new byte[512];
                this.Command = command;
                this.Files = new List<PublishFile>();
                this.Dead = false;
            }
            catch {
                this.Dead = true;
            }
        }

        // Synchronous conversation: send command, read responses until END or the server closes
        public void StartToEnd() {
            if (this.Dead) {
                return;
            }
            try {
                Byte[] data = System.Text.Encoding.ASCII.GetBytes(this.Command + "<EMS_EOT>");
                Logger.WriteLog("Lister", $"write");
                this.Stream.Write(data, 0, data.Length);
                Logger.WriteLog("Lister", $"reading");
                // Blocks until data arrives; a return of 0 means the server closed, which ends the
                // outer loop.
                int i = this.Stream.Read(this.Buffer, 0, this.Buffer.Length);
                while (i > 0) {
                    Logger.WriteLog("Lister", $"data");
                    this.Data += System.Text.Encoding.ASCII.GetString(this.Buffer, 0, i);
                    int idx = this.Data.IndexOf("<EMS_EOT>");
                    // Handles every complete message in the buffer before reading again, since one
                    // read can carry several.
                    while (idx >= 0) {
                        // CR/LF pairs are removed anywhere in the message; the upper-cased copy is
                        // used only to match the message type, while values are taken from the raw
                        // text so file names keep their case.
                        String rawresponse = this.Data.Substring(0, idx).Replace("\r\n", "");
                        string response = rawresponse.ToUpper();
                        Logger.WriteLog("Lister", $"Found: {response}");
                        Console.WriteLine(response);
                        if (response.StartsWith("END")) {
                            Logger.WriteLog("Lister", $"DONE");
                            // END is the only path that closes the client here, and the return
                            // skips any messages still left in Data.
                            this.Client.Close();
                            return;
                        }
                        else if (response.StartsWith("FILE")) {
                            // Fields are separated by |: [1] is the file name, [2] the size, and
                            // [3] and [4] are times. For FILE|clip.mp4|2048 the file is clip.mp4,
                            // the size is 2048 and LastWrite keeps its default; an unparsable size
                            // gives 0, because TryParse sets its out value on failure.
                            var parsed = rawresponse.Split('|');
                            PublishFile pf = new PublishFile();
                            if (parsed.Length > 1)
                                pf.File = parsed[1];
                            if (parsed.Length > 2)
                                Int64.TryParse(parsed[2], out pf.Size);
                            // Tries month-first patterns in 24-hour and 12-hour form with the
                            // current culture, then general parsing; if all of them fail,
                            // LastWrite is DateTime.MinValue and the value is logged.
                            if (parsed.Length > 3) {
                                // Try M/d/yyyy formats first, then fall back to general parsing
                                if (!DateTime.TryParseExact(parsed[3], new[] { "M/d/yyyy HH:mm:ss", "M/d/yyyy hh:mm:ss tt" }, null, System.Globalization.DateTimeStyles.None, out pf.LastWrite) &&
                                    !DateTime.TryParse(parsed[3], out pf.LastWrite)) {
                                    Logger.WriteLog("DEBUG", "{0} has no date: {1}", parsed[1], parsed[3]);
                                }
                            }
                            // A fifth field also goes into LastWrite and replaces the value from
                            // [3]; if it fails to parse, LastWrite becomes DateTime.MinValue even
                            // when [3] parsed.
                            if (parsed.Length > 4) {
                                if (!DateTime.TryParse(parsed[4], out pf.LastWrite)) {
                                    Logger.WriteLog("DEBUG", "{0} has no date: {1}", parsed[1], parsed[4]);
                                }
                            }
                            this.Files.Add(pf);
                        }
                        else if (response.StartsWith("EMS")) {
                            // Version text is read from the raw message, and PLAYER is matched
                            // case-sensitively. For EMS PLAYER 3.12, Release reads the leading
                            // digits as 3, the next character is skipped and Level reads 12; a
                            // version with no separator leaves Level at 0.
                            var parsed = rawresponse.Split(' ');
                            if (parsed.Length > 1 && parsed[1] == "PLAYER" && parsed.Length > 2) {
                                Logger.WriteLog("Lister", $"Get version");
                                this.ClientVersion.Release = 0;
                                this.ClientVersion.Level = 0;

                                int i1 = 0;
                                for (; i1 < parsed[2].Length && char.IsDigit(parsed[2][i1]); i1++) {
                                    this.ClientVersion.Release *= 10;
                                    this.ClientVersion.Release += parsed[2][i1] - '0';
                                }
                                i1++;
                                Logger.WriteLog("Lister", $"Get subversion");
                                for (; i1 < parsed[2].Length && char.IsDigit(parsed[2][i1]); i1++) {
                                    this.ClientVersion.Level *= 10;
                                    this.ClientVersion.Level += parsed[2][i1] - '0';
                                }
                                Logger.WriteLog("Lister", $"Get version done");
                            }

                            // Every EMS message, with or without a version, is answered by sending
                            // the command again followed by <EMS_EOT>.
                            String message = this.Command + "<EMS_EOT>";
                            Byte[] ack = System.Text.Encoding.ASCII.GetBytes(message);
                            this.Stream.Write(ack, 0, ack.Length);
                            Console.WriteLine("Sent: {0}", message);
                        }
                        else {
                            Console.WriteLine(response);
                        }
                        // Drops the handled message and its terminator, then looks for the next
                        // one.
                        this.Data = this.Data.Substring(idx + "<EMS_EOT>".Length);
                        idx = this.Data.IndexOf("<EMS_EOT>");
                    }
                    Logger.WriteLog("Lister", $"reading");
                    i = this.Stream.Read(this.Buffer, 0, this.Buffer.Length);
                }
                Logger.WriteLog("Lister", $"QUIT");
            }
            catch {
                // Any failure, including a write or read on a dropped connection, marks the lister
                // dead; Files keeps what was parsed so far.
                this.Dead = true;
            }
        }

        /// <summary>
        /// Begins the asynchronous exchange and returns at once; errors thrown here are swallowed
        /// without setting Dead, and completion is signalled only through Process.
        /// </summary>
        public void Start() {
            if (this.Dead) {
                return;
            }
            try {
                Byte[] data = System.Text.Encoding.ASCII.GetBytes(this.Command + "<EMS_EOT>");
                this.Stream.BeginWrite(data, 0, data.Length, new AsyncCallback(Stream_Write), null);
            }
            catch {
            }
        }

        /// <summary>
        /// Write callback: ends the write and starts the first read even if EndWrite failed.
        /// </summary>
        public void Stream_Write(IAsyncResult result) {
            if (result.IsCompleted) {
                try {
                    this.Stream.EndWrite(result);
                }
                catch {
                    // Abort
                }
                try {
                    this.Stream.BeginRead(this.Buffer, 0, this.Buffer.Length, new AsyncCallback(Stream_Read), null);
                }
                catch {
                    // Abort
                }
            }
        }

        /// <summary>
        /// Read callback: processes messages the same way StartToEnd does, then re-arms itself with
        /// another BeginRead. It runs on a callback thread, so Data, Files and ClientVersion change
        /// off the caller's thread.
        /// </summary>
        public void Stream_Read(IAsyncResult result) {
            if (result.IsCompleted) {
                try {
                    int i = this.Stream.EndRead(result);
                    // Zero bytes means the server closed; the client is closed, Process is raised
                    // and no further read is started.
                    if (i == 0) {
                        this.Client.Close();
                        if (Process != null) {
                            this.Process();
                        }
                        return;
                    }
                    this.Data += System.Text.Encoding.ASCII.GetString(this.Buffer, 0, i);
                    int idx = this.Data.IndexOf("<EMS_EOT>");
                    while (idx >= 0) {
                        String rawresponse = this.Data.Substring(0, idx).Replace("\r\n", "");
                        string response = rawresponse.ToUpper();
                        Console.WriteLine(response);
                        if (response.StartsWith("END")) {
                            this.Client.Close();
                            if (Process != null) {
                                this.Process();
                            }
                            return;
                        }
                        else if (response.StartsWith("FILE")) {
                            var parsed = rawresponse.Split('|');
                            PublishFile pf = new PublishFile();
                            if (parsed.Length > 1)
                                pf.File = parsed[1];
                            if (parsed.Length > 2)
                                Int64.TryParse(parsed[2], out pf.Size);
                            // Unlike StartToEnd, only the fourth field is read here and only with
                            // general date parsing; a fifth field is ignored.
                            if (parsed.Length > 3)
                                DateTime.TryParse(parsed[3], out pf.LastWrite);
                            this.Files.Add(pf);
                        }
                        else if (response.StartsWith("EMS")) {
                            var parsed = rawresponse.Split(' ');
                            if (parsed.Length > 1 && parsed[1] == "PLAYER" && parsed.Length > 2) {
                                this.ClientVersion.Release = 0;
                                this.ClientVersion.Level = 0;

                                int i1 = 0;
                                for (; i1 < parsed[2].Length && char.IsDigit(parsed[2][i1]); i1++) {
                                    this.ClientVersion.Release *= 10;
                                    this.ClientVersion.Release += parsed[2][i1] - '0';
                                }
                                i1++;
                                for (; i1 < parsed[2].Length && char.IsDigit(parsed[2][i1]); i1++) {
                                    this.ClientVersion.Level *= 10;
                                    this.ClientVersion.Level += parsed[2][i1] - '0';
                                }
                            }

                            String message = this.Command + "<EMS_EOT>";
                            Byte[] ack = System.Text.Encoding.ASCII.GetBytes(message);
                            // The acknowledgement is written synchronously from inside the
                            // callback.
                            this.Stream.Write(ack, 0, ack.Length);
                            Console.WriteLine("Sent: {0}", message);
                        }
                        else {
                            Console.WriteLine(response);
                        }
                        this.Data = this.Data.Substring(idx + "<EMS_EOT>".Length);
                        idx = this.Data.IndexOf("<EMS_EOT>");
                    }
                }
                catch {
                    // Abort
                }
            }
            // Reached after every path that does not return, including after a caught error, so
            // reading continues until END, a zero-byte read, or BeginRead itself throws.
            try {
                this.Stream.BeginRead(this.Buffer, 0, this.Buffer.Length, new AsyncCallback(Stream_Read), null);
            }
            catch {
                // Abort
            }
        }
    }
}

namespace EmsCommandCenter {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Net.Http;
    using System.Net.Sockets;
    using System.Text.Json;
    using System.Threading.Tasks;
    using EmsCommandCenter.EMS.Operations;

    /// <summary>
    /// Static helpers for reaching a display: FTP folder creation and probing, TCP messages to the
    /// player's control port, HTTP calls to the command server, and building index blocks.
    /// </summary>
    public class PublishOperations {
        /// <summary>
        /// Terminator appended to every TCP message and searched for in replies; PublishLister uses
        /// the same literal.
        /// </summary>
        public const String EMS_EOT = "<EMS_EOT>";

        /// <summary>
        /// Creates the folder and all its parents on the display's FTP server, topmost first.
        /// GetDirectoryName strips the last segment, so for a/b/c the calls run for a, then a/b,
        /// then a/b/c; the first failure returns false and stops the chain.
        /// </summary>
        public static bool CreateDir(Uri baseUri, EmsDisplay display, string folder) {
            string afterParent = Path.GetDirectoryName(folder);
            if (!String.IsNullOrEmpty(afterParent)) {
                if (!CreateDir(baseUri, display, afterParent)) {
                    return false;
                }
            }

            // The folder is resolved against baseUri by standard relative-URI rules, so baseUri
            // needs a trailing slash or its last segment is replaced.
            WebRequest requestDir = WebRequest.Create(new Uri(baseUri, folder));
            requestDir.Credentials = new NetworkCredential(display.FtpUid, display.FtpPwd);
            requestDir.Method = WebRequestMethods.Ftp.ListDirectory;

            // Listing the folder serves as an existence check; any exception, not only a missing
            // folder, leads to a MakeDirectory attempt.
            try {
                using (requestDir.GetResponse()) {
                }
            }
            catch (Exception) {
                WebRequest req = WebRequest.Create(new Uri(baseUri, folder));
                req.Credentials = new NetworkCredential(display.FtpUid, display.FtpPwd);
                req.Method = WebRequestMethods.Ftp.MakeDirectory;
                try {
                    using (req.GetResponse()) {
                    }
                }
                catch (Exception ex2) {
                    // Logs and reports failure; the caller gets false and no exception.
                    Logger.WriteLog("ems", ex2);
                    return false;
                }
            }
            return true;
        }

        public static async Task SendCmdToScr(EmsDisplay display, String command) {
            // Builds a semicolon-separated header with the display name in upper case; the reply
            // text from SendMsgToScr is discarded.
            string message = $"TO:EMSSCREEN;SCRNAME:{display.DisplayName.ToUpper()};CMD:{command}";
            await SendMsgToScr(display, message);
        }

        public static async Task<String> SendMsgToScr(EmsDisplay display, String message) {
            return await SendMsgToScr(display, message, false);
        }

        /// <summary>
        /// Opens a new TCP connection for each call, and connection errors from TcpClient propagate
        /// to the caller. When waitResult is false, the returned text is whatever the player sent
        /// before the message was written, not a reply to it.
        /// </summary>
        public static async Task<String> SendMsgToScr(EmsDisplay display, String message, bool waitResult) {
            message += EMS_EOT;
            
            TcpClient client = new TcpClient(display.ControlHost, display.ControlPort);
            Byte[] data = System.Text.Encoding.ASCII.GetBytes(message);
            String responseData = String.Empty;
            using (NetworkStream stream = client.GetStream()) {
                Byte[] readData = new Byte[256];
                // Clear garbage
                int retry = 0;
                // Reads the player's opening text until it contains <EMS_EOT>, with at most 50
                // reads and a 100 ms pause after each, so at most about 5 seconds of pauses. Each
                // ReadAsync waits without a timeout, and a closed connection returns 0 bytes,
                // which adds nothing.
                while (retry++ < 50 && !responseData.Contains(PublishOperations.EMS_EOT)) {
                    int i = await stream.ReadAsync(readData, 0, readData.Length);
                    responseData += Encoding.ASCII.GetString(readData, 0, i);
                    System.Threading.Thread.Sleep(100);
                }
                // The message is written only after the opening text has arrived or the retries
                // have run out.
                await stream.WriteAsync(data, 0, data.Length);
                Console.WriteLine("Sent: {0}", message);

                if (waitResult) {
                    // Receive the response.
                    responseData = string.Empty;
                    retry = 0;
                    // Same bounded loop as above, now collecting the reply to the message.
                    while (retry++ < 50 && !responseData.Contains(PublishOperations.EMS_EOT)) {
                        int i = await stream.ReadAsync(readData, 0, readData.Length);
                        responseData += Encoding.ASCII.GetString(readData, 0, i);
                        if (waitResult) {
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                }
                client.Close();
            }

            // Audit entries are written after the connection closes, and only if nothing above
            // threw.
            AuditTrail.WriteLog("PUBLISH", "----");
            AuditTrail.WriteLog("PUBLISH", "Publish Command: {0}", display.DisplayName);

            return responseData;
        }

        /// <summary>
        /// Posts the command as ASCII plain text to the command server's /command endpoint with the
        /// display's ID in the query. Returns false without sending when no server address is set,
        /// and true only when the body is exactly OK, case-sensitive and untrimmed.
        /// </summary>
        public static async Task<bool> SendViaWeb(EmsDisplay display, String command) {
            if (GlobalSettings.CommandServerAddress == null) {
                return false;
            }
            using (var content = new StringContent(command, Encoding.ASCII, "text/plain")) {
                HttpClient client = new HttpClient();
                UriBuilder builder = new UriBuilder(GlobalSettings.CommandServerAddress + "/command");
                // Setting Query replaces any query already present in CommandServerAddress.
                builder.Query = "DisplayID=" + display.DisplayID;
                // Placeholders are numbered out of order: {1} is the command and {0} the URI.
                Logger.WriteLog("Command", "Sending {1} to {0}", builder.Uri, command);
                try {
                    using (HttpResponseMessage response = await client.PostAsync(builder.Uri, content)) {
                        string result = await response.Content.ReadAsStringAsync();
                        Logger.WriteLog("Command", "Display: {0}, Command: {1}, Result: {2}", display.DisplayID, command, result);
                        return (result == "OK") ? true : false;
                    }
                }
                catch (Exception e) {
                    Logger.WriteLog("Command", e);

                    return false;
                }
            }
        }

        /// <summary>
        /// Checks for a remote file by asking for its timestamp; any exception, including a network
        /// or login failure, gives false, so false does not prove the file is missing.
        /// </summary>
        public static bool Exists(EmsDisplay display, Uri uri) {
            WebRequest requestDir = WebRequest.Create(uri);
            requestDir.Credentials = new NetworkCredential(display.FtpUid, display.FtpPwd);
            requestDir.Method = WebRequestMethods.Ftp.GetDateTimestamp;

            try {
                using (requestDir.GetResponse()) {
                }
            }
            catch (Exception) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Asks the command server to publish with a GET to /publish. True means a response
        /// arrived, whatever its status code, since the status is only logged; false means no
        /// address is set or the request threw.
        /// </summary>
        public static async Task<bool> Publish() {
            if (GlobalSettings.CommandServerAddress == null) {
                return false;
            }
            HttpClient client = new HttpClient();
            UriBuilder builder = new UriBuilder(GlobalSettings.CommandServerAddress + "/publish");
            Logger.WriteLog("Publish", builder.Uri.ToString());
            try {
                using (HttpResponseMessage response = await client.GetAsync(builder.Uri)) {
                    Logger.WriteLog("Publish", response.StatusCode.ToString());
                    return true;
                }
            }
            catch (Exception e) {
                Logger.WriteLog("Publish", e);
                return false;
            }
        }

        /// <summary>
        /// Appends one block: a #FILE line, then File, Size and Time lines, optional Checksum,
        /// ValidFrom and ValidTill lines, and #END. Times use the sortable s pattern,
        /// yyyy-MM-ddTHH:mm:ss with no offset, and Checksum is omitted when null or empty.
        /// </summary>
        public static void WriteIndex(StringBuilder index, string file, long length, DateTime lastWrite, string checksum, DateTime? validFrom = null, DateTime? validTill = null) {
            index.AppendLine("#FILE");
            index.Append("File=");
            index.AppendLine(file);
            index.Append("Size=");
            index.AppendLine(length.ToString());
            index.Append("Time=");
            index.AppendLine(lastWrite.ToString("s"));
            if (!string.IsNullOrEmpty(checksum)) {
                index.Append("Checksum=");
                index.AppendLine(checksum);
            }
            if (validFrom.HasValue) {
                index.Append("ValidFrom=");
                index.AppendLine(validFrom.Value.ToString("s"));
            }
            if (validTill.HasValue) {
                index.Append("ValidTill=");
                index.AppendLine(validTill.Value.ToString("s"));
            }
            index.AppendLine("#END");
        }

        public static void WriteIndex(StringBuilder index, string file, EmsFileInfo info, FileDirObject fdo) {
            // A null fdo yields no validity lines.
            WriteIndex(index, file, info.Length, info.LastWriteTime, info.Checksum, fdo?.ValidFrom, fdo?.ValidTill);
        }

        /// <summary>
        /// Builds the same block text as the StringBuilder overload but stores it under the file
        /// name, replacing any earlier block for that file; a format change must be made in both
        /// places.
        /// </summary>
        public static void WriteIndex(Dictionary<string, string> indexDict, string file, EmsFileInfo info, FileDirObject fdo) {
            StringBuilder index = new StringBuilder();
            index.AppendLine("#FILE");
            index.Append("File=");
            index.AppendLine(file);
            index.Append("Size=");
            index.AppendLine(info.Length.ToString());
            index.Append("Time=");
            index.AppendLine(info.LastWriteTime.ToString("s"));
            if (!string.IsNullOrEmpty(info.Checksum)) {
                index.Append("Checksum=");
                index.AppendLine(info.Checksum);
            }
            if (fdo?.ValidFrom != null) {
                index.Append("ValidFrom=");
                index.AppendLine(fdo?.ValidFrom?.ToString("s"));
            }
            if (fdo?.ValidTill != null) {
                index.Append("ValidTill=");
                index.AppendLine(fdo?.ValidTill?.ToString("s"));
            }
            index.AppendLine("#END");

            if (!indexDict.ContainsKey(file)) {
                indexDict.Add(file, index.ToString());
            }
            else {
                indexDict[file] = index.ToString();
            }
        }
    }
}

namespace EmsCommandCenter {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data;
    using JalvoZo.Models;

    /// <summary>
    /// Links one schedule to one display with its own Enabled flag and a playlist of at most 255
    /// characters; the navigation properties are JSON-ignored.
    /// </summary>
    public class EmsScheduleDisplay {
        public int ScheduleID { get; set; }
        public int DisplayID { get; set; }
        public bool Enabled { get; set; }
        [StringLength(255)]
        public String Playlist { get; set; }

        [System.Text.Json.Serialization.JsonIgnore]
        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("ScheduleID")]
        public virtual EmsScheduleBase Schedule { get; set; }

        [System.Text.Json.Serialization.JsonIgnore]
        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("DisplayID")]
        public virtual EmsDisplay Display { get; set; }
    }

    /// <summary>
    /// A schedule for a display group with times, dates and priority, plus per-display entries in
    /// Displays.
    /// </summary>
    public class EmsScheduleBase {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key]
        public Int32 ScheduleID { get; set; }
        public Int32 DisplayGroupID { get; set; }

        [System.Text.Json.Serialization.JsonIgnore]
        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("DisplayGroupID")]
        public virtual EmsDisplayGroup DisplayGroup { get; set; }
        public String ScheduleName { get; set; }
        [StringLength(255)]
        public String Playlist { get; set; }
        public Boolean Enabled { get; set; }
        public Boolean AllowPlaylistReplacement { get; set; }
        public Boolean MakePlayerTopMost { get; set; }
        public Int32 Priority { get; set; }
        public String Description { get; set; }
        public System.DateTime StartTime { get; set; }
        public System.DateTime StopTime { get; set; }
        public System.DateTime StartDate { get; set; }
        public System.DateTime StopDate { get; set; }
        /// <summary>
        /// Defaults to 255; the DataRow constructor uses the same value when the column is absent
        /// and also passes 255 to SqlExtract when it is present.
        /// </summary>
        public Int32 RecurDayOfWeek { get; set; } = 255;
        public int TouchTimeout { get; set; }
        public int Checkpoints { get; set; }

        public virtual List<EmsScheduleDisplay> Displays { get; set; }

        /// <summary>
        /// Copies every scalar field, ScheduleID included, but not DisplayGroup or Displays, so the
        /// target keeps its own navigation data.
        /// </summary>
        public void CopyFrom(EmsScheduleBase value) {
            this.ScheduleID = value.ScheduleID;
            this.ScheduleName = value.ScheduleName;
            this.DisplayGroupID = value.DisplayGroupID;
            this.Playlist = value.Playlist;
            this.Enabled = value.Enabled;
            this.AllowPlaylistReplacement = value.AllowPlaylistReplacement;
            this.MakePlayerTopMost = value.MakePlayerTopMost;
            this.Priority = value.Priority;
            this.Description = value.Description;
            this.StartTime = value.StartTime;
            this.StopTime = value.StopTime;
            this.StartDate = value.StartDate;
            this.StopDate = value.StopDate;
            this.RecurDayOfWeek = value.RecurDayOfWeek;
            this.TouchTimeout = value.TouchTimeout;
            this.Checkpoints = value.Checkpoints;
        }

        public EmsScheduleBase() {
        }
        /// <summary>
        /// Every column except RecurDayOfWeek must be present, because the DataRow indexer throws
        /// for unknown columns; RecurDayOfWeek is checked first so tables without it still load.
        /// The start values pass DateTime.MinValue and the stop values pass DateTime.MaxValue in
        /// their SqlExtract calls.
        /// </summary>
        public EmsScheduleBase(DataRow dr) {
            this.ScheduleID = SqlExtract.GetInt32(dr["ScheduleID"]);
            this.DisplayGroupID = SqlExtract.GetInt32(dr["DisplayGroupID"]);
            this.ScheduleName = SqlExtract.GetString(dr["ScheduleName"]);
            this.Playlist = SqlExtract.GetString(dr["Playlist"]);
            this.Enabled = SqlExtract.GetBoolean(dr["Enabled"], false);
            this.AllowPlaylistReplacement = SqlExtract.GetBoolean(dr["AllowPlaylistReplacement"], false);
            this.MakePlayerTopMost = SqlExtract.GetBoolean(dr["MakePlayerTopMost"], false);
            this.Priority = SqlExtract.GetInt32(dr["Priority"]);
            this.Description = SqlExtract.GetString(dr["Description"]);
            this.StartTime = SqlExtract.GetDateTime(dr["StartTime"], DateTime.MinValue);
            this.StopTime = SqlExtract.GetDateTime(dr["StopTime"], DateTime.MaxValue);
            this.StartDate = SqlExtract.GetDateTime(dr["StartDate"], DateTime.MinValue);
            this.StopDate = SqlExtract.GetDateTime(dr["StopDate"], DateTime.MaxValue);
            this.RecurDayOfWeek = dr.Table.Columns.Contains("RecurDayOfWeek") ? SqlExtract.GetInt32(dr["RecurDayOfWeek"], 255) : 255;
            this.TouchTimeout = SqlExtract.GetInt32(dr["TouchTimeout"], 0);
            this.Checkpoints = SqlExtract.GetInt32(dr["Checkpoints"]);
        }
    }
}

namespace EmsCommandCenter {
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// A command entry for an access group; Command is limited to 64 characters and Flags is free
    /// text.
    /// </summary>
    public class AccessPower {
        public int AccessGroupID { get; set; }
        public AccessGroup AccessGroup { get; set; }

        [MaxLength(64)]
        public string Command { get; set; }
        public string Flags { get; set; }

    }
}
