/*
 * Runs a digital signage player as a hidden Windows Forms form. Main parses switches, initializes
 * CefSharp, checks the license and runs this form. Its Load handler starts a localhost HTTP file
 * server, makes sure the XML event database exists and builds the screen. RefreshEMS is the hub:
 * the one-second play-event timer and other callers use it to reload today's events, pick the
 * effective play event and rebuild EMSScreen frames through CreateEFrames and
 * CreateFramesOnScreen. The timer also handles touch-trigger timeouts, a daily kill time, an idle
 * shutdown and a separate audio-only schedule. PublishContent moves staged content into the live
 * folders, and CompressLog archives old logs and uploads them to the command server.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Management;
using Vlc.DotNet.Forms;
using Vlc.DotNet.Core;
using TcpLib;
using EMSMarquee;
using Microsoft.Win32;
using System.Text;
using AudioSwitcher.AudioApi.CoreAudio;
using EMSPlugins;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Globalization;
using EMSScreen.Properties;
using System.Threading.Tasks;
using Newtonsoft.Json;
using JalvoZo.Models;
using System.Linq;
using EMSLicense;
using System.IO.Compression;
using System.Net.Http;
using System.Speech.Synthesis;
using System.Speech.Recognition;
using Microsoft.AspNetCore.SignalR.Client;


namespace EMSScreen
{
    //////////////////////////////////////////////////////////////////////
    public class EMSService : System.Windows.Forms.Form, EMSServiceInterface
    {
        /// <summary>
        /// Singleton created in Main and set back to null when the form closes; PlayerID reads the
        /// screen name through it.
        /// </summary>
        public static EMSService EmsServiceObj = null;

        public static int GlobalMediaOpenCount = 0;
        public static int StartupDelaySecs = 5;             // Number of seconds to delay EMS startup
        /// <summary>
        /// Stays -1 unless -CLEARMEMORY is followed by a number, which Main reads from the next
        /// argument.
        /// </summary>
        public static int ClearMemoryCount = -1;            // Number of video files to play before clearing memory
        /// <summary>
        /// Seconds taken from the argument after -PRELOAD; 5 when the switch is absent or has no
        /// value.
        /// </summary>
        public static int PreloadTime = 5;
        public static bool ResQuit = false;                 // Quit if display setting or resolution changes
        public static bool UsePowerPoint = false;           // Use actual PowerPoint to render ppt files
        public static bool ShowCursor = false;              // Keep mouse cursor after start
        public static bool DontLoopVideos = false;          // Videos don't loop, stop after media end
        public static bool NoLiveAudio = false;             // Use if video capture doesn't work
        public static bool UseDirectX = false;              // Use DirectX to render Video Streaming
        public static bool NoTouch = false;                 // Disable Touch Trigger Playlists
        public static bool ShowTaskBar = false;             // Show windows taskbar when starting EMS player
        public static bool TopMostWindow = false;           // EMS Screen Window is always topmost
        public static bool ImportMDB = false;               // Import events from EMS2 playsched.mdb

        public static bool KillTimeEnabled = false;             // when true use KillTime
        /// <summary>
        /// The play-event timer compares only the hour and minute, so the 2000-01-01 date part
        /// never matters.
        /// </summary>
        public static DateTime KillTime = new DateTime(2000, 1, 1, 0, 0, 0);      // Auto kill EMS at this time

        /// <summary>
        /// Starts as an empty DisplayInfo and may be replaced in Main from a -playerid JSON file or
        /// from player.json. Its DisplayID decides which SignalR messages this player acts on and
        /// is sent in every command-server API call.
        /// </summary>
        public static DisplayInfo Display = new DisplayInfo();

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnExit;

        private System.Windows.Forms.Timer tmrMessage;
        /// <summary>
        /// One-second heartbeat that drives tmrPlayEvent_Tick. RefreshEMS turns it off while a
        /// screen is rebuilt and on again after each playlist check.
        /// </summary>
        private System.Windows.Forms.Timer tmrPlayEvent;
        protected System.Messaging.MessageQueue MyQueue;
        /// <summary>
        /// Created in Load as a 1x1 control at -1,-1. CreateScreen moves it into each new main
        /// screen. It plays both the audio-only schedule and the wave files sent by the command
        /// server.
        /// </summary>
        private AudioControl audioPlayer;
        /// <summary>
        /// Position of the next item in audioPlayItems; wraps back to 0 after the last one.
        /// </summary>
        private int AudioIndex;

        /// <summary>
        /// Reference to main screen object
        /// </summary>
        public EMSScreen emsScreen;
        /// <summary>
        /// Replaced only when CreateScreen finds that the descriptor's port number has changed.
        /// </summary>
        protected TcpLib.TcpServer Server;			// Tcp server object
        protected EMSServiceProvider Provider;			// Tcp service provider
        /// <summary>
        /// Date of the last schedule reload. It starts at default(DateTime), so the first timer
        /// tick always reloads the schedule.
        /// </summary>
        protected DateTime dtNow;				// Event checker timestamp
        /// <summary>
        /// Counts consecutive ticks without a live main screen. Once it has reached ten, the next
        /// such tick closes the player unless a publish is running.
        /// </summary>
        protected int nKillCount;				// Number times no screen was active

        public static EMSServiceInterface TheService;           // Referece to this object

        /// <summary>
        /// Frame sync values stored by RefreshSync. CreateFramesOnScreen hands them to every new
        /// PlayerFrame through SetItemNumber.
        /// </summary>
        private static int SyncInterval = 0;
        private static int SyncLimit = 0;
        public static CoreAudioDevice ActiveAudioDevice;
        /// <summary>
        /// The audio-only event now playing, where ID 0 means none. Each tick compares it with
        /// GetEffectiveAudioPlayEvent to detect a change.
        /// </summary>
        public JalvoZo.Models.PlayEvent ActiveAudioPlayEvent = new JalvoZo.Models.PlayEvent();
        /// <summary>
        /// PlayItems read from the active audio event's playlist XML; the timer plays them in row
        /// order, one at a time.
        /// </summary>
        private ArrayList audioPlayItems = new ArrayList();

        /// <summary>
        /// Refilled from the screen descriptor XML by ReadScreenFile each time CreateScreen runs.
        /// </summary>
        public ScreenDescriptor MyScrDesc = new ScreenDescriptor(); // Screen Descriptor Object
        /// <summary>
        /// True while PublishContent runs; while it is set, the timer's idle close does not fire.
        /// </summary>
        public static bool PublishingActive = false;

        /// <summary>
        /// Sub screen list for Player Layout configurations
        /// </summary>
        protected List<EMSScreen> extraScreens = new List<EMSScreen>();

        // Play Event List
        protected List<JalvoZo.Models.PlayEvent> myPlayEvents = new List<JalvoZo.Models.PlayEvent>();
        /// <summary>
        /// Today's events with a positive TriggerTimeout. GetEffectivePlayEvent uses this list
        /// instead of myPlayEvents while TriggerActive is set.
        /// </summary>
        protected List<JalvoZo.Models.PlayEvent> myTriggerEvents = new List<JalvoZo.Models.PlayEvent>();
        /// <summary>
        /// Today's events whose TriggerTimeout was negative; only the audio-only schedule looks at
        /// them.
        /// </summary>
        protected List<JalvoZo.Models.PlayEvent> myAudioEvents = new List<JalvoZo.Models.PlayEvent>();


        // Play List including all play items
        public List<PlayItem> Current_PlayItems = new List<PlayItem>();

        // Active Play Event
        protected JalvoZo.Models.PlayEvent ActPlayEvent = new JalvoZo.Models.PlayEvent();

        /// <summary>
        /// Serves media, plugin and playlist files over HTTP. It is started in Load and stopped in
        /// the Closed handler, which also ends its accept loop.
        /// </summary>
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// The prefix binds localhost only, on port 8027.
        /// </summary>
        private string httpPrefix = "http://localhost:8027/";

        /// <summary>
        /// Seconds to wait before the next SignalR reconnect. Each ConnectSignalR call doubles it,
        /// it is capped at 600, and a successful connect resets it to 1.
        /// </summary>
        private int backOff = 1;
        /// <summary>
        /// Each connection's Closed handler compares itself against this field, so only the newest
        /// connection ever reconnects.
        /// </summary>
        private HubConnection hubConnection;    // the current hub connection; a new one replaces it

        /// <summary>
        /// Read when the type is first used and again on each CreateScreen; null when the playlist
        /// folder has no speech.json.
        /// </summary>
        private static SpeechData Speech = LoadSpeechData(EMSConsts.GetPlaylistPath());
        /// <summary>
        /// Paths of wave files that PlayAudio downloaded into the working directory; DestroyScreen
        /// deletes them.
        /// </summary>
        private List<string> WaveFiles = new List<string>();

        // Event indicating if EMS is in Trigger mode (Trigger Time has been reached)
        bool TriggerActive = false;
        Point LastMousePos;         // last known mouse pos
        /// <summary>
        /// Reset by mouse movement and by trigger activation. It is compared against the effective
        /// trigger event's TriggerTimeout to end touch mode.
        /// </summary>
        int IdleCount;              // count number of seconds since no mouse movement

        /// <summary>
        /// Time CompressLog last started; a new run starts at most once per five minutes.
        /// </summary>
        DateTime LastCompress = DateTime.MinValue;
        /// <summary>
        /// Set and cleared under CompressLocker so that only one CompressLog run proceeds at a
        /// time.
        /// </summary>
        bool CompressInProgress;
        object CompressLocker = new object();


        /// <summary>
        /// Constructor
        /// </summary>
        public EMSService()
        {
            EMSService.TheService = this;
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EMSService));
            this.tmrMessage = new System.Windows.Forms.Timer(this.components);
            this.btnExit = new System.Windows.Forms.Button();
            this.tmrPlayEvent = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // tmrMessage
            // 
            this.tmrMessage.Interval = 200;
            this.tmrMessage.Tick += new System.EventHandler(this.tmrMessage_Tick);
            // 
            // btnExit
            // 
            this.btnExit.Location = new System.Drawing.Point(88, 16);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(120, 32);
            this.btnExit.TabIndex = 0;
            this.btnExit.Text = "Exit";
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // tmrPlayEvent
            // 
            this.tmrPlayEvent.Interval = 1000;
            this.tmrPlayEvent.Tick += new System.EventHandler(this.tmrPlayEvent_Tick);
            // 
            // EMSService
            // 
            this.ClientSize = new System.Drawing.Size(292, 62);
            this.Controls.Add(this.btnExit);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(-1000, 0);
            this.MaximizeBox = false;
            this.Name = "EMSService";
            this.Opacity = 0D;
            this.ShowInTaskbar = false;
            this.Text = "EMS Screen Service Panel";
            this.Load += new System.EventHandler(this.EMSService_Load);
            this.Closed += new System.EventHandler(this.EMSService_Closed);
            this.ResumeLayout(false);

        }
        #endregion

        /// Main Entry Point
        [STAThread]
        static void Main(string[] args)
        {
            // Set by -SETUP or -CONFIGURE. The setup form then runs instead of the player, and no
            // license check, delay or service form follows.
            bool bSetup = false;

            // Any exception while parsing, such as a non-numeric value after -DELAY, lands in the
            // empty catch below. That stops parsing of the remaining arguments but keeps every
            // value set so far.
            try
            {
                // Process command line strings
                for (int i = 0; i < args.Length; i++)
                {
                    // Each argument is upper-cased, so switches are case-insensitive. The value
                    // after a switch such as -DELAY is also visited by the loop, matches no branch
                    // and is ignored.
                    string strArg = args[i].ToUpper();
                    if (strArg == "HELP" || strArg == "-HELP" || strArg == "?")
                    {
                        // Help shows the usage box and returns from Main, so nothing else starts.
                        ShowHelpMessage();
                        return;
                    }
                    else if (strArg == "-USEPOWERPOINT")
                    {
                        UsePowerPoint = true;
                        continue;
                    }
                    else if (strArg == "-RESQUIT")
                    {
                        ResQuit = true;
                        continue;
                    }
                    else if (strArg == "-SHOWTASKBAR")
                    {
                        ShowTaskBar = true;
                        continue;
                    }
                    else if (strArg == "-SHOWCURSOR")
                    {
                        ShowCursor = true;
                        continue;
                    }
                    else if (strArg == "-TOPMOST")
                    {
                        TopMostWindow = true;
                        continue;
                    }
                    else if (strArg == "-DONTLOOPVIDEOS")
                    {
                        DontLoopVideos = true;
                        continue;
                    }
                    else if (strArg == "-DELAY")
                    {
                        // The value is taken from the next argument; when the switch comes last,
                        // the default stays.
                        if (args.Length > i + 1)
                        {
                            StartupDelaySecs = Convert.ToInt32(args[i + 1]);
                        }

                        Logger.WriteLog("Startup", "DELAY flag set with {0} secs startup delay.", StartupDelaySecs);
                        continue;
                    }
                    else if (strArg == "-CLEARMEMORY")
                    {
                        if (args.Length > i + 1)
                        {
                            ClearMemoryCount = Convert.ToInt32(args[i + 1]);
                        }

                        Logger.WriteLog("Startup", "CLEARMEMORY flag set with {0} media counts.", ClearMemoryCount);
                        continue;
                    }
                    else if (strArg == "-PRELOAD")
                    {
                        if (args.Length > i + 1)
                        {
                            PreloadTime = Convert.ToInt32(args[i + 1]);
                        }

                        Logger.WriteLog("Startup", "PRELOAD flag set with {0} seconds.", PreloadTime);
                        continue;
                    }
                    else if (strArg == "-NOLIVEAUDIO")
                    {
                        NoLiveAudio = true;
                        continue;
                    }
                    else if (strArg == "-USEDIRECTX")
                    {
                        UseDirectX = true;
                        continue;
                    }
                    else if (strArg == "-NOTOUCH")
                    {
                        NoTouch = true;
                        continue;
                    }
                    else if (strArg == "-IMPORTMDB")
                    {
                        ImportMDB = true;
                        continue;
                    }
                    else if (strArg.ToLower().StartsWith("-playerid="))
                    {
                        int id;
                        // strArg has been upper-cased, but digits are unaffected, so Substring(10)
                        // past "-PLAYERID=" yields the number.
                        if (int.TryParse(strArg.Substring(10), out id))
                        {
                            // The ID is split into three zero-padded groups of three digits:
                            // 12345678 gives 12, 345 and 678, so the file is
                            // player_012-345-678.json in the base folder.
                            string file = Path.Combine(EMSConsts.GetBasePath(), $"player_{(id / 1000000):000}-{id / 1000 % 1000:000}-{(id % 1000):000}.json");
                            // When that file is missing, Display stays as it was and the
                            // player.json fallback below can still apply.
                            if (File.Exists(file))
                            {
                                Display = JsonConvert.DeserializeObject<DisplayInfo>(File.ReadAllText(file));
                            }
                        }
                        continue;
                    }
                    else if (strArg == "-SETUP" || strArg == "-CONFIGURE")
                    {
                        bSetup = true;
                        continue;
                    }
                    else if (strArg == "-KILLTIME")
                    {
                        // The value must be HHmm, for example "0730" for 07:30. A bad format only
                        // disables the kill time and logs it, through the inner catch.
                        string hhmm = args[i + 1];
                        try
                        {
                            string hh = hhmm.Substring(0, 2);
                            string mm = hhmm.Substring(2, 2);
                            KillTime = new DateTime(2000, 1, 1, Convert.ToInt32(hh), Convert.ToInt32(mm), 0);
                            KillTimeEnabled = true;
                            Logger.WriteLog("Startup", "KillTime set at " + hhmm);
                        }
                        catch
                        {
                            KillTimeEnabled = false;
                            Logger.WriteLog("Startup", "Invalid KillTime " + hhmm + " specified. Should be in HHmm format.");
                        }
                        continue;
                    }
                }
            }
            catch
            {
            }

            // Fallback used when no -playerid file supplied a display with a nonzero ID.
            if (Display == null || Display.DisplayID == 0)
            {
                // default to player.json
                DisplayInfo info = null;
                string file = Path.Combine(EMSConsts.GetBasePath(), "player.json");
                // Without player.json, Display keeps its current value.
                if (File.Exists(file))
                {
                    info = JsonConvert.DeserializeObject<DisplayInfo>(File.ReadAllText(file));
                    Display = info;
                }
            }

            if (bSetup)
            {
                // Show Configuration Passphrase Window
                System.Windows.Forms.Application.Run(new FormSetup());
            }
            else
            {
                // Start EMS
                try
                {
                    // CefSharp is initialized once here, before any browser control can exist. Its
                    // cache goes to a "cache" folder under the working directory. A failure is
                    // only logged, and the player still starts.
                    var cefSettings = new CefSharp.WinForms.CefSettings();
                    cefSettings.LogSeverity = CefSharp.LogSeverity.Verbose;
                    cefSettings.CachePath = Path.GetFullPath("cache");
                    cefSettings.IgnoreCertificateErrors = false;
                    CefSharp.Cef.Initialize(cefSettings);
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("CefSharp", "Failed to initialize Cef: " + ex.Message);
                }
                // Both audio folders are created up front so that later publishes and audio
                // lookups find them.
                if (!Directory.Exists(EMSConsts.GetStagingAudioPath()))
                {
                    Directory.CreateDirectory(EMSConsts.GetStagingAudioPath());
                }
                if (!Directory.Exists(EMSConsts.GetAudioPath()))
                {
                    Directory.CreateDirectory(EMSConsts.GetAudioPath());
                }

                // Wait for configured time until startup
                Thread.Sleep(new TimeSpan(0, 0, StartupDelaySecs));

                // The license store location is set before the check. Without a valid license only
                // the license form runs, and the service form is never created.
                EMSLicense.LicenseBox.SetRegistryPath("SharedLinks");
                if (EMSLicense.LicenseBox.CheckValidLicense(null))
                {
                    // Run actual EMS Service as singleton
                    EMSService.EmsServiceObj = new EMSService();

                    // Create temp plugin data folder
                    if (!Directory.Exists(EMSConsts.GetPluginTempPath(EMSService.PlayerID)))
                    {
                        Directory.CreateDirectory(EMSConsts.GetPluginTempPath(EMSService.PlayerID));
                    }
                    // Any unhandled UI-thread exception is logged and exits the application.
                    // ApplicationExit then removes the per-player plugin temp folder created just
                    // above.
                    Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
                    Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
                    // Blocks until the service form closes; Cef.Shutdown below runs only after the
                    // message loop ends.
                    System.Windows.Forms.Application.Run(EmsServiceObj);
                }
                else
                {
                    System.Windows.Forms.Application.Run(new LicenseBox());
                }

                try
                {
                    CefSharp.Cef.Shutdown();
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("CefSharp", "Failed to shutdown Cef: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns the display's player ID string when Display has a nonzero PlayerID, otherwise
        /// the descriptor's screen name, otherwise an empty string. It names the per-player plugin
        /// temp folder.
        /// </summary>
        public static string PlayerID
        {
            get
            {
                if ((Display?.PlayerID ?? 0) != 0)
                {
                    return Display.GetPlayerID();
                }
                return EmsServiceObj?.MyScrDesc?.ScrName ?? "";
            }
        }

        private static void Application_ApplicationExit(object sender, EventArgs e)
        {
            Logger.WriteLog("EXIT", "Application_ApplicationExit");
            // Delete temp plugin data folder
            try
            {
                // Recursive delete; any failure is ignored, since the folder may never have been
                // created.
                Directory.Delete(EMSConsts.GetPluginTempPath(EMSService.PlayerID), true);
            }
            catch (Exception)
            {
            }
        }

        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            Logger.WriteLog("APP", e.Exception);
            // Logs the exception, then ends the whole player; Application_ApplicationExit runs as
            // part of that.
            Application.Exit();
        }

        private static void ShowHelpMessage()
        {
            MessageBox.Show(
@"LANNETRO Signage Player Command-Line Options:

    -HELP or ?		: Show this help message
    -DELAY XX		: Delay startup for XX seconds
    -CLEARMEMORY XX	: Clears playback memory after XX videos
    -TOPMOST		: Forces EMS Window to be on top of other windows
    -USEPOWERPOINT	: Use actual PowerPoint engine to render PPT files
    -SHOWCURSOR		: Do not hide mouse cursor when displaying content
    -DONTLOOPVIDEOS	: Do not loop videos (stops after video ends)
    -USEDIRECTX		: Use DirectX to play video streams
    -NOTOUCH		: Disable interactive (touch) playlists
    -NOLIVEAUDIO		: Use this setting if your video capture doesn't work
    -RESQUIT	: Quit on resolution and display setting changes
    -SHOWTASKBAR		: Use this setting to show the taskbar
    -KILLTIME HHmm		: Auto quits Player daily at time HH:mm
"
            , "LANNETRO Signage Player Help");
        }

        /// <summary>
        /// Maps a request path to a file. Names ending in .ems are looked up only in the playlist
        /// folder. Other names are tried in the media, plugin and playlist folders in that order,
        /// and the first existing file wins. When none exists, the media candidate is returned, or
        /// null if it escapes the media folder, so the caller's open fails.
        /// </summary>
        private string GetMedia(string file)
        {
            if (Path.GetExtension(file).ToLower() == ".ems")
            {
                return ResolveUnder(EMSConsts.GetPlaylistPath(), file);
            }

            string media = ResolveUnder(EMSConsts.GetMediaPath(), file);
            if (media != null && File.Exists(media))
            {
                return media;
            }
            string plugin = ResolveUnder(EMSConsts.GetPluginPath(), file);
            if (plugin != null && File.Exists(plugin))
            {
                return plugin;
            }

            // if it doesn't exist above, try from playlist folder
            string playlist = ResolveUnder(EMSConsts.GetPlaylistPath(), file);
            if (playlist != null && File.Exists(playlist))
            {
                return playlist;
            }
            // Falls back to the media candidate even though it does not exist; the HTTP handler's
            // open then throws and the response is closed empty.
            return media;
        }

        // Resolves file below baseFolder; returns null if the result lies outside baseFolder
        private static string ResolveUnder(string baseFolder, string file)
        {
            // The file part is appended rather than combined, so a leading slash from a URL stays
            // inside the folder: "C:\base\" plus "/a/b.png" normalizes to C:\base\a\b.png.
            string full = Path.GetFullPath(baseFolder + file);
            // Normalizes the root to exactly one trailing separator, so "C:\base" and "C:\base\"
            // both give "C:\base\". A sibling path such as "C:\base2\x" then fails the prefix
            // test.
            string root = Path.GetFullPath(baseFolder + Path.DirectorySeparatorChar)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Case-insensitive prefix test, matching Windows paths: "/../other.txt" normalizes to
            // a path outside the base and returns null.
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? full : null;
        }

        // On Form Load Event
        private void EMSService_Load(object sender, System.EventArgs e)
        {
            // Subscribed only with -RESQUIT; the handler closes the form.
            if (ResQuit)
            {
                SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
            }

            // The service form stays invisible, and it is also fully transparent and placed
            // off-screen. It captures the mouse so that the timer can tell when capture is lost,
            // which is the signal that starts touch triggers.
            this.Visible = false;
            this.Capture = true;
            this.Cursor = Cursors.Arrow;

            // The audio control gets a tiny size and an off-screen position; CreateScreen then
            // adds it to the main screen.
            audioPlayer = new AudioControl();
            audioPlayer.Width = 1;
            audioPlayer.Height = 1;
            audioPlayer.Left = -1;
            audioPlayer.Top = -1;

            try
            {
                // If the prefix cannot be bound, for example because the port is in use, the error
                // is logged and the player runs without the file server.
                _listener.Prefixes.Add(httpPrefix);
                _listener.Start();
                // The accept loop runs on a pool thread. GetContext blocks until a request
                // arrives, and each request is then handled on its own pool work item, so a slow
                // transfer does not hold up the next accept.
                ThreadPool.QueueUserWorkItem((o) =>
                {
                    Console.WriteLine("Webserver running...");
                    try
                    {
                        // When the Closed handler stops the listener, GetContext throws and the
                        // empty catch ends this loop.
                        while (_listener.IsListening)
                        {
                            ThreadPool.QueueUserWorkItem((c) =>
                            {
                                var ctx = c as HttpListenerContext;
                                try
                                {
                                    // RawUrl includes the leading slash and any query string, and
                                    // GetMedia passes both on as part of the file name.
                                    using (FileStream fs = new FileStream(GetMedia(ctx.Request.RawUrl), FileMode.Open, FileAccess.Read))
                                    {
                                        // The content type depends only on the URL's extension;
                                        // unknown extensions are sent as text/plain.
                                        var ext = Path.GetExtension(ctx.Request.RawUrl).ToLower();
                                        if (ext == ".html")
                                        {
                                            ctx.Response.AppendHeader("Content-Type", "text/html");
                                        }
                                        else if (ext == ".xml")
                                        {
                                            ctx.Response.AppendHeader("Content-Type", "text/xml");
                                        }
                                        else if (ext == ".css")
                                        {
                                            ctx.Response.AppendHeader("Content-Type", "text/css");
                                        }
                                        else if (ext == ".js")
                                        {
                                            ctx.Response.AppendHeader("Content-Type", "application/javascript");
                                        }
                                        else if (ext == ".jpg" || ext == ".jpeg")
                                        {
                                            ctx.Response.AppendHeader("Content-Type", "image/jpeg");
                                        }
                                        else if (ext == ".png")
                                        {
                                            ctx.Response.AppendHeader("Content-Type", "image/png");
                                        }
                                        else if (ext == ".mp4")
                                        {
                                            ctx.Response.AppendHeader("Content-Type", "video/mp4");
                                        }
                                        else
                                        {
                                            ctx.Response.AppendHeader("Content-Type", "text/plain");
                                        }

                                        // The length is set before copying, so the response
                                        // carries a fixed Content-Length.
                                        ctx.Response.ContentLength64 = fs.Length;
                                        fs.CopyTo(ctx.Response.OutputStream);
                                    }
                                }
                                catch
                                {
                                }
                                finally
                                {
                                    // Closing the output stream ends the response in every case,
                                    // including a missing or unreadable file where nothing was
                                    // written.
                                    ctx.Response.OutputStream.Close();
                                }
                            }, _listener.GetContext());
                        }
                    }
                    catch { }
                });
            }
            catch (Exception ex)
            {
                Logger.WriteLog("http", ex);
            }

            // Check DB and create new database, if necessary
            if (File.Exists(EMSConsts.GetLocalDataSchemaPath()))
            {
                // A schema file that loads with no tables counts as corrupt and is deleted so that
                // it is regenerated below. A read exception is only logged, and the file stays.
                try
                {
                    DataSet data = new DataSet();
                    data.ReadXml(EMSConsts.GetLocalDataSchemaPath(), XmlReadMode.ReadSchema);
                    if (data.Tables.Count == 0)
                    {
                        // Delete corrupted xml file
                        Logger.WriteLog("DB", "Deleting corrupted XML database");
                        File.Delete(EMSConsts.GetLocalDataSchemaPath());
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("DB", ex);
                }
            }

            // -IMPORTMDB forces a new, empty database even when one already exists.
            if (!File.Exists(EMSConsts.GetLocalDataSchemaPath()) || ImportMDB)
            {
                // If data schema xml doesn't exist, whether or not player.mdb is available
                DataSet data = new DataSet("EMSPlay");
                // The database is a single PlayEvent table; each row is one scheduled event.
                DataTable table = data.Tables.Add("PlayEvent");
                DataColumn column;

                // Column #1: PlayEventID (automatically incremented primary key)
                column = table.Columns.Add("PlayEventID", typeof(System.Int32));
                // Row IDs are assigned automatically when rows are added through the DataTable.
                column.AutoIncrement = true;

                // Column #2: PlayList (name of schedule file {eventname}.xml)
                column = table.Columns.Add("Playlist", typeof(System.String));

                // Column #3: Enabled (is this playevent enabled?)
                column = table.Columns.Add("Enabled", typeof(System.Boolean));

                // Column #4: Priority (the higher this number, the more priority will this event have over others)
                column = table.Columns.Add("Priority", typeof(System.Int32));

                // Column #5: Desription (description of event)
                column = table.Columns.Add("Description", typeof(System.String));

                // Column #6: StartDate (date from which this event will be available)
                column = table.Columns.Add("StartDate", typeof(System.DateTime));

                // Column #7: StopDate (date after which this event will no longer be available)
                column = table.Columns.Add("StopDate", typeof(System.DateTime));

                // Column #8: StartTime (time from which this event will be available)
                column = table.Columns.Add("StartTime", typeof(System.DateTime));

                // Column #9: StopTime (time after which this event will no longer be available)
                column = table.Columns.Add("StopTime", typeof(System.DateTime));

                // Column #10: Recurrence (1: Hourly, 2: Daily, 4: Weekly, 5: Monthly)
                column = table.Columns.Add("Recurrence", typeof(System.Int32));

                // Column #11: RecurSkip (e.g. can be = 2, to recur only every 2nd day, week, etc.)
                column = table.Columns.Add("RecurSkip", typeof(System.Int32));

                // Column #12: RecurDayOfWeek (bit#0:Sunday, bit#1:Monday, ..., bit#6:Saturday)
                column = table.Columns.Add("RecurDayOfWeek", typeof(System.Int32));

                // Column #13: RecurDayOfMonth (day of month when event recurs)
                column = table.Columns.Add("RecurDayOfMonth", typeof(System.Int32));

                // Column #14: RecurOrder (which week of month: 1st, 2nd, etc.)
                column = table.Columns.Add("RecurOrder", typeof(System.Int32));

                // Column #15: RecurMonth (which months of year, bit#0:Jan, bit#1:Feb, ...)
                column = table.Columns.Add("RecurMonth", typeof(System.Int32));

                // Column #16: UserID (the ID of the EMS user who created this event)
                column = table.Columns.Add("UserID", typeof(System.Int32));

                // Column #17: Touch Timeout (The timeout value for touch playlists in seconds)
                column = table.Columns.Add("TouchTimeout", typeof(System.Int32));

                // Column #18: Make Player Topmost window (will bring the player to the top of any opened windows)
                column = table.Columns.Add("MakePlayerTopMost", typeof(System.Boolean));

                // Column #19: Checkpoints 
                column = table.Columns.Add("Checkpoints", typeof(System.String));

                // Make the ID column the primary key column.
                table.PrimaryKey = new DataColumn[] { table.Columns["PlayEventID"] };

                Logger.WriteLog("DB", "Generate new XML database");
                // Written with the schema embedded, so ReadXml with ReadSchema restores the column
                // types even while the table has no rows.
                data.WriteXml(EMSConsts.GetLocalDataSchemaPath(), XmlWriteMode.WriteSchema);

                try
                {
                    // After a new database is generated, the published schedule folder is removed
                    // recursively. If the folder is missing, the exception is only logged.
                    Directory.Delete(EMSConsts.GetSchedulePath(), true);
                    Logger.WriteLog("SCHEDULE", "Deleted to reforce publish");
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("SCHEDULE", ex);
                }
            }

            // Goes through the REFRESH_SCREEN path: builds the screen, loads today's events and
            // starts the play-event timer.
            RefreshEMS("REFRESH_SCREEN", "");       // Refresh current EMS Screen

            // The taskbar is hidden unless -SHOWTASKBAR was given; the Closed handler shows it
            // again under the same condition.
            if (!ShowTaskBar)
            {
                // Hide taskbar options
                TaskbarHide.Taskbar.Hide();
            }
        }

        // Quit on display setting or resolution change
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // Close runs EMSService_Closed, which stops the HTTP server and restores the taskbar.
            Close();
        }

        /// <summary>
        /// Has two modes. When the interval parses, interval and limit are stored for new frames
        /// and the screen is rebuilt so they take effect. Otherwise a numeric count alone syncs the
        /// current screen's frames now. ("10", "4") rebuilds with interval 10 and limit 4; ("",
        /// "4") calls SyncFrames(4).
        /// </summary>
        public async Task RefreshSync(string strInterval, string strNum)
        {
            // Delegate refresh Sync to EMS screen
            int nNum;
            int t;
            if (int.TryParse(strInterval, out t))
            {
                // A non-numeric limit leaves nNum at 0, which is then stored as SyncLimit.
                int.TryParse(strNum, out nNum);
                SyncInterval = t;
                SyncLimit = nNum;
                RefreshEMS("REFRESH_SCREEN", "");       // Refresh current EMS Screen
            }
            else if (int.TryParse(strNum, out nNum))
            {
                if (emsScreen != null)
                    await emsScreen.SyncFrames(nNum);
            }
        }

        /// <summary>
        /// The key must be an integer string, because int.Parse throws otherwise; when called
        /// through RefreshEMS's KEY point, its catch logs that. The key is loaded from trigger.xml
        /// on the main screen.
        /// </summary>
        public void setKey(string key)
        {
            if (emsScreen != null)
            {
                emsScreen.LoadKey(int.Parse(key), "trigger.xml", true);
            }
        }

        /// <summary>
        /// Passes a key-up to the main screen's own key handler as if the key had been released
        /// there.
        /// </summary>
        public void RelayKeyUp(Keys key)
        {
            if (emsScreen != null)
                emsScreen.EMSScreen_KeyUp(this, new KeyEventArgs(key));
        }

        /// <summary>
        /// Refresh this ECM screen.
        /// </summary>
        /// <param name="strRefreshPoint">Point in logic at which to refresh EMS.</param>
        /// <param name="strPluginName">If the refresh point is from a plugin,
        /// the name of the plugin that tagged the EMS.</param>
        public async void RefreshEMS(string strRefreshPoint, string strPluginName)
        {
            // Each refresh point sets one or both flags, and the schedule flag implies the
            // playlist flag. So REFRESH_SCHEDULE reloads today's events and then picks the
            // effective event. The method is async void: callers carry on before frames finish
            // building, and every exception is logged here.
            try
            {
                bool refreshSchedule = false;
                bool refreshPlaylists = false;

                // Refresh points that match no case do nothing.
                switch (strRefreshPoint.ToUpper())
                {
                    case "REFRESH_SCHEDULE":
                        {
                            refreshSchedule = true;
                            break;
                        }
                    case "REFRESH_PLAYLISTS":
                        {
                            refreshPlaylists = true;
                            break;
                        }
                    case "REFRESH_SCREEN":
                        {
                            // The timer is off during the rebuild so that a tick cannot start
                            // another refresh while CreateScreen awaits; the playlist step
                            // switches it back on.
                            tmrPlayEvent.Enabled = false;		// Disable timer
                            await CreateScreen();
                            // Zeroing the active ID makes the comparison below see a change and
                            // build frames on the new screen. The exception is when the new
                            // effective event also has ID 0 and the same playlist name.
                            ActPlayEvent.PlayEventID = 0;		// Force refresh of playlists
                            refreshSchedule = true;             // Refresh Play Events
                            break;
                        }
                    case "REFRESH_MEDIA":
                        {
                            if (emsScreen != null)
                            {
                                // Stops at the first PlayerFrame that reports it handled the
                                // plugin name. The exact type-name comparison skips controls of
                                // PlayerFrame subclasses.
                                foreach (Control ctrl in emsScreen.Controls)
                                {
                                    if (ctrl.GetType().ToString() == typeof(PlayerFrame).FullName)
                                    {
                                        if (await ((PlayerFrame)ctrl).RefreshMedia(strPluginName))
                                            break;
                                    }
                                }
                            }
                            break;
                        }
                    case "REFRESH_SCRIPT":
                        {
                            if (emsScreen != null)
                            {
                                foreach (Control ctrl in emsScreen.Controls)
                                {
                                    if (ctrl.GetType().ToString() == typeof(PlayerFrame).FullName)
                                    {
                                        if (await ((PlayerFrame)ctrl).RefreshScript(strPluginName))
                                            break;
                                    }
                                }
                            }
                            break;
                        }
                    case "ACTIVATE_TRIGGER":
                        {
                            // A repeated trigger while one is already active only restarts the
                            // idle count and rechecks the playlists.
                            if (TriggerActive)
                            {
                                // Reset idle count
                                this.IdleCount = 0;

                                // Refresh
                                refreshPlaylists = true;
                                break;
                            }

                            // Make trigger active
                            TriggerActive = true;

                            // If nothing is switched, reset trigger
                            if (GetEffectivePlayEvent().PlayEventID == 0)
                            {
                                // With TriggerActive set, GetEffectivePlayEvent looks only at
                                // trigger events. An ID of 0 means none applies now, so the
                                // trigger is withdrawn and the regular schedule keeps playing.
                                TriggerActive = false;
                            }
                            else
                            {
                                // Reset idle count
                                this.IdleCount = 0;

                                // Refresh
                                refreshPlaylists = true;
                            }

                            break;
                        }
                    case "KEY":
                        {
                            // For this refresh point, the plugin-name argument carries the key
                            // number.
                            setKey(strPluginName);
                            break;
                        }
                }

                if (refreshSchedule)
                {
                    // Load today play events
                    LoadTodayPlayEvents();
                    // A schedule reload always continues with a playlist check so that the newly
                    // read events take effect.
                    refreshPlaylists = true;
                }

                // Frames are rebuilt when the effective event's ID or playlist name differs from
                // the active one, or when any of its checkpoint times has passed. Otherwise
                // playback continues untouched.
                if (refreshPlaylists)
                {
                    // Get New Play Event
                    JalvoZo.Models.PlayEvent pl = GetEffectivePlayEvent();

                    // Proceed only if Play Lists have changed or a checkpoint has passed
                    if (pl.PlayEventID != ActPlayEvent.PlayEventID || (pl.PlayList != ActPlayEvent.PlayList) || pl.Checkpoints.Any(x => x < DateTime.Now))
                    {
                        // Move passed checkpoints to their next occurrence
                        foreach (DateTime checkpoint in pl.Checkpoints.Where(x => x < DateTime.Now).ToList())
                        {
                            // Each passed checkpoint moves forward in whole days until it lies in
                            // the future: one at 08:00 yesterday, seen at 10:00 today, becomes
                            // 08:00 tomorrow. Because the event object itself is changed, the next
                            // tick no longer finds it passed.
                            pl.Checkpoints.Remove(checkpoint);
                            DateTime next = checkpoint;
                            while (next < DateTime.Now)
                            {
                                next = next.AddDays(1);
                            }
                            pl.Checkpoints.Add(next);
                        }

                        // Either an ID or a playlist name is enough to build frames. The active
                        // event is recorded only when CreateEFrames succeeds, so a failed build is
                        // tried again on the next tick.
                        if (pl.PlayEventID != 0 || !string.IsNullOrEmpty(pl.PlayList))
                        {
                            Current_PlayItems.Clear();          // Clear item list
                            if (emsScreen != null)
                            {
                                if (await EMSService.CreateEFrames(emsScreen, pl))
                                {
                                    ActPlayEvent = pl;          // Set Active PlayEvent
                                }
                            }
                        }
                        else
                        {
                            // Nothing to play, clear the screen
                            if (emsScreen != null)
                            {
                                // With nothing to play, the frames are removed and the active ID
                                // is zeroed, so any later event with a nonzero ID counts as a
                                // change.
                                await emsScreen.ClearFrames();
                            }
                            ActPlayEvent.PlayEventID = 0;
                            emsScreen.TopMost = EMSService.TopMostWindow;
                        }
                    }

                    // Re-enabled after every playlist pass, including the passes started by the
                    // timer itself.
                    tmrPlayEvent.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("EX", ex);
            }
        }

        public async Task RestartPlayer()
        {
            // The screen is always torn down. The process then restarts unless the current time
            // lies in the 15 minutes after EMSServiceProvider.PingTime. With PingTime 10:00, a
            // call at 10:05 only destroys the screen while one at 10:20 restarts; a PingTime in
            // the future also restarts.
            await DestroyScreen();
            if (DateTime.Now < EMSServiceProvider.PingTime || DateTime.Now > EMSServiceProvider.PingTime.AddMinutes(15))
                Application.Restart();
        }

        public bool PublishContent()
        {
            // Publishing has three stages. Each staged schedule XML becomes the player's event
            // database. Staged media, plugin, audio, playlist and schedule folders are moved into
            // the live folders. Staged player*.json files replace those in the base folder. A
            // missing staging folder is only logged. Any exception logs and returns false, leaving
            // whatever was already moved in place.
            if (!Directory.Exists(Path.GetFullPath(EMSConsts.GetStagingPath())))
            {
                Logger.WriteLog("PUBLISH", "Staging {0} missing", Path.GetFullPath(EMSConsts.GetStagingPath()));
            }
            try
            {
                PublishingActive = true;
                Logger.WriteLog("PUBLISH", "begin");
                // Append staging schedules to player database
                if (Directory.Exists(EMSConsts.GetStagingSchedulePath()))
                {
                    // Each staged file replaces the database rather than adding to it, because
                    // WriteEvents loads only the schema and not the existing rows. With several
                    // files, the database ends up holding the last one processed.
                    foreach (string file in Directory.GetFiles(EMSConsts.GetStagingSchedulePath(), "*.xml"))
                    {
                        Logger.WriteLog("SCHEDULE", file);
                        // Read schedule into dataset and table
                        DataSet stagingSchedule = new DataSet();
                        stagingSchedule.ReadXml(file);
                        DataTable table = stagingSchedule.Tables[0];

                        // New IDs continue after the highest existing ID, taken modulo the
                        // constant: with existing IDs up to 7, the staged events get 8, 9 and so
                        // on. If the database cannot be read, numbering starts from 1.
                        int nMaxId = 0;

                        try
                        {
                            // determine max id to add
                            List<JalvoZo.Models.PlayEvent> events = EMSService.ScheduleData.ReadEvents(EMSConsts.GetLocalDataSchemaPath());
                            if (events.Count > 0)
                            {
                                nMaxId = events.Max(x => x.PlayEventID) % 2147478647;       // max id
                            }
                        }
                        catch (Exception)
                        { }

                        // backup events.xml
                        File.Copy(EMSConsts.GetLocalDataSchemaPath(), EMSConsts.GetLocalDataSchemaPath() + DateTime.Now.ToString("_yyyy_MM_dd_") + DateTime.Now.Ticks.ToString() + ".bak");

                        // A .bak copy of the database, named with the date and tick count, is
                        // taken just before this file's events are written. File.Copy throws if
                        // the database is missing, which ends the publish with false.
                        List<JalvoZo.Models.PlayEvent> schedule = new List<JalvoZo.Models.PlayEvent>();
                        // Loop through all rows and display the info they contain
                        Logger.WriteLog("SCHEDULE", "Load Schedule");
                        foreach (DataRow row in table.Rows)
                        {
                            Logger.WriteLog("SCHEDULE", "Load Schedule Row");

                            JalvoZo.Models.PlayEvent newEvent = JalvoZo.Models.PlayEvent.LoadEvent(row);
                            // Pre-increment, so the first staged row gets nMaxId + 1.
                            newEvent.PlayEventID = ++nMaxId;
                            newEvent.NewRecord = false;
                            schedule.Add(newEvent);
                        }

                        // An empty schedule still gets one row, dated and timed on 2000-01-01, so
                        // that the table is not written empty. ReadTodayEvents never selects that
                        // row, because its StopDate lies in the past.
                        if (schedule.Count == 0)
                        {
                            // if empty insert a fake row
                            schedule.Add(new JalvoZo.Models.PlayEvent
                            {
                                NewRecord = true, 
                                StartDate = new DateTime(2000, 1, 1),
                                StopDate = new DateTime(2000, 1, 1),
                                StartTime = new DateTime(2000, 1, 1, 1, 0, 0),
                                StopTime = new DateTime(2000, 1, 1, 2, 0, 0)
                            });
                        }

                        // Written with the schema, which the next ReadXml with ReadSchema relies
                        // on.
                        EMSService.ScheduleData.WriteEvents(EMSConsts.GetLocalDataSchemaPath(), schedule);
                        Logger.WriteLog("SCHEDULE", "Save Schedule");
                    }
                }

                // move files to proper locations
                Logger.WriteLog("PUBLISH_FROM", Path.GetFullPath(EMSConsts.GetStagingPath()));

                // media files
                EMSUtils.MoveFolder(EMSConsts.GetStagingMediaPath(), EMSConsts.GetMediaPath(), false, false);

                // plugin files
                EMSUtils.MoveFolder(EMSConsts.GetStagingPluginPath(), EMSConsts.GetPluginPath(), true, false);

                // audio files
                EMSUtils.MoveFolder(EMSConsts.GetStagingAudioPath(), EMSConsts.GetAudioPath(), false, false);

                // all playlists
                EMSUtils.MoveFolder(EMSConsts.GetStagingPlaylistPath(), EMSConsts.GetPlaylistPath(), false, false);

                // all staging schedules XML to schedule path
                EMSUtils.MoveFolder(EMSConsts.GetStagingSchedulePath(), EMSConsts.GetSchedulePath(), false, true);

                // player*.json files to the base folder
                foreach (string src in Directory.GetFiles(EMSConsts.GetStagingPath(), "player*.json"))
                {
                    // An existing file, or even a directory, with the same name at the destination
                    // is removed first, because File.Move does not overwrite.
                    string dst = Path.Combine(EMSConsts.GetBasePath(), Path.GetFileName(src));
                    if (File.Exists(dst))
                    {
                        File.Delete(dst);
                    }
                    if(Directory.Exists(dst))
                    {
                        Directory.Delete(dst, true);
                    }
                    File.Move(src, dst);
                }

                // The whole staging tree is removed; a failure is only logged, and the publish
                // still counts as successful.
                try
                {
                    // cleanup - remove all staging folders
                    Directory.Delete(Path.GetFullPath(EMSConsts.GetStagingPath()), true);
                }
                catch(Exception ex)
                {
                    Logger.WriteLog("DELETE", ex);
                }

                Logger.WriteLog("PUBLISH", "done");
                return true;

            }
            catch (Exception ex)
            {
                Logger.WriteLog("PUBLISH", ex);
                return false;
            }
            finally
            {
                // Cleared in every outcome so that the idle close can work again.
                PublishingActive = false;
            }
        } // End PublishContent()


        /// <summary>
        /// Add new EMS player Form. Used in add screen layout mode.
        /// </summary>
        /// <param name="parent">Panel object to host sub screen in</param>
        public async Task<EMSScreen> AddScreen(ScreenDescriptor descr, string playlist, PlayerFrame parent)
        {
            // Builds a secondary screen for a layout. It copies Display and the given descriptor,
            // and hosts itself inside the parent frame as a non-top-level form when a parent is
            // given. It then takes a monitor's bounds or the descriptor's rectangle and gets
            // frames for the named playlist. The screen is tracked in extraScreens so that
            // DestroyScreen and SendControl reach it. Any error closes the whole service and
            // returns null.
            try
            {
                EMSScreen subScreen = new EMSScreen();	// EMS Form

                subScreen.Display = EMSService.Display;

                subScreen.MyScrDesc = descr;
                subScreen.Text = string.Format("EMS v3.{0} - {1}", 58, playlist);

                // Set position and size based on monitor size information if 
                // available
                if (parent != null)
                {
                    // A form must stop being top-level before another control's collection can
                    // hold it.
                    subScreen.TopLevel = false;
                    parent.Controls.Add(subScreen);
                }
                else
                {
                    subScreen.Show();
                }

                Screen[] scrArray = Screen.AllScreens;
                // A valid Windows screen index wins and fills that monitor's bounds. An index of
                // -1, or one at or beyond the monitor count, falls back to the descriptor's
                // explicit rectangle.
                if ((descr.WinScrIndex >= 0) && (descr.WinScrIndex < scrArray.Length))
                {
                    Rectangle WinScreen = scrArray[descr.WinScrIndex].Bounds;
                    subScreen.Left = WinScreen.Left;
                    subScreen.Top = WinScreen.Top;
                    subScreen.Width = WinScreen.Width;
                    subScreen.Height = WinScreen.Height;
                    Logger.WriteLog("ADD_SCREEN", "Using Windows screen X:{0} Y:{1} Width:{2} Height:{3}", WinScreen.Left, WinScreen.Top, WinScreen.Width, WinScreen.Height);
                }
                else
                {
                    subScreen.Left = descr.Left;
                    subScreen.Top = descr.Top;
                    subScreen.Width = descr.Width;
                    subScreen.Height = descr.Height;
                    Logger.WriteLog("ADD_SCREEN", "Using descriptor X:{0} Y:{1} Width:{2} Height:{3}", MyScrDesc.Left, MyScrDesc.Top, MyScrDesc.Width, MyScrDesc.Height);
                }

                // The back color comes from the descriptor's three byte components.
                subScreen.BackColor = Color.FromArgb(descr.BackColorR, descr.BackColorG, descr.BackColorB);

                // Get new eplayevent for play list
                JalvoZo.Models.PlayEvent pl = new JalvoZo.Models.PlayEvent();
                // A nonzero ID makes CreateEFrames accept the event. The screen is added and
                // returned whatever CreateEFrames reports.
                pl.PlayEventID = 1;
                pl.PlayList = playlist;

                await EMSService.CreateEFrames(subScreen, pl);
                extraScreens.Add(subScreen);
                return subScreen;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("SCREEN", ex);
                MessageBox.Show("Error in creating screen object.\nException: " + ex.Message, "EMS Error");
                this.Close();
                return null;
            }
        }


        // Create new WinScreen and Tcp mailbox
        private async Task CreateScreen()
        {
            // ReadScreenFile overwrites the port, so the old value is kept to detect a change; the
            // TCP server is rebuilt only when the port differs.
            int nOrigPortNo = MyScrDesc.TcpPortNo;   // store original Port Number before reading

            // Read latest config file
            try
            {
                // A read error shows a message and closes the service, but the method goes on with
                // the descriptor as it stands.
                EMSService.ReadScreenFile(MyScrDesc);
                this.TopLevel = false;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("SCREEN READ", ex);
                MessageBox.Show("Error in reading screen descriptor.\nException: " + ex.Message, "EMS Error");
                this.Close();
            }

            // Create screen object
            try
            {
                // Tears down the old main screen, the extra screens and the downloaded wave files
                // before the new screen is made.
                if (emsScreen != null)        // Close existing screen
                {
                    await DestroyScreen();
                }
                emsScreen = new EMSScreen();	// EMS Form

                emsScreen.MyScrDesc = MyScrDesc;
                emsScreen.Display = EMSService.Display;

                emsScreen.Text = string.Format("EMS v3.{0} - {1}", 58, MyScrDesc.ScrName);

                // The shared audio control moves into the new screen; RemoveScreen detached it
                // from the old one.
                emsScreen.Controls.Add(audioPlayer);

                emsScreen.Show();

                Screen[] scrArray = Screen.AllScreens;
                // Same rule as in AddScreen: a valid monitor index fills that monitor; otherwise
                // the descriptor's coordinates are used.
                if ((MyScrDesc.WinScrIndex >= 0) && (MyScrDesc.WinScrIndex < scrArray.Length))
                {
                    Rectangle WinScreen = scrArray[MyScrDesc.WinScrIndex].Bounds;
                    emsScreen.Left = WinScreen.Left;
                    emsScreen.Top = WinScreen.Top;
                    emsScreen.Width = WinScreen.Width;
                    emsScreen.Height = WinScreen.Height;
                    Logger.WriteLog("CREATE_SCREEN", "Using Windows screen X:{0} Y:{1} Width:{2} Height:{3}", WinScreen.Left, WinScreen.Top, WinScreen.Width, WinScreen.Height);
                }
                else
                {
                    emsScreen.Left = MyScrDesc.Left;
                    emsScreen.Top = MyScrDesc.Top;
                    emsScreen.Width = MyScrDesc.Width;
                    emsScreen.Height = MyScrDesc.Height;
                    Logger.WriteLog("CREATE_SCREEN", "Using descriptor X:{0} Y:{1} Width:{2} Height:{3}", MyScrDesc.Left, MyScrDesc.Top, MyScrDesc.Width, MyScrDesc.Height);
                }

                emsScreen.BackColor = Color.FromArgb(MyScrDesc.BackColorR, MyScrDesc.BackColorG, MyScrDesc.BackColorB);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("SCREEN CREATE", ex);
                MessageBox.Show("Error in creating screen object.\nException: " + ex.Message, "EMS Error");
                this.Close();
            }

            // Create Port object
            if (MyScrDesc.TcpPortNo != nOrigPortNo)
            {
                // create new TCP server
                try
                {
                    // The old server is stopped and dropped before a new provider and server are
                    // created on the new port.
                    if (Server != null)
                    {
                        Server.Stop();
                        Server = null;
                    }

                    if (Provider != null)
                        Provider = null;

                    Provider = new EMSServiceProvider();

                    // Create Tcp server
                    Server = new TcpLib.TcpServer(Provider, MyScrDesc.TcpPortNo);

                    // Start Tcp server
                    if (!Server.Start())
                    {
                        // When the port is busy: with KillViaTakenPort, the process holding it is
                        // asked to quit and the start is retried. Otherwise, with QuitIfPortTaken,
                        // this player closes. With neither flag, it keeps running without a TCP
                        // server.
                        if (MyScrDesc.KillViaTakenPort)
                        {
                            // At most five rounds. Each connects to the port locally, reads up to
                            // 1024 bytes of whatever the holder sends first, writes
                            // "QUIT<EMS_EOT>", waits a second and tries Start again. A failed
                            // connect is logged and still counts as a round.
                            int retry = 5;
                            while (!Server.Start())
                            {
                                byte[] b;
                                try
                                {
                                    TcpClient tc = new TcpClient();
                                    await tc.ConnectAsync("localhost", MyScrDesc.TcpPortNo);
                                    using (NetworkStream stream = tc.GetStream())
                                    {
                                        b = new byte[1024];
                                        await stream.ReadAsync(b, 0, b.Length);
                                        StreamWriter sw = new StreamWriter(stream);
                                        await sw.WriteAsync("QUIT<EMS_EOT>");
                                        await sw.FlushAsync();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.WriteLog("Kill", ex);
                                }
                                if (--retry <= 0)
                                    break;
                                await Task.Delay(1000);
                            }
                        }
                        else if (MyScrDesc.QuitIfPortTaken)
                        {
                            Logger.WriteLog("CLOSE", "Port taken");
                            this.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("SCREEN COMM", ex);
                    MessageBox.Show("Error in communications socket.\nException: " + ex.Message, "EMS Error");
                    this.Close();
                }
            }

            // Speech settings are reread from the playlist folder on every screen build. A new
            // processor is created only when voice is enabled, and it replaces the previous one.
            Speech = LoadSpeechData(EMSConsts.GetPlaylistPath());
            if (Speech?.EnableVoice == true)
            {
                SpeechProc = new SpeechProcessor();
                SpeechProc.Load(Speech, MyScrDesc, this);
            }

            // SignalR is used only when the descriptor names a command server.
            if (!string.IsNullOrEmpty(MyScrDesc.CommandServer) && Display != null)
            {
                ConnectSignalR();
            }
        }

        /// <summary>
        /// Static, so that the static CreateFramesOnScreen can reload its grammar after building
        /// frames.
        /// </summary>
        static SpeechProcessor SpeechProc = null;

        async void ConnectSignalR()
        {
            // keep a bit of a backoff (1 to 2 to 4 to 8 ... to 600sec (10mins))
            backOff *= 2;
            // Doubling happens on every call, before connecting. The first attempt sets 2, so
            // after repeated failures the waits run 2, 4, 8 … seconds up to 600. After a
            // successful start resets it to 1, a later drop waits 1 second and the next attempt
            // sets 2.
            if (backOff >= 600)
            {
                backOff = 600;
            }

            // The hub URL is the command server with "signagehub" appended; ReadScreenFile
            // guarantees the trailing slash.
            var connection = new HubConnectionBuilder()
                .WithUrl(MyScrDesc.CommandServer + "signagehub")
                .Build();
            // The new connection becomes current before the old one is disposed, so the old
            // connection's Closed handler finds it is no longer current and does not reconnect.
            var previous = hubConnection;
            hubConnection = connection;
            if (previous != null) await previous.DisposeAsync();

            // if disconnected, try to reconnect (a replaced connection leaves that to its successor)
            connection.Closed += async ex =>
            {
                // Only the current connection schedules a reconnect.
                if (connection != hubConnection) return;
                Logger.WriteLog("HUB", ex);
                await connection.DisposeAsync();
                await Task.Delay(backOff * 1000);
                // Not awaited; each call builds a completely new connection with fresh handlers.
                ConnectSignalR();
            };

            // playback audio files
            connection.On("AudioPlayback", async () => await PlayAudio());

            // play audio stream
            connection.On<int, int>("AudioStream", (displayID, audioFileID) =>
            {
                // Messages carry a display ID, and only the matching display acts on them.
                if (Display.DisplayID == displayID)
                {
                    // Queued to the pool because PlaySync blocks until the clip ends. The screen
                    // is muted during playback, and afterwards the server is told through
                    // audioDequeue that the clip was played.
                    ThreadPool.QueueUserWorkItem((x) =>
                    {
                        try
                        {
                            WebClient client = new WebClient();
                            emsScreen.Mute(true);
                            client.DownloadData(MyScrDesc.CommandServer + "api/signage/audio?AudioFileID=" + audioFileID);
                            var player = new System.Media.SoundPlayer(client.OpenRead(MyScrDesc.CommandServer + "api/signage/audio?AudioFileID=" + audioFileID));
                            player.PlaySync();
                            var json = client.DownloadString($"{MyScrDesc.CommandServer}api/signage/audioDequeue?DisplayID={Display.DisplayID}&AudioFileID={audioFileID}");
                            var response = JsonConvert.DeserializeObject<ApiResponse<AudioFile[]>>(json);
                            if (response == null || response.Code != (int)ApiResult.Success)
                            {
                                Logger.WriteLog("AudioDequeue", response?.Message ?? "Unknown");
                            }
                            emsScreen.Mute(false);
                        }
                        catch(Exception ex)
                        {
                            Logger.WriteLog("AudioPlayback", ex);
                        }
                    });
                }
            });
            
            // Trigger playlist
            connection.On<int, string>("TriggerPlaylist", (displayID, playlist) =>
            {
                try
                {
                    if (emsScreen != null && displayID == Display.DisplayID)
                    {
                        // The playlist name from the hub is joined under the local playlist
                        // folder.
                        emsScreen.SwitchPlaylist(Path.Combine(EMSConsts.GetPlaylistPath(), playlist));
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("TriggerPlaylist", ex);
                }
            });

            connection.On<string, string>("PlayItem", (originalPlaylist, syncID) =>
            {
                try
                {
                    if (emsScreen != null)
                    {
                        // PlayItem messages carry no display ID, so every connected player applies
                        // them.
                        emsScreen.SwitchPlaylistItem(originalPlaylist, syncID);
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("PlayItem", ex);
                }
            });

            // player commands
            connection.On<int, string>("Command", async (displayID, command) =>
            {
                try
                {
                    if (emsScreen != null && displayID == Display.DisplayID && Provider != null && emsScreen != null)
                    {
                        // Hub commands go to the same provider object the TCP server was given,
                        // with null in place of a client connection.
                        await Provider.ProcessCommand(null, command, emsScreen.MyScrDesc);
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("TriggerPlaylist", ex);
                }
            });

            try
            {
                // connect
                await connection.StartAsync();

                // join group #
                if (Display != null)
                {
                    // After connecting, the player registers its display ID with the hub. A
                    // failure in either step falls into the retry path below.
                    await connection.InvokeAsync("Connect", Display.DisplayID);
                }

                backOff = 1;
            }
            catch (Exception ex)
            {
                // A failed connection is disposed, and a new attempt follows after backOff
                // seconds.
                Logger.WriteLog("HUB", ex);
                await connection.DisposeAsync();
                await Task.Delay(backOff * 1000);
                ConnectSignalR();
            }
        }

        private async Task PlayAudio()
        {
            // Fetches the display's queued audio list from the command server and plays every
            // entry on a pool thread with the screen muted. Each entry is downloaded to a new
            // GUID-named .wav in the working directory. It is played through the audio control on
            // the UI thread once the control reports Ready, then acknowledged with audioDequeue. A
            // failed entry is logged and the loop moves on.
            WebClient client = new WebClient();
            try
            {
                var json = await client.DownloadStringTaskAsync(MyScrDesc.CommandServer + "api/signage/audioList?DisplayID=" + Display.DisplayID);
                var response = JsonConvert.DeserializeObject<ApiResponse<AudioFile[]>>(json);
                if (response != null && response.Code == (int)ApiResult.Success)
                {
                    // Playback runs in the background, so the hub handler's await returns right
                    // after the list is fetched.
                    ThreadPool.QueueUserWorkItem(async (x) =>
                    {
                        // turn off volume
                        emsScreen.Mute(true);
                        foreach (AudioFile a in response.Data)
                        {
                            try
                            {
                                var file = Path.GetFullPath(Guid.NewGuid().ToString() + ".wav");

                                client.DownloadFile(MyScrDesc.CommandServer + "api/signage/audio?AudioFileID=" + a.ID, file);

                                // Recorded so that DestroyScreen deletes the file later.
                                WaveFiles.Add(file);


                                // Polls every 100 ms. Waiting for Ready before each file keeps one
                                // clip from cutting off the previous one.
                                while (!audioPlayer.Ready)
                                {
                                    await Task.Delay(100);
                                }

                                // Invoke runs the call on the UI thread that owns the audio
                                // control.
                                this.Invoke(new PlayAudioHandler(audioPlayer.PlayAudio), file);

                                // Reuses the response variable; the list being iterated was
                                // captured before the loop started, so replacing it here does not
                                // change the loop.
                                json = client.DownloadString($"{MyScrDesc.CommandServer}api/signage/audioDequeue?DisplayID={Display.DisplayID}&AudioFileID={a.ID}");
                                response = JsonConvert.DeserializeObject<ApiResponse<AudioFile[]>>(json);
                                if (response == null || response.Code != (int)ApiResult.Success)
                                {
                                    Logger.WriteLog("AudioDequeue", response?.Message ?? "Unknown");
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.WriteLog("SoundFile", MyScrDesc.CommandServer + "api/signage/audio?AudioFileID=" + a.ID);
                                Logger.WriteLog("SoundPlayer", ex);
                            }
                        }
                        // turn volume back
                        emsScreen.Mute(false);
                    });
                }
                else
                {
                    Logger.WriteLog("AudioPlayback", response?.Message ?? "Unknown");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("AudioPlayback", ex);
            }
        }

        /// <summary>
        /// Returns null when the folder has no speech.json; CreateScreen then skips voice
        /// processing.
        /// </summary>
        public static SpeechData LoadSpeechData(string path)
        {
            string file = Path.Combine(path, "speech.json");
            if (File.Exists(file))
            {
                return JsonConvert.DeserializeObject<SpeechData>(File.ReadAllText(file));
            }
            return null;
        }

        // Read Screen Descriptor file and fill descriptor info object
        public static void ReadScreenFile(ScreenDescriptor MyScrDesc)
        {
            // Reads the first row of the descriptor XML. Each value is read as a string and
            // converted, and a DBNull value falls back to the default in its ternary, such as port
            // 5050, hostname localhost or color 0. Columns missing from the file get defaults too.
            // Conversion errors throw to the caller.
            DataSet dsScreen = new DataSet("EMSScreen");		// EMS Descriptor dataset

            dsScreen.ReadXml(EMSConsts.GetScreenDescriptor());
            // Only the first row counts; an empty table throws.
            DataRow row = dsScreen.Tables[0].Rows[0];

            // Populate data values
            MyScrDesc.ScrName = (row["ScrName"] != System.DBNull.Value) ? (string)(row["ScrName"]) : "";		// Screen Name
            string strTemp = (row["WinScrIndex"] != System.DBNull.Value) ? (string)(row["WinScrIndex"]) : "";	// Windows Screen Index
            MyScrDesc.WinScrIndex = Convert.ToInt32(strTemp);
            strTemp = (row["Left"] != System.DBNull.Value) ? (string)(row["Left"]) : "0";			// Screen left
            MyScrDesc.Left = Convert.ToInt32(strTemp);
            strTemp = (row["Top"] != System.DBNull.Value) ? (string)(row["Top"]) : "0";				// Screen top
            MyScrDesc.Top = Convert.ToInt32(strTemp);
            strTemp = (row["Width"] != System.DBNull.Value) ? (string)(row["Width"]) : "0";			// Screen Width
            MyScrDesc.Width = Convert.ToInt32(strTemp);
            strTemp = (row["Height"] != System.DBNull.Value) ? (string)(row["Height"]) : "0";		// Screen Height
            MyScrDesc.Height = Convert.ToInt32(strTemp);
            strTemp = (row["BackColorR"] != System.DBNull.Value) ? (string)(row["BackColorR"]) : "0";	// Back color R
            // Color values are converted to byte, so anything above 255 throws OverflowException.
            MyScrDesc.BackColorR = Convert.ToByte(strTemp);
            strTemp = (row["BackColorG"] != System.DBNull.Value) ? (string)(row["BackColorG"]) : "0";	// Back color G
            MyScrDesc.BackColorG = Convert.ToByte(strTemp);
            strTemp = (row["BackColorB"] != System.DBNull.Value) ? (string)(row["BackColorB"]) : "0";	// Back color B
            MyScrDesc.BackColorB = Convert.ToByte(strTemp);
            strTemp = (row["TcpHostname"] != System.DBNull.Value) ? (string)(row["TcpHostname"]) : "localhost";	// Tcp hostname
            MyScrDesc.TcpHostname = Convert.ToString(strTemp);
            strTemp = (row["TcpPortNo"] != System.DBNull.Value) ? (string)(row["TcpPortNo"]) : "5050";	// Tcp port number
            MyScrDesc.TcpPortNo = Convert.ToInt32(strTemp);
            strTemp = (row["ComPort"] != System.DBNull.Value) ? (string)(row["ComPort"]) : "0";	// Com port
            MyScrDesc.ComPort = Convert.ToByte(strTemp);
            // Columns from here on may be absent from the file; in that case each gets a fixed
            // default.
            if (dsScreen.Tables[0].Columns.Contains("RestartOnPublish"))
            {
                strTemp = (row["RestartOnPublish"] != System.DBNull.Value) ? (string)(row["RestartOnPublish"]) : "false";
                MyScrDesc.RestartOnPublish = Convert.ToBoolean(strTemp);	// Restart player on publish
            }
            else
                MyScrDesc.RestartOnPublish = false;

            if (dsScreen.Tables[0].Columns.Contains("LiveCaptureTimerDelay"))
            {
                strTemp = (row["LiveCaptureTimerDelay"] != System.DBNull.Value) ? (string)(row["LiveCaptureTimerDelay"]) : "1000";
                MyScrDesc.LiveCaptureTimerDelay = Convert.ToInt32(strTemp);	// Live stream capture timer delay
            }
            else
                MyScrDesc.LiveCaptureTimerDelay = 1000;

            if (dsScreen.Tables[0].Columns.Contains("QuitIfPortTaken"))
            {
                strTemp = (row["QuitIfPortTaken"] != System.DBNull.Value) ? (string)(row["QuitIfPortTaken"]) : "false";
                MyScrDesc.QuitIfPortTaken = Convert.ToBoolean(strTemp);	// Quit player if port taken
            }
            else
                MyScrDesc.QuitIfPortTaken = false;

            if (dsScreen.Tables[0].Columns.Contains("KillViaTakenPort"))
            {
                strTemp = (row["KillViaTakenPort"] != System.DBNull.Value) ? (string)(row["KillViaTakenPort"]) : "false";
                MyScrDesc.KillViaTakenPort = Convert.ToBoolean(strTemp);	// Kill player holding the port
            }
            else
                MyScrDesc.KillViaTakenPort = false;

            if (dsScreen.Tables[0].Columns.Contains("AudioEndPoint"))
            {
                MyScrDesc.AudioEndPoint = (row["AudioEndPoint"] != System.DBNull.Value) ? (string)(row["AudioEndPoint"]) : "";
            }
            else
                MyScrDesc.AudioEndPoint = "";

            if (dsScreen.Tables[0].Columns.Contains("AudioMuted"))
            {
                strTemp = (row["AudioMuted"] != System.DBNull.Value) ? (string)(row["AudioMuted"]) : "false";
                MyScrDesc.AudioMuted = Convert.ToBoolean(strTemp);	// Audio muted
            }
            else
                MyScrDesc.AudioMuted = false;

            if (dsScreen.Tables[0].Columns.Contains("PreloadRetainIfRepeat"))
            {
                strTemp = (row["PreloadRetainIfRepeat"] != System.DBNull.Value) ? (string)(row["PreloadRetainIfRepeat"]) : "false";
                MyScrDesc.PreloadRetainIfRepeat = Convert.ToBoolean(strTemp);	// Auto select next preloaded frame
            }
            else
                MyScrDesc.PreloadRetainIfRepeat = false;

            if (dsScreen.Tables[0].Columns.Contains("PreloadPostponeConstruct"))
            {
                strTemp = (row["PreloadPostponeConstruct"] != System.DBNull.Value) ? (string)(row["PreloadPostponeConstruct"]) : "false";
                MyScrDesc.PreloadPostponeConstruct = Convert.ToBoolean(strTemp);	// Turn preloading on
            }
            else
                MyScrDesc.PreloadPostponeConstruct = false;

            if (dsScreen.Tables[0].Columns.Contains("PreloadPostponeSize"))
            {
                strTemp = (row["PreloadPostponeSize"] != System.DBNull.Value) ? (string)(row["PreloadPostponeSize"]) : "1";
                MyScrDesc.PreloadPostponeSize = Convert.ToInt32(strTemp);	// Delay construction of frame
            }
            else
                MyScrDesc.PreloadPostponeSize = 1;

            // A missing CommandServer column or a null value both give an empty string, which
            // turns SignalR and log upload off.
            MyScrDesc.CommandServer = dsScreen.Tables[0].Columns.Contains("CommandServer") && row["CommandServer"] != DBNull.Value ? (string)row["CommandServer"] : "";
            // A trailing slash is added so that API paths such as "api/signage/..." and
            // "signagehub" can be appended directly.
            if (!string.IsNullOrEmpty(MyScrDesc.CommandServer) && !MyScrDesc.CommandServer.EndsWith("/"))
            {
                MyScrDesc.CommandServer += "/";
            }

            if (dsScreen.Tables[0].Columns.Contains("ProjectCode"))
            {
                // When the column is absent, ProjectCode keeps whatever value the descriptor
                // already held.
                MyScrDesc.ProjectCode = (row["ProjectCode"] != System.DBNull.Value) ? (string)(row["ProjectCode"]) : "";
            }
        }

        // Write Screen Descriptor file from descriptor info object
        public static bool WriteScreenFile(ScreenDescriptor MyScrDesc)
        {
            try
            {
                // Writes the descriptor as a one-row table with typed columns, using the same
                // column set ReadScreenFile reads, and overwrites the descriptor file. Any failure
                // is logged and reported as false.
                DataSet dsScreen = new DataSet("EMSScreen");		// EMS Descriptor dataset
                DataTable tbScreen = new DataTable("ScreenDescriptor");			// Screen Descriptor dataset
                dsScreen.Tables.Add(tbScreen);
                tbScreen.Columns.Add("ScrName", System.Type.GetType("System.String"));
                tbScreen.Columns.Add("WinScrIndex", System.Type.GetType("System.Int32"));
                tbScreen.Columns.Add("Left", System.Type.GetType("System.Int32"));
                tbScreen.Columns.Add("Top", System.Type.GetType("System.Int32"));
                tbScreen.Columns.Add("Width", System.Type.GetType("System.Int32"));
                tbScreen.Columns.Add("Height", System.Type.GetType("System.Int32"));
                tbScreen.Columns.Add("BackColorR", System.Type.GetType("System.Int32"));
                tbScreen.Columns.Add("BackColorG", System.Type.GetType("System.Int32"));
                tbScreen.Columns.Add("BackColorB", System.Type.GetType("System.Int32"));
                tbScreen.Columns.Add("TcpHostname", System.Type.GetType("System.String"));
                tbScreen.Columns.Add("TcpPortNo", System.Type.GetType("System.Int32"));
                tbScreen.Columns.Add("ComPort", System.Type.GetType("System.Int32"));
                tbScreen.Columns.Add("RestartOnPublish", System.Type.GetType("System.Boolean"));
                tbScreen.Columns.Add("LiveCaptureTimerDelay", System.Type.GetType("System.Int32"));
                tbScreen.Columns.Add("QuitIfPortTaken", System.Type.GetType("System.Boolean"));
                tbScreen.Columns.Add("KillViaTakenPort", System.Type.GetType("System.Boolean"));
                tbScreen.Columns.Add("AudioEndPoint", System.Type.GetType("System.String"));
                tbScreen.Columns.Add("AudioMuted", System.Type.GetType("System.Boolean"));
                tbScreen.Columns.Add("PreloadRetainIfRepeat", System.Type.GetType("System.Boolean"));
                tbScreen.Columns.Add("PreloadPostponeConstruct", System.Type.GetType("System.Boolean"));
                tbScreen.Columns.Add("PreloadPostponeSize", System.Type.GetType("System.Int32"));
                tbScreen.Columns.Add("CommandServer", System.Type.GetType("System.String"));
                tbScreen.Columns.Add("ProjectCode", System.Type.GetType("System.String"));

                DataRow row = tbScreen.NewRow();

                // Populate data values
                row["ScrName"] = MyScrDesc.ScrName;			// Screen Name
                row["WinScrIndex"] = MyScrDesc.WinScrIndex;		// Windows Screen Index
                row["Left"] = MyScrDesc.Left;				// Screen left
                row["Top"] = MyScrDesc.Top;					// Screen top
                row["Width"] = MyScrDesc.Width;				// Screen Width
                row["Height"] = MyScrDesc.Height;			// Screen Height
                row["BackColorR"] = MyScrDesc.BackColorR;	// Back color R
                row["BackColorG"] = MyScrDesc.BackColorG;	// Back color G
                row["BackColorB"] = MyScrDesc.BackColorB;	// Back color B
                row["TcpHostname"] = MyScrDesc.TcpHostname;	// Tcp hostname
                row["TcpPortNo"] = MyScrDesc.TcpPortNo;		// Tcp port number
                row["ComPort"] = MyScrDesc.ComPort;			// Com port
                row["RestartOnPublish"] = MyScrDesc.RestartOnPublish;	// Restart Player on Publish
                row["LiveCaptureTimerDelay"] = MyScrDesc.LiveCaptureTimerDelay;	// Live stream capture timer delay
                row["QuitIfPortTaken"] = MyScrDesc.QuitIfPortTaken;	// Quit Player if port taken
                row["KillViaTakenPort"] = MyScrDesc.KillViaTakenPort;	// Kill Player if port taken
                row["AudioEndPoint"] = MyScrDesc.AudioEndPoint;	//  Audio End Point Name
                row["AudioMuted"] = MyScrDesc.AudioMuted;	// Audio Muted
                row["PreloadRetainIfRepeat"] = MyScrDesc.PreloadRetainIfRepeat;	// Auto select next preloaded frame
                row["PreloadPostponeConstruct"] = MyScrDesc.PreloadPostponeConstruct;	// Turn preloading on
                row["PreloadPostponeSize"] = MyScrDesc.PreloadPostponeSize;	// Delay construction of frame
                row["CommandServer"] = MyScrDesc.CommandServer;
                row["ProjectCode"] = MyScrDesc.ProjectCode;

                tbScreen.Rows.Add(row);
                dsScreen.WriteXml(EMSConsts.GetScreenDescriptor());	// Write EMS settings
            }
            catch (Exception ex)
            {
                Logger.WriteLog("SETUP", ex);
                return false;
            }

            // Successful write or don't care?
            return true;
        } //end WriteScreenFile()

        /// <summary>
        /// Async void: the caller does not wait for the screen to finish broadcasting, and nothing
        /// happens when no main screen exists.
        /// </summary>
        public async void BroadcastData(string data)
        {
            if (emsScreen != null)
            {
                await emsScreen.BroadcastData(data);
            }
        }

        // Garbage collect WinScreen and Tcp mailbox
        public async Task RemoveScreen(EMSScreen screen)
        {
            // Removes a screen from extraScreens if it is there and takes the shared audio control
            // off it. A screen hosted in a parent frame is detached and its frames cleared; a
            // top-level screen is closed.
            if (extraScreens.Contains(screen))
            {
                extraScreens.Remove(screen);
            }

            if (screen != null)
            {
                // Detaching the shared control first keeps it from being disposed along with a
                // closed form.
                if (screen.Controls.Contains(audioPlayer))
                {
                    screen.Controls.Remove(audioPlayer);
                }

                if (screen.Parent != null)
                {
                    screen.Parent.Controls.Remove(screen);
                    await screen.ClearFrames();
                }
                else
                {
                    screen.Close();
                }
            }
        } // End RemoveScreen();

        // Garbage collect WinScreen and Tcp mailbox
        public async Task DestroyScreen()
        {
            // Deletion errors are ignored, for example when a file is still in use or already
            // gone.
            foreach (string f in WaveFiles)
            {
                try
                {
                    File.Delete(f);
                }
                catch (Exception)
                {
                }
            }

            // Stops the audio schedule's playback before its host screen goes away.
            audioPlayer.StopAudio();

            // Iterates over a copy, because RemoveScreen removes entries from extraScreens.
            foreach (EMSScreen extra in extraScreens.ToArray())
            {
                await RemoveScreen(extra);
            }
            extraScreens.Clear();

            if (emsScreen != null)
            {
                // Free up main EMS Window
                await RemoveScreen(emsScreen);
            }
            emsScreen = null;

            // Forces a collection after the screens and their frames have been released.
            System.GC.Collect();
        }

        public void SendControl(Action<PlayerFrame> frameAction)
        {
            // Extra screens receive the action first, the main screen last.
            foreach (EMSScreen s in extraScreens.ToArray())
            {
                s.SendControl(frameAction);
            }
            emsScreen.SendControl(frameAction);
        }


        /// <summary>
        /// Writes a gzip copy next to the file as name.gz, leaving hidden files and files ending in
        /// .gz alone. The source is opened even when it is skipped, and it is never deleted here.
        /// </summary>
        public static void Compress(FileInfo fi)
        {
            // Get the stream of the source file.
            using (FileStream inFile = fi.OpenRead())
            {
                // Prevent compressing hidden and already compressed files.
                if ((File.GetAttributes(fi.FullName) & FileAttributes.Hidden) != FileAttributes.Hidden & fi.Extension != ".gz")
                {
                    // Create the compressed file.
                    using (FileStream outFile = File.Create(fi.FullName + ".gz"))
                    {
                        using (GZipStream Compress = new GZipStream(outFile, CompressionMode.Compress))
                        {
                            // Copy the source file into the compression stream.
                            inFile.CopyTo(Compress);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// GetEffectivePlayEvent calls this on every timer tick, so the lock and the five-minute
        /// stamp allow only one run at a time and at most one start per five minutes. A run trims
        /// the local "log" folder. When a command server is set, it also compresses the tracking
        /// logs and uploads those the server lacks.
        /// </summary>
        public async void CompressLog()
        {
            lock (CompressLocker)
            {
                if (CompressInProgress)
                    return;

                if (LastCompress.AddMinutes(5) > DateTime.Now)
                    return;

                // The stamp is set when a run starts, so a failing run also waits five minutes
                // before the next one.
                LastCompress = DateTime.Now;
                CompressInProgress = true;
            }
            try
            {
                int nCount = 0;
                // Logs last written more than two years ago are deleted. Those older than 30 days
                // are gzipped and then deleted.
                DateTime dtCompress = DateTime.Today.AddDays(-30);
                DateTime dtDelete = DateTime.Today.AddYears(-2);
                foreach (string f in Directory.GetFiles("log", "*.log"))
                {
                    FileInfo fi = new FileInfo(f);
                    if (fi.LastWriteTime < dtDelete)
                    {
                        File.Delete(f);
                    }
                    else if (fi.LastWriteTime < dtCompress)
                    {
                        // At most 51 files are compressed per run, because the counter reaches 51
                        // before the break.
                        Compress(fi);
                        File.Delete(f);

                        // only compress 50 per call
                        if (++nCount > 50)
                            break;
                    }
                }

                // Archives are also removed once they are more than two years old.
                foreach (string f in Directory.GetFiles("log", "*.gz"))
                {
                    FileInfo fi = new FileInfo(f);
                    if (fi.LastWriteTime < dtDelete)
                    {
                        File.Delete(f);
                    }
                }

                if (!string.IsNullOrEmpty(MyScrDesc.CommandServer))
                {
                    WebClient wc = new WebClient();
                    // The server's list of logs it already holds for this display, with sizes and
                    // modification times.
                    var json = await wc.DownloadStringTaskAsync($"{MyScrDesc.CommandServer}api/signage/logs?DisplayID={EMSService.Display.DisplayID}");
                    var response = JsonConvert.DeserializeObject<ApiResponse<List<LogFileInfo>>>(json);
                    if (response != null && response.Code == (int)ApiResult.Success)
                    {
                        // Suffix of today's tracking log, built from today's date in yyyyMMdd
                        // form.
                        string today = $"_{DateTime.Today:yyyyMMdd}.log";

                        // compress all the *.log files first
                        foreach (string file in Directory.GetFiles(Tracking.LogFolder, "*.log"))
                        {
                            // Every .log in the tracking folder gets a fresh .gz, overwritten on
                            // each run. The original is deleted unless it is today's file, which
                            // is still being written.
                            using (Stream output = new GZipStream(new FileStream(file + ".gz", FileMode.Create), CompressionMode.Compress))
                            {
                                using (Stream input = new FileStream(file, FileMode.Open))
                                {
                                    await input.CopyToAsync(output);
                                }

                                if (!file.EndsWith(today))
                                {
                                    File.Delete(file);
                                }
                            }
                        }

                        // The suffix is extended so that it matches the archive name of today's
                        // log.
                        today += ".gz";

                        // send to command server
                        foreach (string file in Directory.GetFiles(Tracking.LogFolder, "*.log.gz"))
                        {
                            // The server's entry is matched by file name.
                            var name = Path.GetFileName(file);
                            var info = response.Data?.FirstOrDefault(x => x.Name == name);
                            FileInfo fi = new FileInfo(file);

                            // if info has already and file size is the same, skip it
                            // if it's 'today' log, then upload at most every 2 hours.
                            if (info != null)
                            {
                                // Skipped when the server's size equals the local one. Today's
                                // archive is uploaded at most once per two hours after the
                                // server's copy changed.
                                if (info.Size == fi.Length)
                                    continue;

                                if (name.EndsWith(today) && info.LastModified.AddHours(2) >= DateTime.Now)
                                    continue;
                            }

                            // The upload response body is parsed as an ApiResponse; a failure code
                            // is only logged.
                            var buffer = await wc.UploadFileTaskAsync($"{MyScrDesc.CommandServer}api/signage/log/{name}?DisplayID={EMSService.Display.DisplayID}", file);
                            var result = JsonConvert.DeserializeObject<ApiResponse>(Encoding.UTF8.GetString(buffer));
                            if (result == null || result.Code != (int)ApiResult.Success)
                            {
                                Logger.WriteLog("ARCHIVE", result?.Message ?? "Unknown");
                            }
                            else
                            {
                                Logger.WriteLog("ARCHIVE", "{0} uploaded", file);
                            }
                        }
                    }
                    else
                    {
                        Logger.WriteLog("ARCHIVE", response?.Message ?? "Unknown");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("ARCHIVE", ex);
            }
            finally
            {
                // Cleared in finally, so that a failed run does not block later runs.
                lock (CompressLocker)
                {
                    CompressInProgress = false;
                }
            }
        }

        // Load Play Events
        public void LoadTodayPlayEvents()
        {
            try
            {
                // TriggerTimeout sorts today's events into three lists: 0 for scheduled playback,
                // positive for touch-trigger playlists and negative for audio-only events, which
                // are reset to 0 on the way in. The lists are cleared only after the read
                // succeeds, so a read failure keeps the previous lists and shows a message box.
                DateTime dTest = DateTime.Now;

                List<JalvoZo.Models.PlayEvent> allEvents = ScheduleData.ReadTodayEvents(dTest.Date);

                myPlayEvents.Clear();           // Clear current event list
                myTriggerEvents.Clear();
                myAudioEvents.Clear();

                foreach (JalvoZo.Models.PlayEvent e in allEvents)
                {
                    if (e.TriggerTimeout == 0)
                    {
                        myPlayEvents.Add(e);
                    }
                    else if (e.TriggerTimeout < 0)
                    {
                        e.TriggerTimeout = 0;
                        myAudioEvents.Add(e);
                    }
                    else
                    {
                        myTriggerEvents.Add(e);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("SCREEN", ex);
                MessageBox.Show("Error in reading SQL query.\nException: " + ex.Message, "EMS Error");
            }
        } // End LoadTodayPlayEvents()

        // Get Highes Priority Play Event based on the supplied range of valid play events
        public JalvoZo.Models.PlayEvent GetEffectivePlayEvent()
        {
            // Every caller, including each timer tick, may start log archiving through this;
            // CompressLog's own throttle limits that.
            CompressLog();
            // Uses the trigger list while a trigger is active, otherwise the regular list.
            return JalvoZo.Models.PlayEvent.GetEffective(DateTime.Now, TriggerActive ? myTriggerEvents : myPlayEvents);
        }

        public JalvoZo.Models.PlayEvent GetEffectiveAudioPlayEvent()
        {
            // An event that was never filled means none; its ID reads 0 for callers.
            JalvoZo.Models.PlayEvent sRet = new JalvoZo.Models.PlayEvent();
            DateTime d = DateTime.Now;
            foreach (JalvoZo.Models.PlayEvent pl in myAudioEvents)
            {
                // The window is inclusive at both ends and uses only the time of day;
                // ReadTodayEvents has already applied date, enabled and weekday filters.
                if (d.TimeOfDay >= pl.StartTime.TimeOfDay &&
                    d.TimeOfDay <= pl.StopTime.TimeOfDay)
                {
                    // The first matching event is taken, and later ones replace it only with a
                    // strictly higher priority, so ties keep the earlier event in list order.
                    if (sRet.PlayEventID == 0 || sRet.Priority < pl.Priority)
                    {
                        sRet = pl;     // Found play from desired list and has higher or double priority of last one found                
                    }
                }
            }
            return sRet;
        } // End GetEffectiveAudioPlayEvent()

        // Create new play lists from this active play event
        public static async Task<bool> CreateEFrames(EMSScreen emsScreen, JalvoZo.Models.PlayEvent pl, bool preview = false)
        {
            // An event with neither an ID nor a playlist does nothing. Otherwise frames are built,
            // and the screen records the event, takes its topmost flag and is activated even if
            // the build failed; the caller gets the success flag.
            if (pl.PlayEventID > 0 || (!string.IsNullOrEmpty(pl.PlayList)))
            {
                bool success = await EMSService.CreateFramesOnScreen(emsScreen, pl.PlayList, preview);

                emsScreen.ActPlayEvent = pl;                          // Set Active PlayEvent
                emsScreen.TopMost = pl.MakePlayerTopMost;
                emsScreen.Activate();
                return success;
            }
            else
                return false;
        } // End CreateFrames()

        // Create new play lists from this active play event
        public static async Task<bool> CreateFramesOnScreen(EMSScreen emsScreen, string playlist, bool preview = false)
        {
            // Loads the playlist XML from the playlist folder into the model and returns false if
            // the file is missing. Each frame becomes a PlayerFrame on the screen with all of the
            // playlist's items handed to it. Frames start only after all of them exist, so they
            // begin together. Any exception is logged and returns false, leaving the frames
            // already added in place.
            JalvoZo.Models.PlaylistBase<JalvoZo.Models.FrameBase<PlayItem>, PlayItem> screen = new JalvoZo.Models.PlaylistBase<JalvoZo.Models.FrameBase<PlayItem>, PlayItem>();
            try
            {
                // Read Play Event file into temp dataset and create new Play Event List
                string strTemp = Path.Combine(EMSConsts.GetPlaylistPath(), playlist);
                DataSet dsTemp = new DataSet("EMSScreenFile");
                if (File.Exists(strTemp))
                {
                    dsTemp.ReadXml(strTemp);    // read events into dataset
                    screen.Read(dsTemp); // read into object
                }
                else
                {
                    return false;
                }

                List<PlayItem> playItems = screen.AllItems;

                emsScreen.SetCheckpointFrames();
                emsScreen.OriginalPlaylist = screen.OriginalName;
                List<PlayerFrame> newFrames = new List<PlayerFrame>();
                foreach (JalvoZo.Models.FrameBase<PlayItem> frm in screen.Frames)
                {
                    // A frame uses its own color only when UseFrameColor is set, otherwise the
                    // playlist background. Opacity is stored as a percentage, so 75 becomes 0.75.
                    PlayerFrame newPlayerFrame = await emsScreen.AddPlayerFrame(
                        frm.FrameID,
                        frm.Name,
                        frm.X,
                        frm.Y,
                        frm.Width,
                        frm.Height,
                        Color.FromArgb(frm.UseFrameColor ? frm.Color : screen.Background),
                        frm.PermanentMute,
                        frm.Shuffle,
                        frm.Opacity / 100.0);
                    newPlayerFrame.PlaylistName = playlist;
                    newPlayerFrame.PlaylistWidth = screen.Width;
                    newPlayerFrame.PlaylistHeight = screen.Height;

                    // Records the frame's geometry as X|Y|Width|Height|Name, keyed by frame ID and
                    // playlist.
                    Tracking.WriteLog($"FRAME/{newPlayerFrame.FrameID}/{playlist}", $"{frm.X}|{frm.Y}|{frm.Width}|{frm.Height}|{frm.Name}");                    

                    if (newPlayerFrame != null)
                    {
                        // Every frame receives the full item list; SetItemNumber then applies the
                        // sync values stored by RefreshSync.
                        await newPlayerFrame.LoadPlayItems(playItems, preview);
                        newPlayerFrame.SetItemNumber(SyncInterval, SyncLimit);
                        newFrames.Add(newPlayerFrame);
                    }
                }

                // All frames are resumed in creation order only after every one has loaded its
                // items.
                for (int i = 0; i < newFrames.Count; i++)
                {
                    await newFrames[i].Resume(false);
                }

                // Voice commands are rebuilt from the new items and frames when speech is enabled.
                if (SpeechProc != null)
                {
                    SpeechProc.ReloadGrammar(emsScreen.MyScrDesc, playItems, newFrames);
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("SCREEN", ex);
                return false;
            }
        } // End CreateFrames

        /// <summary>
        /// Handles incoming threaded inter application messages.
        /// </summary>
        private void tmrMessage_Tick(object sender, System.EventArgs e)
        {
        } // End tmrComm_Tick()

        // Parses an EMS service message. Assumes name:value; delimited sections
        public static string ParseValueOf(string strMessage, string strSection)
        {
            // Splits sections on ';' and each section at its first ':', so values may contain
            // colons. Names compare case-insensitively and the first match wins, with its value
            // upper-cased. For "PLAY:intro.ems;VOL:5", asking for "vol" gives "5" and "play" gives
            // "INTRO.EMS"; a missing section gives "".
            string[] strMsgSections = strMessage.Split(new Char[] { ';' });
            foreach (string strMsgSection in strMsgSections)
            {
                int ni = strMsgSection.IndexOf(':');
                if (ni != -1)
                {
                    string strSecName = strMsgSection.Substring(0, ni);
                    string strSecValue = strMsgSection.Substring(ni + 1);
                    if (strSecName.ToUpper() == strSection.ToUpper())
                    {
                        // match found
                        return strSecValue.ToUpper();
                    }
                }
            }
            return "";
        } // End of ParseValueOf()

        private void btnExit_Click(object sender, System.EventArgs e)
        {
            Logger.WriteLog("CLOSE", "Exit button");
            this.Close();
        }

        private void EMSService_Closed(object sender, System.EventArgs e)
        {
            // Clearing the singleton makes PlayerID stop consulting this form's descriptor.
            EmsServiceObj = null;

            // stop web server
            try
            {
                // Stopping the listener makes the blocking GetContext throw, which ends the accept
                // loop.
                _listener.Stop();
                _listener.Close();
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Close", ex);
            }

            try
            {
                if (emsScreen != null)
                    emsScreen.Close();
                emsScreen = null;

                // The taskbar is restored only when Load hid it.
                if (!ShowTaskBar)
                {
                    // Restore taskbar options after hide
                    TaskbarHide.Taskbar.Show();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Close2", ex);
            }
        }

        private async void tmrPlayEvent_Tick(object sender, System.EventArgs e)
        {
            // Runs once a second while enabled. It purges checkpoint frames, reloads the schedule
            // on a date change or otherwise rechecks playlists, counts ticks without a screen,
            // checks the kill time, manages the touch trigger and steps the audio-only schedule.
            // RefreshEMS is not awaited, so the rest of a tick can run while frames are still
            // being built.
            if (this.IsDisposed)
                return;

            if (emsScreen != null)
            {
                await emsScreen.PurgeCheckpointFrames();
            }

            // dtNow starts at its default value, so the first tick reloads the schedule; after
            // that, so does the first tick of each new day.
            if (dtNow.Date != DateTime.Now.Date)
            {
                RefreshEMS("REFRESH_SCHEDULE", "");           // New day, refresh play events
                dtNow = DateTime.Now;
            }
            else
            {
                RefreshEMS("REFRESH_PLAYLISTS", "");           // Refresh play lists
            }

            // Ten ticks without a live main screen raise the counter to 10, and the eleventh
            // closes the form. During a publish it keeps waiting instead.
            if (emsScreen != null && !emsScreen.IsDisposed)
            {
                nKillCount = 0;
            }
            else if (nKillCount < 10)
            {
                ++nKillCount;
            }
            else if (!PublishingActive)
            {
                Logger.WriteLog("CLOSE", "Idle close");
                this.Close();
            }

            // The Close above may already have disposed the form.
            if (this.IsDisposed)        // just in case EMS just exited
                return;                 // don't do nuthin'

            // Check for KillTimer
            if (KillTimeEnabled)
            {
                DateTime ktNow = DateTime.Now;
                // Compared to the minute, so the kill fires on the first tick within that minute.
                // Turning the flag off first stops the remaining ticks of that minute from
                // repeating it, and it stays off for the rest of the run.
                if (ktNow.Hour == KillTime.Hour && ktNow.Minute == KillTime.Minute)
                {
                    KillTimeEnabled = false;   // disable so don't run on next second
                    Logger.WriteLog("CLOSE", "KillTimer was triggered at " + ktNow.ToString(CultureInfo.InvariantCulture));

                    await this.DestroyScreen();
                    Application.Exit();        // quit EMS
                }
            }

            if (this.IsDisposed)        // just in case EMS just exited
                return;                 // don't do nuthin'

            // Check mouse triggers
            if (!NoTouch)
            {
                // In touch mode, any mouse movement resets the idle count. A still mouse for
                // longer than the effective trigger event's TriggerTimeout ends the trigger, takes
                // the mouse back and reloads the regular schedule. With a timeout of 30, the
                // post-increment test first passes when IdleCount is 31, after 32 idle ticks.
                if (TriggerActive)
                {
                    if (LastMousePos.X != Control.MousePosition.X || LastMousePos.Y != Control.MousePosition.Y)
                    {
                        LastMousePos = Control.MousePosition;
                        IdleCount = 0;
                    }
                    else
                    {
                        // get timeout
                        JalvoZo.Models.PlayEvent pl = GetEffectivePlayEvent();
                        if (IdleCount++ > pl.TriggerTimeout)
                        {
                            TriggerActive = false;	// Stop trigger
                            // Taking capture back means that the next time capture is lost, a new
                            // touch is recognized.
                            this.Capture = true;
                            this.Cursor = Cursors.Arrow;
                            // Refresh Schedule to get regular playevents
                            RefreshEMS("REFRESH_SCHEDULE", "");
                        }
                    }
                }
                else if (!this.Capture)
                {
                    // Losing mouse capture is the touch signal. When today has trigger events, the
                    // trigger starts; otherwise capture is taken back so that the next loss is
                    // noticed.
                    if (myTriggerEvents.Count > 0)
                    {
                        // Start trigger
                        TriggerActive = true;
                        IdleCount = 0;
                        RefreshEMS("REFRESH_PLAYLISTS", "");
                    }
                    else
                    {
                        this.Capture = true;
                        this.Cursor = Cursors.Arrow;
                    }
                }
            }
            else
            {
                // With -NOTOUCH, triggers only start through ACTIVATE_TRIGGER and end purely by
                // counting ticks against the timeout, since mouse movement is ignored.
                if (TriggerActive)
                {
                    // get timeout
                    JalvoZo.Models.PlayEvent pl = GetEffectivePlayEvent();
                    if (IdleCount++ > pl.TriggerTimeout)
                    {
                        TriggerActive = false;  // Stop trigger
                        // Refresh Schedule to get regular playevents
                        RefreshEMS("REFRESH_SCHEDULE", "");
                    }
                }
            }

            // Check audio
            JalvoZo.Models.PlayEvent playEvent = GetEffectiveAudioPlayEvent();
            // Audio is reloaded only when the effective audio event's ID changes; the same ID
            // keeps the current list and position.
            if (playEvent.PlayEventID != ActiveAudioPlayEvent.PlayEventID)
            {
                ActiveAudioPlayEvent = playEvent;
                if (ActiveAudioPlayEvent.PlayEventID > 0)
                {
                    // Load plsit
                    string strTemp = Path.Combine(EMSConsts.GetPlaylistPath(), ActiveAudioPlayEvent.PlayList);
                    // A missing playlist file sets the ID to 0 and ends this tick before any audio
                    // starts.
                    if (!File.Exists(strTemp))
                    {
                        ActiveAudioPlayEvent.PlayEventID = 0;
                        return;
                    }
                    DataSet dsTemp = new DataSet("EMSScreenFile");
                    dsTemp.ReadXml(strTemp);    // read events into dataset

                    if (emsScreen != null)
                    {
                        // The screen stays muted while the audio schedule plays and is unmuted
                        // when it ends.
                        emsScreen.Mute(true);
                    }
                    AudioIndex = 0;
                    audioPlayItems.Clear();
                    // Rows of the PlayItem table are read with string casts, so FrameID, Delay and
                    // Order must be stored as text. Items play in row order, and Order is only
                    // stored.
                    foreach (DataRow dbPItem in dsTemp.Tables["PlayItem"].Rows)
                    {
                        PlayItem pItem = new PlayItem();
                        pItem.PlayItemID = Convert.ToInt32(dbPItem["PlayItemID"]);
                        pItem.FrameID = Convert.ToInt32((string)dbPItem["FrameID"]);
                        pItem.FileName = (string)dbPItem["FileName"];
                        pItem.Delay = Convert.ToDouble((string)dbPItem["Delay"]);
                        pItem.Order = Convert.ToInt32((string)dbPItem["Order"]);

                        audioPlayItems.Add(pItem);
                    }
                }
                else
                {
                    // When the audio schedule ends, playback stops and the screen's sound returns.
                    audioPlayer.StopAudio();

                    if (emsScreen != null)
                    {
                        emsScreen.Mute(false);
                    }
                }
            }

            // At most one file starts per tick, and only when the audio control reports Ready, so
            // each file begins after the previous one ends. The index wraps, so with three items
            // the order is 0, 1, 2, 0 and so on.
            if (ActiveAudioPlayEvent.PlayEventID != 0 && audioPlayer.Ready && AudioIndex < audioPlayItems.Count)
            {
                PlayItem pItem = audioPlayItems[AudioIndex++] as PlayItem;
                if (AudioIndex >= audioPlayItems.Count)
                {
                    AudioIndex = 0;
                }
                audioPlayer.PlayAudio(GetAudio(pItem.FileName));
                Logger.WriteLog("AUDIO", "Playing audio file: " + pItem.FileName);
            }
        }

        string GetAudio(string file)
        {
            // An assigned AudioRootFolder takes precedence. Otherwise the name is appended
            // directly to the audio path rather than combined, then normalized.
            if (string.IsNullOrEmpty(AudioRootFolder))
            {
                return Path.GetFullPath(EMSConsts.GetAudioPath() + file);
            }
            else
            {
                return Path.Combine(AudioRootFolder, file);
            }
        }

        /// <summary>
        /// Public and settable from outside; null or empty means the default audio folder.
        /// </summary>
        public string AudioRootFolder;

        /// <summary>
        /// Static helpers that read and write the XML play-event database, which always carries its
        /// schema inline.
        /// </summary>
        public class ScheduleData
        {
            /// <summary>
            /// Read both the regular play and touch play events
            /// </summary>
            /// <param name="file"></param>
            /// <returns></returns>
            public static List<JalvoZo.Models.PlayEvent> ReadEvents(string file)
            {
                // Returns every row with no date or enabled filtering; PublishContent uses it to
                // find the highest ID.
                List<JalvoZo.Models.PlayEvent> events = new List<PlayEvent>();

                DataSet data = new DataSet();
                data.ReadXml(file, XmlReadMode.ReadSchema);

                foreach (DataRow row in data.Tables[0].Rows)
                {
                    events.Add(JalvoZo.Models.PlayEvent.LoadEvent(row));
                }

                return events;
            }

            public static List<JalvoZo.Models.PlayEvent> ReadTodayEvents(DateTime today)
            {
                List<JalvoZo.Models.PlayEvent> events = new List<PlayEvent>();

                DataSet data = new DataSet();
                data.ReadXml(EMSConsts.GetLocalDataSchemaPath(), XmlReadMode.ReadSchema);
                // IDs are renumbered 1 to n by row position on every call, replacing whatever
                // PlayEventID LoadEvent read. RefreshEMS compares these position-based IDs to
                // detect a change of event.
                int nId = 0;
                foreach (var row in data.Tables[0].Rows)
                {
                    JalvoZo.Models.PlayEvent eventRow = JalvoZo.Models.PlayEvent.LoadEvent((DataRow)row);
                    eventRow.PlayEventID = ++nId;

                    // Keeps events whose date range includes today at both ends, that are enabled,
                    // and whose RecurDayOfWeek has today's bit set. Bit 0 is Sunday through bit 6
                    // Saturday, so a Wednesday tests mask 8. Times of day are not checked here.
                    if (eventRow.StartDate <= today && eventRow.StopDate >= today &&
                        eventRow.Enabled &&
                        (eventRow.RecurDayOfWeek & (1 << (int)(today.DayOfWeek))) != 0)
                    {
                        events.Add(eventRow);
                    }
                }

                return events;
            }

            public static void WriteEvents(string file, List<JalvoZo.Models.PlayEvent> list)
            {
                // Only the schema is loaded, not the rows, so the written file holds exactly the
                // given list.
                DataSet data = new DataSet();
                data.ReadXmlSchema(file);

                // Schemas from older databases lacking these columns get them before any row is
                // saved.
                if (!data.Tables[0].Columns.Contains("MakePlayerTopMost"))
                {
                    data.Tables[0].Columns.Add("MakePlayerTopMost", typeof(bool));
                }

                if (!data.Tables[0].Columns.Contains("Checkpoints"))
                {
                    data.Tables[0].Columns.Add("Checkpoints", typeof(int));
                }

                foreach (JalvoZo.Models.PlayEvent ev in list)
                {
                    DataRow row = data.Tables[0].NewRow();
                    JalvoZo.Models.PlayEvent.SaveEvent(row, ev);
                    data.Tables[0].Rows.Add(row);
                }

                // The result always goes to the local database path, with the schema embedded for
                // the next ReadSchema load.
                data.WriteXml(EMSConsts.GetLocalDataSchemaPath(), XmlWriteMode.WriteSchema);
            }
        }

        /// <summary>
        /// The server's record of one uploaded log, matched by file name; CompressLog uses Size and
        /// LastModified to decide whether to upload again.
        /// </summary>
        public class LogFileInfo
        {
            public string Name { get; set; }
            public long Size { get; set; }
            public DateTime LastModified { get; set; }
        }

        /// <summary>
        /// Signature that lets PlayAudio marshal audioPlayer.PlayAudio onto the UI thread through
        /// Invoke.
        /// </summary>
        private delegate void PlayAudioHandler(string file);
    } // End class EMSService
} // End namespace EMSScreen
