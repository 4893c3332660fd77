/*
 * Runs a small always-on-top status widget that supervises a separate player process and keeps its
 * content and program files in step with a server. A ping worker launches the player and checks it
 * over a TCP command port using <EMS_EOT>-framed messages. It restarts the player when it stops
 * answering, reports to a ping URL and colours the lamp. A pull worker uses PlayerClient, which
 * puts HTTP(S), FTP, FTP over TLS and SFTP behind one set of calls, to download index files and
 * the entries they list, then stages content and asks the player to publish it, or copies program
 * updates over the player's folder. The two workers share the player process, the updateInProgress
 * flag, PlayerVersion, the staging folder and its publish marker file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Management;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using EmsCommandCenter;
using EmsCommandLib.EMS.Response;
using Renci.SshNet;
using CommandCenter = EmsCommandCenter;
using Utilities = EmsCommandCenter.EmsAppData;

namespace DalteZo
{
    public class FormMonitor : Form
    {
        /// <summary>
        /// Flag values for the Win32 SetWindowPos call; pairs that share a value (SWP_DRAWFRAME and
        /// SWP_FRAMECHANGED, SWP_NOOWNERZORDER and SWP_NOREPOSITION) are aliases, so either name
        /// sends the same bit. FormMonitor_Load passes only SWP_NOREDRAW.
        /// </summary>
        [Flags]
        public enum SetWindowPosFlags : uint
        {
            SWP_NOSIZE = 0x0001,
            SWP_NOMOVE = 0x0002,
            SWP_NOZORDER = 0x0004,
            SWP_NOREDRAW = 0x0008,
            SWP_NOACTIVATE = 0x0010,
            SWP_ASYNCWINDOWPOS = 0x4000,
            SWP_DEFERERASE = 0x2000,
            SWP_DRAWFRAME = 0x0020,
            SWP_FRAMECHANGED = 0x0020,
            SWP_HIDEWINDOW = 0x0080,
            SWP_NOCOPYBITS = 0x0100,
            SWP_NOOWNERZORDER = 0x0200,
            SWP_NOREPOSITION = 0x0200,
            SWP_NOSENDCHANGING = 0x0400,
            SWP_SHOWWINDOW = 0x0040
        }

        /// <summary>
        /// FormMonitor_Load calls this with X and Y of 0 and without SWP_NOMOVE, so it moves the
        /// native window to 0,0 and sets its size; the Left and Top assignments that follow give
        /// the final place.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        class FtpWebClient : WebClient
        {
            bool enableSsl;
            public FtpWebClient(bool _enableSsl)
            {
                enableSsl = _enableSsl;
            }

            /// <summary>
            /// WebClient calls this for every upload or download, so the settings are read fresh
            /// for each transfer.
            /// </summary>
            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest request = base.GetWebRequest(address);
                if (request is HttpWebRequest)
                    ((HttpWebRequest)request).KeepAlive = Properties.Settings.Default.FtpKeepAlive;
                if (request is FtpWebRequest)
                {
                    ((FtpWebRequest)request).KeepAlive = Properties.Settings.Default.FtpKeepAlive;
                    ((FtpWebRequest)request).EnableSsl = enableSsl;
                }
                return request;
            }
        }

        /// <summary>
        /// Transfer client whose transport is picked by the FtpMode setting, which is read in the
        /// constructor and again in every call. The constructor fills only the fields its mode
        /// uses, so the setting must not change between construction and use. The callers in this
        /// form create one inside a using block for each pull cycle, playlist upload or preview
        /// upload.
        /// </summary>
        public class PlayerClient : IDisposable
        {
            WebClient webClient;
            Uri baseUri;

            ConnectionInfo ci;
            SftpClient sftpClient;

            /// <summary>
            /// Static, so the certificate callback is attached at most once however many clients
            /// are created, because ServicePointManager applies it to the whole process.
            /// </summary>
            static bool HandlerAdded = false;
            /// <summary>
            /// Remote folder prefix for SFTP paths, set only in the SFTP branch; the other modes
            /// fold the folder into baseUri instead.
            /// </summary>
            readonly string Folder;

            // HTTP API
            bool LoggedIn = false;
            /// <summary>
            /// Credentials kept only by the HTTP modes so the first transfer can log in lazily;
            /// once LoggedIn is true it stays true for the life of this instance.
            /// </summary>
            string User;
            string Password;

            /// <summary>
            /// Trims slashes from folder and appends exactly one trailing slash unless it ends up
            /// empty, so "/content/" becomes "content/" and "" stays "". The trailing slash matters
            /// because new Uri(baseUri, file) replaces the last path segment of a base that does
            /// not end in one.
            /// </summary>
            public PlayerClient(string server, int port, string folder, string user, string password)
            {
                folder = folder.Trim('/');
                if (!string.IsNullOrEmpty(folder))
                    folder += "/";

                switch (Properties.Settings.Default.FtpMode)
                {
                    case FtpModeType.Https:
                    case FtpModeType.Http:
                        this.User = user;
                        this.Password = password;
                        string scheme = (Properties.Settings.Default.FtpMode == FtpModeType.Https) ? "https://" : "http://";
                        GlobalSettings.CommandServerAddress = scheme + server + ":" + port + "/api";
                        this.baseUri = new Uri(scheme + server + ":" + port + "/api2/" + folder + "monitor/");
                        break;
                    case FtpModeType.Ftp:
                        webClient = new FtpWebClient(false);
                        webClient.Headers.Add("User-Agent", "DalteZo");
                        webClient.Credentials = new NetworkCredential(user, password);
                        baseUri = new Uri("ftp://" + server + ":" + port + "/" + folder);
                        break;
                    case FtpModeType.FtpOverTls:
                        webClient = new FtpWebClient(true);
                        webClient.Headers.Add("User-Agent", "DalteZo");
                        webClient.Credentials = new NetworkCredential(user, password);
                        baseUri = new Uri("ftp://" + server + ":" + port + "/" + folder);

                        // The certificate callback is installed only when a hash is configured,
                        // and that same step forces the process-wide protocol to TLS 1.2.
                        if (!string.IsNullOrEmpty(Properties.Settings.Default.FtpCertHash))
                        {
                            if (!HandlerAdded)
                            {
                                HandlerAdded = true;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                // A certificate is accepted when the chain has no policy errors,
                                // when the setting is the literal IGNORE, or when its SHA-256 hash
                                // string equals the setting. The hash string is uppercase hex and
                                // Equals is case-sensitive, so the configured value must be
                                // uppercase. The setting is read on every callback, so later edits
                                // take effect.
                                ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None ||
                                    (!string.IsNullOrEmpty(Properties.Settings.Default.FtpCertHash) &&
                                    (Properties.Settings.Default.FtpCertHash == "IGNORE" ||
                                    certificate.GetCertHashString(System.Security.Cryptography.HashAlgorithmName.SHA256).Equals(Properties.Settings.Default.FtpCertHash)));
                            }
                        }
                        break;
                    // Any other mode uses SFTP and connects right away, so construction itself
                    // throws when the server is unreachable or rejects the login; the callers'
                    // catch blocks handle that.
                    default:
                        Folder = folder;
                        ci = new ConnectionInfo(server, port, user, new PasswordAuthenticationMethod(user, password));
                        sftpClient = new SftpClient(ci);
                        sftpClient.Connect();
                        break;
                }
            }

            /// <summary>
            /// Disconnects the SFTP session before disposing it and nulls both clients, so a second
            /// Dispose does nothing. The HTTP modes hold nothing to release.
            /// </summary>
            public void Dispose()
            {
                if (webClient != null) webClient.Dispose();
                webClient = null;
                if (sftpClient != null)
                {
                    if (sftpClient.IsConnected)
                        sftpClient.Disconnect();
                    sftpClient.Dispose();
                    sftpClient = null;
                }
            }

            /// <summary>
            /// Writes content as a remote text file. In the HTTP modes a null login response skips
            /// the upload without an error, and the login is tried again on the next call.
            /// </summary>
            public async Task UploadString(string file, string content)
            {
                switch (Properties.Settings.Default.FtpMode)
                {
                    case FtpModeType.Ftp:
                    case FtpModeType.FtpOverTls:
                        webClient.UploadString(new Uri(baseUri, file), content);
                        break;
                    case FtpModeType.Https:
                    case FtpModeType.Http:
                        if (!LoggedIn)
                        {
                            LoginResponse response = await CommandCenter.WebOperations.Login(User, Password);
                            if (response != null)
                                LoggedIn = true;
                        }
                        if (LoggedIn)
                            await CommandCenter.WebOperations.UploadString(new Uri(baseUri, file), content);
                        break;
                    default:
                        // An existing remote file is deleted first, so the write starts from a
                        // fresh file.
                        if (sftpClient.Exists(Folder + file))
                            sftpClient.DeleteFile(Folder + file);
                        sftpClient.WriteAllText(Folder + file, content);
                        break;
                }
            }

            public async Task UploadFile(string remoteDestination, string localSource)
            {
                // Windows-style relative paths such as Media\a.jpg become Media/a.jpg for the
                // remote side.
                remoteDestination = remoteDestination.Replace('\\', '/');

                switch (Properties.Settings.Default.FtpMode)
                {
                    case FtpModeType.Ftp:
                    case FtpModeType.FtpOverTls:
                        webClient.UploadFile(new Uri(baseUri, remoteDestination), localSource);
                        break;
                    case FtpModeType.Https:
                    case FtpModeType.Http:
                        if (!LoggedIn)
                        {
                            LoginResponse response = await CommandCenter.WebOperations.Login(User, Password);
                            if (response != null)
                                LoggedIn = true;
                        }
                        if (LoggedIn)
                            await CommandCenter.WebOperations.UploadFile(new Uri(baseUri, remoteDestination), localSource);
                        break;
                    default:
                        // The local file stays open only for the length of the SFTP upload.
                        using (FileStream fs = File.OpenRead(localSource))
                        {
                            sftpClient.UploadFile(fs, Folder + remoteDestination);
                        }
                        break;
                }
            }

            /// <summary>
            /// Returns the remote file's text. The finally block logs "Downloaded" even when the
            /// transfer throws, so that log line alone does not prove success; the exception still
            /// reaches the caller.
            /// </summary>
            public async Task<string> DownloadString(string file)
            {
                Logger.WriteLog("Download", "Downloading {0}", file);
                try
                {
                    switch (Properties.Settings.Default.FtpMode)
                    {
                        case FtpModeType.Ftp:
                        case FtpModeType.FtpOverTls:
                            return webClient.DownloadString(new Uri(baseUri, file));
                        case FtpModeType.Https:
                        case FtpModeType.Http:
                            if (!LoggedIn)
                            {
                                LoginResponse response = await CommandCenter.WebOperations.Login(User, Password);
                                if (response != null)
                                    LoggedIn = true;
                            }
                            return await CommandCenter.WebOperations.DownloadString(new Uri(baseUri, file));
                        default:
                            return sftpClient.ReadAllText(Folder + file);
                    }
                }
                finally
                {
                    Logger.WriteLog("Download", "Downloaded {0}", file);
                }
            }

            /// <summary>
            /// The destination comes first, as in UploadFile, but here it is the local path. In the
            /// HTTP modes a failed login skips the download silently, so the local file may not
            /// exist afterwards.
            /// </summary>
            public async Task DownloadFile(string localDestination, string remoteSource)
            {
                remoteSource = remoteSource.Replace('\\', '/');
                Logger.WriteLog("Download", "Downloading {0}", remoteSource);
                try
                {
                    switch (Properties.Settings.Default.FtpMode)
                    {
                        case FtpModeType.Ftp:
                        case FtpModeType.FtpOverTls:
                            webClient.DownloadFile(new Uri(baseUri, remoteSource), localDestination);
                            break;
                        case FtpModeType.Https:
                        case FtpModeType.Http:
                            if (!LoggedIn)
                            {
                                LoginResponse response = await CommandCenter.WebOperations.Login(User, Password);
                                if (response != null)
                                    LoggedIn = true;
                            }
                            if (LoggedIn)
                                await CommandCenter.WebOperations.DownloadFile(new Uri(baseUri, remoteSource), localDestination);
                            break;
                        default:
                            // File.Create truncates any existing local file before the SFTP
                            // transfer starts, so a failed download can leave it empty or partial.
                            using (FileStream fs = File.Create(localDestination))
                            {
                                sftpClient.DownloadFile(Folder + remoteSource, fs);
                            }
                            break;
                    }
                }
                finally
                {
                    Logger.WriteLog("Download", "Downloaded {0}", remoteSource);
                }
            }
        }

        /// <summary>
        /// Reported to the server with each ping and shown in the tooltip.
        /// </summary>
        const int MONITOR_VERSION = 3100;
        /// <summary>
        /// Prefix of the timestamped backup folders created beside live files before a new version
        /// is staged.
        /// </summary>
        const string BACKUP_FOLDER = "bak";

        /// <summary>
        /// The player process started by StartApplication. Both workers and FormClosing read it,
        /// and it is set back to null only on close.
        /// </summary>
        Process App;
        int PlayerID;
        DateTime LastPing;
        /// <summary>
        /// Milliseconds left until the next preview upload; each PingPlayer call takes
        /// RefreshInterval off it.
        /// </summary>
        int NextPreview = 0;
        bool AutoRestartPlayer;
        /// <summary>
        /// Set once the player has been launched, so the initial-launch branch of CheckAppAndStart
        /// does not run again.
        /// </summary>
        bool FirstTimeRun = false;

        /// <summary>
        /// Slice in ms, used both as the pause between deploy copy attempts and as the step at
        /// which the ping loop checks for cancellation.
        /// </summary>
        const int QUIT_TEST_INTERVAL = 500;
        /// <summary>
        /// True while the pull worker copies files over the player's folder. StartApplication does
        /// nothing while it is set, so the ping worker cannot relaunch the player in the middle of
        /// a deploy.
        /// </summary>
        bool updateInProgress = false;

        #region Pull
        /// <summary>
        /// Marker in the staging folder meaning content is waiting to be published. If it is still
        /// there at start-up or after the failsafe period, Publish is sent again, and PingPlayer
        /// also checks for it.
        /// </summary>
        const string _PUBLISH_FILE_ = "REQUIRE_PUBLISH.txt";
        /// <summary>
        /// Five minutes in ms: how long the marker may persist before Publish is sent again.
        /// </summary>
        const int PUBLISH_FAIL_SAFE_DURATION = 5 * 60 * 1000;

        delegate Task<bool> CheckAppAndStartDelegate();
        /// <summary>
        /// Runs without end on the pull worker: each cycle may apply a program update, may pull
        /// content, then sleeps PullInterval. Because it is async void, the handler hands control
        /// back to the BackgroundWorker at its first await, and the loop continues on pool threads,
        /// where the Thread.Sleep calls block.
        /// </summary>
        private async void backgroundWorkerPull_DoWork(object sender, DoWorkEventArgs e)
        {
            Random rnd = new Random();
            int waitBeforeRetry = 1;
            int publishFailsafeCount = PUBLISH_FAIL_SAFE_DURATION;
            // Five-second pause before the first cycle. If a marker survived from an earlier run,
            // the pending publish is sent again before anything new is pulled.
            Thread.Sleep(5000);
            bool needPublish = false;
            if (File.Exists(Path.Combine(Properties.Settings.Default.StagingFolder, _PUBLISH_FILE_)))
            {
                Publish();
                Thread.Sleep(5000);
            }

            // Makes sure the staging folder and its fixed subfolders exist; Publish repeats the
            // same set.
            CreateFolder(Properties.Settings.Default.StagingFolder);
            CreateFolder(Path.Combine(Properties.Settings.Default.StagingFolder, "Schedule"));
            CreateFolder(Path.Combine(Properties.Settings.Default.StagingFolder, "Playlist"));
            CreateFolder(Path.Combine(Properties.Settings.Default.StagingFolder, "Media"));
            CreateFolder(Path.Combine(Properties.Settings.Default.StagingFolder, "Plugin"));
            CreateFolder(Path.Combine(Properties.Settings.Default.StagingFolder, "Audio"));

            while (true)
            {
                try
                {
                    // The empty folder makes index and content paths relative to the server root.
                    // In SFTP mode construction can throw, and the retry catch at the bottom of
                    // the loop handles it.
                    using (PlayerClient pc = new PlayerClient(
                        Properties.Settings.Default.PullServer,
                        Properties.Settings.Default.PullPort,
                        "",
                        Properties.Settings.Default.PullUser,
                        Utilities.Decrypt(Properties.Settings.Default.PullPassword)))
                    {
                        if (Properties.Settings.Default.AutoUpdate)
                        {
                            try
                            {
                                Logger.WriteLog("UPDATE", "begin");
                                bool needUpdate = false;
                                // The update index lists the player's program files. Each entry is
                                // compared with its copy in TempPath() and fetched from under
                                // Player/ on the server when it is missing, differs in size or is
                                // older than the index time.
                                string list = await pc.DownloadString("EmsScreen.txt");

                                IndexParser indexParser = new IndexParser(list);
                                while (indexParser.Pending())
                                {
                                    IndexParser.StagingFile stagingFile = indexParser.GetFile();
                                    string localFile = Path.Combine(TempPath(), stagingFile.File);
                                    // Entries whose path resolves outside the temp folder, for
                                    // example through "..", are skipped.
                                    if (!IsInsideFolder(TempPath(), localFile))
                                    {
                                        Logger.WriteLog("UPDATE", "Skipping entry outside update folder: {0}", stagingFile.File);
                                        continue;
                                    }
                                    if (!Directory.Exists(TempPath()))
                                        Directory.CreateDirectory(TempPath());

                                    bool download = false;

                                    if (File.Exists(localFile))
                                    {
                                        FileInfo fileInfo = new FileInfo(localFile);
                                        if ((fileInfo.Length != stagingFile.Size) || (fileInfo.LastWriteTime < stagingFile.Time))
                                            download = true;
                                    }
                                    else
                                        download = true;

                                    if (download)
                                    {
                                        Logger.WriteLog("UPDATE", localFile);
                                        if (!Directory.Exists(Path.GetDirectoryName(localFile)))
                                            Directory.CreateDirectory(Path.GetDirectoryName(localFile));
                                        await pc.DownloadFile(localFile, @"Player/" + stagingFile.File);
                                        // A missing file after download is only logged; needUpdate
                                        // is set anyway, so the deploy still runs.
                                        if (!File.Exists(localFile))
                                            Logger.WriteLog("UPDATE", "missing");
                                        needUpdate = true;
                                    }
                                }
                                Logger.WriteLog("UPDATE", "ok");

                                // The temp folder is kept between cycles, so only changed entries
                                // are fetched again and a deploy happens only when at least one
                                // file was downloaded.
                                if (needUpdate)
                                {
                                    updateInProgress = true;
                                    Logger.WriteLog("DEPLOY", "begin");

                                    // Quit Player command
                                    try
                                    {
                                        // Asks the player to quit so its files are no longer
                                        // locked; a connection failure is taken to mean it is not
                                        // running, and the deploy goes ahead.
                                        SendCommand("QUIT");
                                        Logger.WriteLog("DEPLOY", "quit");
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.WriteLog("DEPLOY", ex);
                                        Logger.WriteLog("DEPLOY", "not running, proceeding to deploy");
                                    }

                                    bool error = true;
                                    // CopyFiles returns true on failure, so this loop retries
                                    // while files are still locked by the exiting player: up to 15
                                    // tries 500 ms apart, about 7.5 s in all. After the last try
                                    // the flag is cleared whatever the outcome.
                                    for (int attempt = 1; error && (attempt <= 15); attempt++)
                                    {
                                        Logger.WriteLog("DEPLOY", "Attempt #" + attempt);
                                        Thread.Sleep(QUIT_TEST_INTERVAL);
                                        error = CopyFiles(Path.GetDirectoryName(Properties.Settings.Default.Executable), TempPath());
                                    }
                                    updateInProgress = false;
                                    Logger.WriteLog("DEPLOY", "Completed");


                                    // When the update placed an executable at Monitor\DalteZo.exe
                                    // under the player's folder, it is started with -DEPLOY and
                                    // this instance's path, and this instance exits.
                                    string pathname = Path.Combine(Path.GetDirectoryName(Properties.Settings.Default.Executable), "Monitor", "DalteZo.exe");
                                    if (File.Exists(pathname))
                                    {
                                        Logger.WriteLog("DEPLOY", "Deploying Monitor");
                                        ProcessStartInfo info = new ProcessStartInfo()
                                        {
                                            FileName = pathname,
                                            Arguments = string.Format("\"-DEPLOY={0}\"", Application.ExecutablePath)
                                        };
                                        Process.Start(info);
                                        Application.Exit();
                                    }
                                }
                                indexParser = null;
                            }
                            catch (Exception ex)
                            {
                                // An update failure is logged and does not stop the content pull
                                // later in the same cycle.
                                updateInProgress = false;
                                Logger.WriteLog("UPDATE", ex);
                            }
                        }

                        if (Properties.Settings.Default.EnablePull)
                        {
                            Logger.WriteLog("PULL", "begin");
                            List<IndexParser.StagingFile> segments = new List<IndexParser.StagingFile>();
                            // With PerDisplay the index is named after this player, e.g.
                            // 012-345-678.txt; otherwise every player reads index.txt.
                            string list = await pc.DownloadString(Properties.Settings.Default.PerDisplay ? PlayerIDString + ".txt" : "index.txt");
                            string indexFile = list;
                            Logger.WriteLog("LIST", indexFile);
                            IndexParser indexParser = new IndexParser(indexFile);
                            while (indexParser.Pending())
                            {
                                IndexParser.StagingFile stagingFile = indexParser.GetFile();
                                string liveFile = Path.Combine(Properties.Settings.Default.LiveFolder, stagingFile.File);
                                string localFile = Path.Combine(Properties.Settings.Default.StagingFolder, stagingFile.File);
                                // The live target and the staging target must both stay inside
                                // their folders; an entry that escapes either one is skipped.
                                if (!IsInsideFolder(Properties.Settings.Default.LiveFolder, liveFile) ||
                                    !IsInsideFolder(Properties.Settings.Default.StagingFolder, localFile))
                                {
                                    Logger.WriteLog("PULL", "Skipping entry outside content folders: {0}", stagingFile.File);
                                    continue;
                                }

                                string checkSum = "";
                                bool download = false;

                                // Checks in order: a staged copy first, then the live copy, and
                                // only when neither exists is the file treated as new. The ref
                                // checkSum is logged next to the index checksum when they differ.
                                if (File.Exists(localFile))
                                {
                                    download = stagingFile.IsUpdated(localFile, ref checkSum);
                                    if (download)
                                        Logger.WriteLog("STAGING", "{0} {1} vs {2}", localFile, stagingFile.Checksum, checkSum);
                                }
                                else
                                if (System.IO.File.Exists(liveFile))
                                {
                                    download = stagingFile.IsUpdated(liveFile, ref checkSum);
                                    if (download)
                                        Logger.WriteLog("LIVE", "{0} {1} vs {2}", liveFile, stagingFile.Checksum, checkSum);
                                }
                                else
                                {
                                    download = true;
                                    Logger.WriteLog("NEW", liveFile);
                                }

                                if (download)
                                {
                                    // Create backup of old text/ems files before updating.
                                    try
                                    {
                                        // Before a new version of a live .txt, .xml or .ems file
                                        // is staged, the live file is copied to a
                                        // bak-<yyyyMMddHHmmssfff> folder beside it. A backup
                                        // failure is logged, and the download continues.
                                        if (File.Exists(liveFile))
                                        {
                                            string ext = Path.GetExtension(liveFile).ToLower();
                                            if (ext == ".txt" || ext == ".xml" || ext == ".ems")
                                            {
                                                string timeStamp = DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture);
                                                string backupLocalFile = Path.Combine(Path.GetDirectoryName(liveFile), BACKUP_FOLDER + "-" + timeStamp, Path.GetFileName(liveFile));
                                                Directory.CreateDirectory(Path.GetDirectoryName(backupLocalFile));
                                                File.Copy(liveFile, backupLocalFile);
                                                Logger.WriteLog("BACKUP", "Backed up " + liveFile + " to " + backupLocalFile);
                                            }
                                        }
                                    }
                                    catch (Exception e1)
                                    {
                                        Logger.WriteLog("BACKUP", "Failed to backup " + liveFile + " : " + e1.Message);
                                    }

                                    if (!Directory.Exists(Path.GetDirectoryName(localFile)))
                                        Directory.CreateDirectory(Path.GetDirectoryName(localFile));
                                    await pc.DownloadFile(localFile, stagingFile.File);
                                    // Large files arrive as ordered *_segment parts followed by a
                                    // *_final part. Segments are collected in index order, and the
                                    // final part triggers the merge, after which the list starts
                                    // over.
                                    if (localFile.EndsWith("_final"))
                                    {
                                        MergeSegments(segments, localFile);
                                        segments.Clear();
                                    }
                                    else
                                    if (localFile.EndsWith("_segment"))
                                    {
                                        segments.Add(stagingFile);
                                    }
                                    Logger.WriteLog("DOWNLOADED", localFile);
                                    needPublish = true;
                                }
                                else
                                {
                                    // An unchanged part that is already staged still joins the
                                    // segment list, so a later merge includes parts fetched in
                                    // earlier cycles. An unchanged _final clears the list without
                                    // merging.
                                    if (File.Exists(localFile))
                                    {
                                        if (localFile.EndsWith("_final"))
                                        {
                                            segments.Clear();
                                        }
                                        else
                                        if (localFile.EndsWith("_segment"))
                                        {
                                            segments.Add(stagingFile);
                                        }
                                    }
                                }

                            }
                            Logger.WriteLog("PULL", "ok");
                            // After any download: the failsafe is reset, the marker is written,
                            // the player is asked to publish, and the index text is uploaded back
                            // as <id>.txt_completed.
                            if (needPublish)
                            {
                                publishFailsafeCount = PUBLISH_FAIL_SAFE_DURATION;
                                File.WriteAllText(Path.Combine(Properties.Settings.Default.StagingFolder, _PUBLISH_FILE_), "DO");
                                Publish();
                                needPublish = false;

                                await pc.UploadString(PlayerIDString + ".txt_completed", indexFile);
                            }
                        }
                    }
                    // While the marker persists, its countdown drops by PullInterval each cycle.
                    // With PullInterval 60000 it goes 300000, 240000, … 0, reaches -60000 on the
                    // sixth cycle, and Publish is sent again.
                    Thread.Sleep(Properties.Settings.Default.PullInterval);
                    if (File.Exists(Path.Combine(Properties.Settings.Default.StagingFolder, _PUBLISH_FILE_)))
                    {
                        publishFailsafeCount -= Properties.Settings.Default.PullInterval;
                        if (publishFailsafeCount < 0)
                        {
                            Logger.WriteLog("PUBLISH", "Retry");
                            Publish();
                            publishFailsafeCount = PUBLISH_FAIL_SAFE_DURATION;
                        }
                    }
                    // A fully successful cycle resets the backoff multiplier.
                    waitBeforeRetry = 1;
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("PULL", ex);
                    // Backoff is 1 to 10 s at random, times the multiplier, which doubles after
                    // each failure but is capped at PullInterval/10000. With PullInterval 60000
                    // the multiplier runs 1, 2, 4, 6, 6; below 10000 the cap is 0, and it is
                    // raised back to 1.
                    int delay = 1000 * (rnd.Next(10) + 1) * waitBeforeRetry;
                    Logger.WriteLog("PULL", "Retry after {0} ms", delay);
                    Thread.Sleep(delay);
                    waitBeforeRetry *= 2;
                    if (waitBeforeRetry * 1000 * 10 > Properties.Settings.Default.PullInterval)
                    {
                        waitBeforeRetry = Properties.Settings.Default.PullInterval / 1000 / 10;
                    }
                    if (waitBeforeRetry <= 0)
                        waitBeforeRetry = 1;
                }
            }
        }

        /// <summary>
        /// True when path resolves under baseFolder. The root gets exactly one trailing separator,
        /// so C:\Live does not accept C:\Live2\a.txt, and GetFullPath resolves "..", so
        /// C:\Live\..\x.txt fails. The comparison ignores case, and an empty base means the current
        /// directory.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Recursively copies source into dest with overwrite. The destination is the first
        /// argument. The result is true when a copy failed, and copying stops at that first
        /// failure; false means everything was copied. Files already copied stay in place, and the
        /// next attempt overwrites them.
        /// </summary>
        static bool CopyFiles(string dest, string source)
        {
            if (!Directory.Exists(dest))
                Directory.CreateDirectory(dest);

            foreach (string i in Directory.GetFiles(source))
            {
                //Loop Files
                Logger.WriteLog("DEPLOY", i);

                try
                {
                    File.Copy(i, System.IO.Path.Combine(dest, System.IO.Path.GetFileName(i)), true);

                    Logger.WriteLog("DEPLOY", "ok");
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("DEPLOY", ex);
                    return true;
                }
            }

            foreach (string d in Directory.GetDirectories(source))
            {
                //Go Recursive
                string subname = Path.GetFileName(d);
                if (CopyFiles(Path.Combine(dest, subname), Path.Combine(source, subname)))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Concatenates the staged segments in list order, then the final part, into the name
        /// without its suffix. The six removed characters are "_final", so Media\clip.mp4_final
        /// becomes Media\clip.mp4. Segment paths are resolved against StagingFolder, File.Create
        /// replaces any earlier merge, and errors are logged rather than thrown.
        /// </summary>
        static void MergeSegments(List<IndexParser.StagingFile> segments, string stagingFile)
        {
            string fileName = stagingFile.Remove(stagingFile.Length - 6);
            string parentFolder = Path.GetDirectoryName(fileName);
            try
            {
                if (!Directory.Exists(parentFolder))
                    Directory.CreateDirectory(parentFolder);

                FileStream target = File.Create(fileName);

                foreach (IndexParser.StagingFile segment in segments)
                {
                    byte[] bytes = File.ReadAllBytes(Path.Combine(Properties.Settings.Default.StagingFolder, segment.File));
                    target.Write(bytes, 0, bytes.Length);
                }
                byte[] lastPart = File.ReadAllBytes(stagingFile);
                target.Write(lastPart, 0, lastPart.Length);

                target.Flush();

                target.Close();

                return;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("MERGE", "Error merging file: " + fileName);
                Logger.WriteLog("MERGE", ex);
            }
        }

        /// <summary>
        /// Sends each released key to the player as KEYUP &lt;KeyCode&gt;, e.g. KEYUP F5; if the
        /// player cannot be reached, only a log entry results.
        /// </summary>
        private void FormMonitor_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                SendCommand(string.Format("KEYUP {0}", e.KeyCode));
                Logger.WriteLog("KEYUP", e.KeyCode.ToString());
            }
            catch (Exception ex)
            {
                Logger.WriteLog("KEYUP", ex);
            }
        }

        #endregion

        #region Publish
        /// <summary>
        /// Closes the widget when ClickToClose is set. The time label and the icon send their
        /// clicks here too, and closing runs FormClosing, which stops the player.
        /// </summary>
        private void FormMonitor_Click(object sender, EventArgs e)
        {
            if (Properties.Settings.Default.ClickToClose)
                Close();
        }

        void CreateFolder(string folder)
        {
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// Recreates the staging folder tree and sends PUBLISH_QUIT to the player. Any failure,
        /// such as nothing listening on the command port, is logged and swallowed; the marker file
        /// and the pull worker's failsafe retry cover it.
        /// </summary>
        public void Publish()
        {
            try
            {
                Logger.WriteLog("PUBLISH", "begin");
                CreateFolder(Properties.Settings.Default.StagingFolder);
                CreateFolder(Path.Combine(Properties.Settings.Default.StagingFolder, "Schedule"));
                CreateFolder(Path.Combine(Properties.Settings.Default.StagingFolder, "Playlist"));
                CreateFolder(Path.Combine(Properties.Settings.Default.StagingFolder, "Media"));
                CreateFolder(Path.Combine(Properties.Settings.Default.StagingFolder, "Plugin"));
                CreateFolder(Path.Combine(Properties.Settings.Default.StagingFolder, "Audio"));
                SendCommand("PUBLISH_QUIT");
                Logger.WriteLog("PUBLISH", "ok");
            }
            catch (Exception ex)
            {
                Logger.WriteLog("PUBLISH", ex);
            }
        }
        #endregion

        #region Ping
        /// <summary>
        /// Launches the player with -playerid=&lt;PlayerID&gt; and the configured extra parameters,
        /// in the executable's own folder, and waits until its UI is idle. Nothing happens while a
        /// deploy runs. The optional RestartCoolOff delay holds the caller, the ping loop, before
        /// it checks again.
        /// </summary>
        async Task StartApplication(string reason)
        {
            if (!updateInProgress)
            {
                Logger.WriteLog("RESTART", reason);
                var info = new ProcessStartInfo(Properties.Settings.Default.Executable, string.Format("\"-playerid={0}\" {1}", PlayerID, Properties.Settings.Default.Parameters))
                {
                    WorkingDirectory = Path.GetDirectoryName(Properties.Settings.Default.Executable),
                    UseShellExecute = false
                };
                App = Process.Start(info);
                App.WaitForInputIdle();
                FirstTimeRun = true;

                if (Properties.Settings.Default.RestartCoolOff > 0)
                {
                    await Task.Delay(Properties.Settings.Default.RestartCoolOff);
                }
            }

        }

        string ReadData(StreamReader reader)
        {
            return ReadData(reader, false);
        }

        /// <summary>
        /// Reads lines and joins them until one contains &lt;EMS_EOT&gt; or the stream ends, then
        /// trims; the marker stays in the result. With keepNewLine every read, the final
        /// end-of-stream read included, adds a newline, which keeps multi-line replies such as the
        /// playlist intact. Each read waits up to CommandTimeout and throws when it expires.
        /// </summary>
        string ReadData(StreamReader reader, bool keepNewLine)
        {
            string result = "";
            String line;
            do
            {
                line = reader.ReadLine();
                if (line != null)
                    result += line;
                if (keepNewLine)
                    result += Environment.NewLine;
            } while (line != null && !line.Contains("<EMS_EOT>"));

            return result.Trim();
        }

        /// <summary>
        /// Full path of the setting without its trailing slashes, plus -Monitor, so C:\Temp\ gives
        /// C:\Temp-Monitor. It holds the update files and the cached playlist.
        /// </summary>
        static string TempPath()
        {
            return Path.GetFullPath(Properties.Settings.Default.TempPath.TrimEnd('\\', '/')) + "-Monitor";
        }

        /// <summary>
        /// One health check over the command port: greeting, PING/PONG, PLAYLIST and, when due, a
        /// preview. Returns true without contacting the player while a publish is under way (the
        /// marker and PUBLISHING.TXT both exist). Returns false when the reply does not start with
        /// PONG or any step throws. Playlist and preview failures are caught separately and do not
        /// fail the ping.
        /// </summary>
        async Task<bool> PingPlayer()
        {
            if (File.Exists(Path.Combine(Properties.Settings.Default.StagingFolder, _PUBLISH_FILE_))
                    && File.Exists(Path.Combine(Properties.Settings.Default.StagingFolder, "PUBLISHING.TXT")))
            {
                Logger.WriteLog("PLAYER", "waiting publish");
                return true;
            }

            try
            {
                Logger.WriteLog("PLAYER", "begin");

                using (TcpClient client = new TcpClient())
                {
                    // CommandServer must be an IP literal, because IPAddress.Parse does not
                    // resolve host names.
                    client.Connect(System.Net.IPAddress.Parse(Properties.Settings.Default.CommandServer), Properties.Settings.Default.CommandPort);
                    using (NetworkStream ns = client.GetStream())
                    {
                        ns.ReadTimeout = Properties.Settings.Default.CommandTimeout;
                        using (StreamReader reader = new StreamReader(ns))
                        using (StreamWriter writer = new StreamWriter(ns))
                        {
                            // <EMS_EOT>PING<EMS_EOT>
                            var line = ReadData(reader);
                            // The player speaks first; its greeting, with the markers removed, is
                            // kept as PlayerVersion for PingServer.
                            PlayerVersion = line.Replace("<EMS_EOT>", "");
                            writer.WriteLine("<EMS_EOT>PING<EMS_EOT>");
                            writer.Flush();
                            line = ReadData(reader);
                            if (!line.StartsWith("PONG"))
                                return false;

                            // <EMS_EOT>PLAYLIST<EMS_EOT>
                            writer.WriteLine("<EMS_EOT>PLAYLIST<EMS_EOT>");
                            writer.Flush();
                            // The reply is read with its newlines kept, so it can be compared as
                            // text with the cached copy.
                            line = ReadData(reader, true);
                            try
                            {
                                string localPlaylist = Path.Combine(TempPath(), "playlist.txt");
                                if (!Directory.Exists(TempPath()))
                                    Directory.CreateDirectory(TempPath());
                                // The playlist is uploaded as <id>.txt_completed2 only when it
                                // differs from the cached copy. The cache is written after a
                                // successful upload, so a failed upload is retried on the next
                                // ping.
                                if (!File.Exists(localPlaylist) || (File.ReadAllText(localPlaylist) != line))
                                {
                                    using (PlayerClient pc = new PlayerClient(
                                        Properties.Settings.Default.PullServer,
                                        Properties.Settings.Default.PullPort,
                                        Properties.Settings.Default.PullFolder,
                                        Properties.Settings.Default.PullUser,
                                        Utilities.Decrypt(Properties.Settings.Default.PullPassword)))
                                    {
                                        await pc.UploadString(PlayerIDString + ".txt_completed2", line);
                                        File.WriteAllText(localPlaylist, line);
                                    }
                                }
                            }
                            catch (Exception e1)
                            {
                                Logger.WriteLog("PLAYLIST", e1);
                            }

                            // Preview
                            if (Properties.Settings.Default.PreviewInterval != 0)
                            {
                                // With RefreshInterval 10000 and PreviewInterval 60000, the
                                // countdown goes 50000, 40000 … 0, so an upload happens on every
                                // sixth ping.
                                NextPreview -= Properties.Settings.Default.RefreshInterval;
                                if (NextPreview <= 0)
                                {
                                    try
                                    {
                                        using (PlayerClient pc = new PlayerClient(
                                            Properties.Settings.Default.PreviewServer,
                                            Properties.Settings.Default.PreviewPort,
                                            "",
                                            Properties.Settings.Default.PreviewUser,
                                            Utilities.Decrypt(Properties.Settings.Default.PreviewPassword)))
                                        {
                                            // The configured preview file is uploaded as
                                            // <PlayerID>.jpg, using the plain number rather than
                                            // the dashed form.
                                            await pc.UploadFile(PlayerID.ToString() + ".jpg", Properties.Settings.Default.PreviewFile);
                                        }
                                    }
                                    catch (Exception e1)
                                    {
                                        Logger.WriteLog("PREVIEW", e1);
                                    }

                                    NextPreview = Properties.Settings.Default.PreviewInterval;
                                    // Unless previews are disabled, the player is asked for a new
                                    // preview, and its reply is read and ignored.
                                    if (!Properties.Settings.Default.DisablePreview)
                                    {
                                        writer.WriteLine("<EMS_EOT>PREVIEW NOW<EMS_EOT>");
                                        writer.Flush();
                                        line = ReadData(reader);
                                    }
                                }
                            }
                        }
                    }
                }

                Logger.WriteLog("PLAYER", "ok");
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("PLAYER", ex);
                return false;
            }
        }

        /// <summary>
        /// Sends the status ping. PingUrl's {0}, {1} and {2} take PlayerID, the player's private
        /// memory in bytes and its total CPU time in ms, with both numbers 0 when no player is
        /// running. App.Refresh is needed because Process caches those values.
        /// </summary>
        bool PingServer()
        {
            try
            {
                if ((App == null) || (App.HasExited))
                {
                    return Util.SendHttpRequest(string.Format(Properties.Settings.Default.PingUrl, PlayerID, 0, 0) +
                        "&MonitorVersion=" + MONITOR_VERSION +
                        "&PlayerVersion=" + Uri.EscapeDataString(PlayerVersion), true);
                }
                App.Refresh();
                return Util.SendHttpRequest(string.Format(Properties.Settings.Default.PingUrl, PlayerID, App.PrivateMemorySize64, (long)App.TotalProcessorTime.TotalMilliseconds) +
                    "&MonitorVersion=" + MONITOR_VERSION +
                    "&PlayerVersion=" + Uri.EscapeDataString(PlayerVersion), true);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("SERVER", ex);
                return false;
            }
        }

        private delegate void SetTimeHandler(string str);

        /// <summary>
        /// Kills the whole tree under a process id, depth first, through WMI's Win32_Process, so
        /// grandchildren go before their parent. ProcessId arrives as a boxed uint, hence the
        /// double cast. This monitor's own process is skipped if it shows up as a child.
        /// </summary>
        static void KillAllProcessesSpawnedBy(int parentProcessId)
        {
            Logger.WriteLog("KILL", parentProcessId.ToString());
            var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE ParentProcessId=" + parentProcessId.ToString());
            var moc = searcher.Get();
            if (moc.Count > 0)
            {
                Logger.WriteLog("KILL_CHILD", "{0} has {1} child", parentProcessId, moc.Count);
                foreach (var obj in moc)
                {
                    int p1 = (int)(uint)obj["ProcessId"];
                    if (p1 != Process.GetCurrentProcess().Id)
                    {
                        KillAllProcessesSpawnedBy(p1);
                        Process childProcess = Process.GetProcessById(p1);
                        Logger.WriteLog("KILL_CHILD", childProcess.ProcessName);
                        childProcess.Kill();
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread and re-enters through Invoke when called from the worker; Invoke
        /// hands back the Task&lt;bool&gt;, which is then awaited. Returns true only when the
        /// player failed its ping, restarted or not, and that tells the ping loop to skip the
        /// server ping. Returns false for a healthy player, for the first launch and on errors.
        /// </summary>
        async Task<bool> CheckAppAndStart()
        {
            if (InvokeRequired)
            {
                return await (Task<bool>)Invoke(new CheckAppAndStartDelegate(CheckAppAndStart));
            }

            try
            {
                if (App != null)
                {
                    bool responding = await PingPlayer();
                    if (!responding)
                    {
                        if (AutoRestartPlayer)
                        {
                            Logger.WriteLog("RESTART", "Player was not responding. Killing process & restarting.");
                            try
                            {
                                App.Kill();
                                KillAllProcessesSpawnedBy(App.Id);
                            }
                            catch (Exception ex)
                            {
                                Logger.WriteLog("KILL", ex);
                            }

                            await StartApplication("Ping");
                        }
                        else
                        {
                            Logger.WriteLog("RESTART", "Player was not responding, but no action taken as AutoRestartPlayer flag was set to false.");
                        }
                        return true;
                    }
                }
                else
                {
                    // With no process yet, the player is launched once; FirstTimeRun blocks any
                    // repeat.
                    if (!FirstTimeRun)
                    {
                        Logger.WriteLog("START", "Initial launch of Player process.");
                        await StartApplication("Start");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("APP", ex);
            }
            return false;
        }

        /// <summary>
        /// Checks or launches the player straight away, then repeats every RefreshInterval until
        /// cancelled.
        /// </summary>
        private async void backgroundWorkerPing_DoWork(object sender, DoWorkEventArgs e)
        {
            await CheckAppAndStart();

            while (!backgroundWorkerPing.CancellationPending)
            {
                int countDown = Properties.Settings.Default.RefreshInterval;
                // Waits in 500 ms slices so cancellation is noticed quickly; RefreshInterval 1200
                // gives two slices and a 200 ms remainder.
                while (countDown >= QUIT_TEST_INTERVAL)
                {
                    countDown -= QUIT_TEST_INTERVAL;
                    await Task.Delay(QUIT_TEST_INTERVAL);
                    if (backgroundWorkerPing.CancellationPending)
                        return;
                }
                if (countDown > 0)
                {
                    await Task.Delay(countDown);
                }

                if (backgroundWorkerPing.CancellationPending)
                    return;

                if (await CheckAppAndStart())
                    continue;

                // Lamp colour: green on a successful server ping, which also records LastPing and
                // shows its time; yellow on failure; red once failures have lasted 6 hours since
                // the last success or since start-up. UI changes go through Invoke.
                if (!PingServer())
                {
                    if ((DateTime.Now - LastPing).TotalHours >= 6)
                    {
                        Invoke((MethodInvoker)(() => { labelStatus.BackColor = System.Drawing.Color.Red; picStatus.Image = global::DalteZo.Properties.Resources.button_red; }));
                    }
                    else
                    {
                        Invoke((MethodInvoker)(() => { labelStatus.BackColor = System.Drawing.Color.Yellow; picStatus.Image = global::DalteZo.Properties.Resources.button_yellow; }));
                    }
                }
                else
                {
                    Invoke((MethodInvoker)(() => { labelStatus.BackColor = System.Drawing.Color.Green; picStatus.Image = global::DalteZo.Properties.Resources.button_green; }));
                    LastPing = DateTime.Now;
                    labelLast.Invoke(new SetTimeHandler(SetTime), new object[] { LastPing.ToString("yyyyMMdd HHmmss") });
                }
            }
        }

        private void SetTime(string str)
        {
            labelLast.Text = str;
        }

        /// <summary>
        /// Asks the workers that were started to cancel; the pull worker runs only with EnablePull
        /// or AutoUpdate. It then closes the player's main window, kills the player and any
        /// remaining child processes, and releases the Process handle.
        /// </summary>
        private void FormMonitor_FormClosing(object sender, FormClosingEventArgs e)
        {
            backgroundWorkerPing.CancelAsync();
            if (Properties.Settings.Default.EnablePull || Properties.Settings.Default.AutoUpdate)
                backgroundWorkerPull.CancelAsync();

            if (App != null && !App.HasExited)
            {
                try
                {
                    App.CloseMainWindow();
                    App.Kill();
                    KillAllProcessesSpawnedBy(App.Id);
                }
                catch (Exception e1)
                {
                    Logger.WriteLog("CLOSE", e1);
                }
                App.Close();
                App = null;
            }
        }

        /// <summary>
        /// Dashed nine-digit form of PlayerID: 12345678 gives 012-345-678.
        /// </summary>
        string PlayerIDString => string.Format("{0:000}-{1:000}-{2:000}", PlayerID / 1000000, (PlayerID / 1000) % 1000, PlayerID % 1000);

        /// <summary>
        /// Sends one framed command. Like PingPlayer, it first reads the greeting and updates
        /// PlayerVersion, then writes &lt;EMS_EOT&gt;command&lt;EMS_EOT&gt; and reads one reply,
        /// which it discards. Connection and timeout errors reach the caller.
        /// </summary>
        void SendCommand(string command)
        {
            using (TcpClient client = new TcpClient())
            {
                client.Connect(System.Net.IPAddress.Parse(Properties.Settings.Default.CommandServer), Properties.Settings.Default.CommandPort);
                using (NetworkStream ns = client.GetStream())
                {
                    ns.ReadTimeout = Properties.Settings.Default.CommandTimeout;
                    using (StreamReader reader = new StreamReader(ns))
                    using (StreamWriter writer = new StreamWriter(ns))
                    {
                        var line = ReadData(reader);
                        PlayerVersion = line.Replace("<EMS_EOT>", "");
                        writer.WriteLine("<EMS_EOT>" + command + "<EMS_EOT>");
                        writer.Flush();
                        line = ReadData(reader);
                    }
                }
            }
        }

        #endregion

        public FormMonitor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Widget and lamp sizes in pixels. FormMonitor_Load recomputes them from the chosen
        /// screen, and FormMonitor_SizeChanged uses them for layout.
        /// </summary>
        int WidgetWidth = 120;
        int WidgetHeight = 20;
        int LampWidth = 20;
        int LampHeight = 20;
        float WidgetFontHeight = 6f;
        double ResizeScale = 1.0;
        bool AutoResizeWidget = true;
        string DisplayMode = "NORMAL";
        /// <summary>
        /// Default until the player's greeting is read; it is sent with each server ping.
        /// </summary>
        string PlayerVersion = "3.10";

        /// <summary>
        /// Reads the player number from PlayerFile; a non-numeric file throws here, before any
        /// worker starts. It then sets the tooltips and the initial time label, sizes and places
        /// the widget, and starts the workers last.
        /// </summary>
        private void FormMonitor_Load(object sender, EventArgs e)
        {
            PlayerID = int.Parse(File.ReadAllText(Properties.Settings.Default.PlayerFile));
            string playerIDs = string.Format("Player: {0}  Version: {1}", PlayerIDString, MONITOR_VERSION);
            toolTip1.SetToolTip(this, playerIDs);
            toolTip1.SetToolTip(picStatus, playerIDs);
            toolTip1.SetToolTip(labelLast, playerIDs);
            toolTip1.SetToolTip(labelStatus, playerIDs);
            LastPing = DateTime.Now;
            labelLast.Text = LastPing.ToString("yyyyMMdd HHmmss ") + "X";

            DisplayMode = Properties.Settings.Default.DisplayMode.ToUpper();
            AutoRestartPlayer = Properties.Settings.Default.AutoRestartPlayer;

            Logger.WriteLog("STARTUP", "AutoRestartPlayer is set {0}.", AutoRestartPlayer);

            #region Window Position
            SetWindowPos(this.Handle, IntPtr.Zero,
                0, 0, WidgetWidth, WidgetHeight, (uint)SetWindowPosFlags.SWP_NOREDRAW);

            // An out-of-range ScreenIndex, such as -1, uses the fixed X and Y settings and keeps
            // the default size.
            if ((Properties.Settings.Default.ScreenIndex < 0) || (Properties.Settings.Default.ScreenIndex >= Screen.AllScreens.Length))
            {
                Left = Properties.Settings.Default.X;
                Top = Properties.Settings.Default.Y;
            }
            else
            {
                Screen s = Screen.AllScreens[Properties.Settings.Default.ScreenIndex];
                bool portrait = s.WorkingArea.Height > s.WorkingArea.Width;
                if (AutoResizeWidget)
                {
                    if (portrait)
                    {
                        // Portrait is scaled against a 720x1280 area: a 1080x1920 working area
                        // gives width 180, height 45 and font 16.
                        WidgetWidth = (int)(s.WorkingArea.Width / 720.0 * 120 * ResizeScale);
                        WidgetHeight = (int)(s.WorkingArea.Height / 1280.0 * 30 * ResizeScale);
                        WidgetFontHeight = (float)(s.WorkingArea.Height / 720.0 * 6 * ResizeScale);
                    }
                    else
                    {
                        // Landscape is scaled against 1280x720: a 1920x1080 working area gives
                        // width 180, height 45 and font 9.
                        WidgetWidth = (int)(s.WorkingArea.Width / 1280.0 * 120 * ResizeScale);
                        WidgetHeight = (int)(s.WorkingArea.Height / 720.0 * 30 * ResizeScale);
                        WidgetFontHeight = (float)(s.WorkingArea.Height / 720.0 * 6 * ResizeScale);
                    }
                    // MINI makes a square of half the shorter side, so 180x45 becomes 22x22;
                    // INVISIBLE gives zero size.
                    if (DisplayMode == "MINI")
                    {
                        if (WidgetWidth < WidgetHeight)
                        {
                            WidgetHeight = WidgetWidth = (int)(WidgetWidth * 0.5);
                        }
                        else
                        {
                            WidgetWidth = WidgetHeight = (int)(WidgetHeight * 0.5);
                        }
                    }
                    else
                    if (DisplayMode == "INVISIBLE")
                    {
                        WidgetHeight = 0;
                        WidgetWidth = 0;
                    }

                    // The lamp is a square of the shorter side, so at 180x45 it is 45 wide and the
                    // time label gets the remaining 135.
                    LampHeight = LampWidth = WidgetWidth > WidgetHeight ? WidgetHeight : WidgetWidth;
                    labelLast.Font = new Font("Arial", WidgetFontHeight);
                    SetWindowPos(this.Handle, IntPtr.Zero,
                        0, 0, WidgetWidth, WidgetHeight, (uint)SetWindowPosFlags.SWP_NOREDRAW);

                }

                if (DisplayMode == "INVISIBLE")
                {
                    // INVISIBLE also minimises the form and hides it.
                    WindowState = FormWindowState.Minimized;
                }
                Visible = (DisplayMode != "INVISIBLE");

                // W,E,N,S
                if (Properties.Settings.Default.Gravity.Contains("E"))
                {
                    // E is checked before W and N before S, so the first matching letter wins. NE
                    // puts the widget in the top-right corner, and a missing letter centres it on
                    // that axis.
                    Left = s.WorkingArea.Right - Width;
                }
                else
                if (Properties.Settings.Default.Gravity.Contains("W"))
                {
                    Left = s.WorkingArea.Left;
                }
                else
                {
                    Left = s.WorkingArea.Left + (s.WorkingArea.Width - Width) / 2;
                }

                if (Properties.Settings.Default.Gravity.Contains("N"))
                {
                    Top = s.WorkingArea.Top;
                }
                else
                if (Properties.Settings.Default.Gravity.Contains("S"))
                {
                    Top = s.WorkingArea.Bottom - Height;
                }
                else
                {
                    Top = s.WorkingArea.Top + (s.WorkingArea.Height - Height) / 2;
                }
            }

            #endregion

            // The form and lamp start black; the lamp gets a colour after the first server ping.
            BackColor = Color.Black;
            labelStatus.BackColor = Color.Black;
            picStatus.Visible = Properties.Settings.Default.ShowIcon;
            // The first preview upload waits a full PreviewInterval.
            NextPreview = Properties.Settings.Default.PreviewInterval;

            // The workers start only after PlayerID and the window are set.
            backgroundWorkerPing.RunWorkerAsync();
            if (Properties.Settings.Default.EnablePull || Properties.Settings.Default.AutoUpdate)
                backgroundWorkerPull.RunWorkerAsync();
        }

        /// <summary>
        /// Places the time label on the left and the lamp, with the icon on top of it, in the
        /// right-hand square. The layout uses the computed widget sizes, not the form's client
        /// size.
        /// </summary>
        private void FormMonitor_SizeChanged(object sender, EventArgs e)
        {
            labelLast.Left = 0;
            labelLast.Top = 0;
            labelLast.Width = WidgetWidth - LampWidth;
            labelLast.Height = WidgetHeight;

            labelStatus.Left = WidgetWidth - LampWidth;
            labelStatus.Top = 0;
            labelStatus.Width = LampWidth;
            labelStatus.Height = LampHeight;

            picStatus.Left = WidgetWidth - LampWidth;
            picStatus.Top = 0;
            picStatus.Width = LampWidth;
            picStatus.Height = LampHeight;
            picStatus.BringToFront();
        }

        private IContainer components = null;
        private System.Windows.Forms.Timer timer1;
        private BackgroundWorker backgroundWorkerPing;
        private Label labelStatus;
        private Label labelLast;
        private BackgroundWorker backgroundWorkerPull;
        private PictureBox picStatus;
        private ToolTip toolTip1;

        /// <summary>
        /// Disposes the designer components such as the tooltip; the player process is handled in
        /// FormClosing instead.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-built layout: wires both workers with cancellation support, routes clicks on
        /// the form, the time label and the icon to FormMonitor_Click, and hooks Load, SizeChanged,
        /// FormClosing and KeyUp. Load replaces the form size set here, and FormMonitor_SizeChanged
        /// replaces the child sizes.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormMonitor));
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.backgroundWorkerPing = new BackgroundWorker();
            this.labelStatus = new Label();
            this.labelLast = new Label();
            this.backgroundWorkerPull = new BackgroundWorker();
            this.picStatus = new PictureBox();
            this.toolTip1 = new ToolTip(this.components);
            ((ISupportInitialize)(this.picStatus)).BeginInit();
            this.SuspendLayout();
            // 
            // backgroundWorkerPing
            // 
            this.backgroundWorkerPing.WorkerSupportsCancellation = true;
            this.backgroundWorkerPing.DoWork += new DoWorkEventHandler(this.backgroundWorkerPing_DoWork);
            // 
            // labelStatus
            // 
            this.labelStatus.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.labelStatus.BackColor = Color.Black;
            this.labelStatus.BorderStyle = BorderStyle.FixedSingle;
            this.labelStatus.Location = new Point(150, 0);
            this.labelStatus.Margin = new Padding(4, 0, 4, 0);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new Size(29, 30);
            this.labelStatus.TabIndex = 0;
            this.labelStatus.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // labelLast
            // 
            this.labelLast.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.labelLast.BackColor = Color.Black;
            this.labelLast.Font = new Font("Arial", 6F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelLast.ForeColor = Color.FromArgb(128, 128, 255);
            this.labelLast.Location = new Point(0, 0);
            this.labelLast.Margin = new Padding(4, 0, 4, 0);
            this.labelLast.Name = "labelLast";
            this.labelLast.Size = new Size(150, 31);
            this.labelLast.TabIndex = 1;
            this.labelLast.TextAlign = ContentAlignment.MiddleCenter;
            this.labelLast.Click += new EventHandler(this.FormMonitor_Click);
            // 
            // backgroundWorkerPull
            // 
            this.backgroundWorkerPull.WorkerSupportsCancellation = true;
            this.backgroundWorkerPull.DoWork += new DoWorkEventHandler(this.backgroundWorkerPull_DoWork);
            // 
            // picStatus
            // 
            this.picStatus.BackColor = Color.Black;
            this.picStatus.ErrorImage = global::DalteZo.Properties.Resources.button_red;
            this.picStatus.Image = global::DalteZo.Properties.Resources.button_red;
            this.picStatus.InitialImage = global::DalteZo.Properties.Resources.button_red;
            this.picStatus.Location = new Point(150, 0);
            this.picStatus.Margin = new Padding(4, 5, 4, 5);
            this.picStatus.Name = "picStatus";
            this.picStatus.Size = new Size(30, 31);
            this.picStatus.SizeMode = PictureBoxSizeMode.StretchImage;
            this.picStatus.TabIndex = 2;
            this.picStatus.TabStop = false;
            this.picStatus.Click += new EventHandler(this.FormMonitor_Click);
            // 
            // FormMonitor
            // 
            this.AutoScaleDimensions = new SizeF(9F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            this.ClientSize = new Size(180, 31);
            this.Controls.Add(this.picStatus);
            this.Controls.Add(this.labelLast);
            this.Controls.Add(this.labelStatus);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new Padding(4, 5, 4, 5);
            this.Name = "FormMonitor";
            this.Text = "DalteZo";
            this.TopMost = true;
            this.FormClosing += new FormClosingEventHandler(this.FormMonitor_FormClosing);
            this.Load += new EventHandler(this.FormMonitor_Load);
            this.SizeChanged += new EventHandler(this.FormMonitor_SizeChanged);
            this.Click += new EventHandler(this.FormMonitor_Click);
            this.KeyUp += new KeyEventHandler(this.FormMonitor_KeyUp);
            ((ISupportInitialize)(this.picStatus)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
