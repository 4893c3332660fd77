/*
 * Wraps one playlist entry of a frame and owns whatever renders it: an external process, a
 * Chromium or WebView2 browser, a Windows Media Player control, a VLC control, a picture box, a
 * nested screen or a capture device. Construct reads the file extension, builds the matching host
 * hidden inside the parent frame and registers the file, so a later item with the same file
 * becomes a duplicate that forwards Play, Stop, Pause, Resume, Mute and Preload to the first item.
 * Preload can warm a host up ahead of time, within limits kept in static lists that every item
 * shares. Play shows and starts the host, Stop hides it and keeps it reusable, and Destroy tears
 * it down; Construct must run before any of them, since they all rely on Parent. SubItems are
 * played in rotation, one per Play.
 */
using CefSharp;
using CefSharp.WinForms;
using EmsCommandCenter;
using EMSScreen.Properties;
using DirectX.Capture;
using EmsMarqueeLib;
using JalvoZo;
using JalvoZo.Models;
using Newtonsoft.Json;
using SnapShot;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using ZipRunner;

namespace EMSScreen
{
    /// <summary>
    /// Sorting a list of items through IComparable orders them by Order and then by SubOrder; see
    /// CompareTo at the end.
    /// </summary>
    public class PlayItem : PlayItemBase, IComparable
    {
        /// <summary>
        /// Control.Invoke needs a concrete delegate type, so each private handler delegate below
        /// carries one method over to the frame's UI thread when a call arrives from another
        /// thread.
        /// </summary>
        private delegate void ActiveHandler();
        /// <summary>
        /// PerformUwpAction calls this callback once for each executable file name it finds in a
        /// package's install folder.
        /// </summary>
        public delegate void UwpAction(string processName);
        private delegate void ConstructMediaPlayerHandler(bool preloading);
        private delegate void DestroyMediaPlayerHandler();
        private delegate void CaptureObtainedHandler(Process process, bool preloading);
        private delegate void ShowImageHandler(Image img);

        /// <summary>
        /// Lifecycle of the process in Process, held in PluginState: Play and Preload spin while it
        /// is Stopping, and CloseProcess pumps messages while a zip plug-in is still Starting, so a
        /// start and a stop of the same item never overlap.
        /// </summary>
        private enum ProcessState
        {
            Uninitialized,
            Starting,
            Started,
            Stopping,
            Stopped
        }

        /// <summary>
        /// Preload compares each list's Count with its limit using &lt;=, so one more item than the
        /// limit can be loaded: with a video limit of 1, a second video still preloads while one is
        /// loaded. Play adds to the lists without checking any limit.
        /// </summary>
        public const int PRELOAD_VIDEO_LIMIT = 1;
        public const int PRELOAD_PLUGIN_LIMIT = 15;
        public const int PRELOAD_PLAYLIST_LIMIT = 2;

        /// <summary>
        /// Shared by all items in every frame. Membership means the item's host is already loaded,
        /// so Play only shows or rewinds it instead of starting it; Stop removes the item unless it
        /// runs with the preload flag.
        /// </summary>
        private static List<PlayItem> LoadedVideos = new List<PlayItem>();
        private static List<PlayItem> LoadedPlugins = new List<PlayItem>();
        private static List<PlayItem> LoadedPlaylist = new List<PlayItem>();

        public int PlayNumber = -1;
        public int PlayItemID;
        public int SubOrder;
        /// <summary>
        /// Play increments this before indexing and Stop uses it unchanged, so Stop always reaches
        /// the sub item that the last Play started.
        /// </summary>
        public int SubItemIndex;
        public PlayerFrame Parent;
        public List<PlayItem> SubItems = new List<PlayItem>();
        /// <summary>
        /// True only for the zip-based plug-ins. It makes WaitForCapture wait for the plug-in
        /// window and pull it into the frame, and it makes Destroy delete the process working
        /// folder.
        /// </summary>
        public bool ProcessCleanupRequired;
        /// <summary>
        /// Killed on every Stop and replaced by a fresh Process with the same StartInfo, so the
        /// next Play launches a new instance.
        /// </summary>
        public Process Process;
        /// <summary>
        /// Unlike Process, this one survives Stop and is only hidden; Play restarts it if it has
        /// exited and Destroy closes it.
        /// </summary>
        public Process NoCloseProcess;
        public EMSFormat.LiveTvContent WebViewTvContent;
        public Microsoft.Web.WebView2.WinForms.WebView2 WebView2;
        public ChromiumWebBrowser WebBrowser;
        public AxWMPLib.AxWindowsMediaPlayer MediaPlayer;
        public Panel VideoPanel;
        public PowerPointViewer PowerPoint;
        public PictureBox Picture;
        /// <summary>
        /// The source that ends the picture refresh loop started by StartRefresh; Stop and Destroy
        /// cancel it and Play starts a new loop when it finds it cancelled.
        /// </summary>
        private System.Threading.CancellationTokenSource CancellationToken;
        /// <summary>
        /// Interval in milliseconds between image reloads, read from the content of a .jpgx or
        /// .pngx file.
        /// </summary>
        private int RefreshRate;
        private VlcViewer VlcPlayer;
        private Vlc.DotNet.Forms.VlcControl VlcControl;
        private ThreadForm ThreadTape;
        private TickerMarquee MarqueeTape;
        private TickerPanel ControlTape;
        private EMSScreen Screen;
        private MediaPlayerClassicWrapper MediaPlayerClassic;
        private DirectX.Capture.Capture DirectCapture;
        private DirectX.Capture.Filters Filters;
        private PictureBox NoSignal;
        private Label NameLabel;
        /// <summary>
        /// Set by Construct when the frame already holds an item for the same file. This item then
        /// builds no host of its own and forwards its playback calls to that item.
        /// </summary>
        public PlayItem DuplicateItem;
        /// <summary>
        /// The item whose Play last drove this one; its Scale wins over this item's own Scale when
        /// the picture or video is laid out.
        /// </summary>
        public PlayItem PlayingItemWhenDuplicate;

        /// <summary>
        /// Set by Play and cleared by Stop. When a video reaches the playing state while this is
        /// false, it came from a preload, so it is stopped again at once.
        /// </summary>
        private bool IsPlaying;
        /// <summary>
        /// Set once the host has loaded; browser hosts set it from their load events, other hosts
        /// at the end of their Construct branch, and videos when playback first starts.
        /// </summary>
        public bool IsReady;
        /// <summary>
        /// The ID returned by the analytics server for the last posted entry, sent back as
        /// PrevEntryID so that entries chain; a reply that is not a number resets it to 0.
        /// </summary>
        private int LastAnalyticEntryID;
        private PluginInfo PluginInfo = new PluginInfo();
        private ProcessState PluginState;
        /// <summary>
        /// Marks a video whose media player was not built in Construct, or was torn down by a later
        /// item's Play; Preload builds the player when the item's turn nears.
        /// </summary>
        private bool Postponed;
        /// <summary>
        /// Another item whose video player is disposed when this item starts playing, freeing it
        /// while it is not on screen.
        /// </summary>
        public PlayItem DestroyItem;
        /// <summary>
        /// Input handle opened for a .vx item; the library handle below is static so the library is
        /// loaded only once for all items.
        /// </summary>
        private IntPtr hRGB = IntPtr.Zero;
        private static IntPtr hRGBDLL = IntPtr.Zero;

        /// <summary>
        /// Each host is brought forward if present. The process calls sit in their own try blocks,
        /// because HasExited throws when no process has been started for that object yet.
        /// </summary>
        public void BringToFront()
        {
            try
            {
                if (Process != null && !Process.HasExited)
                    Win32API.SetForegroundWindow(Process.MainWindowHandle);
            }
            catch (Exception e)
            {
                Logger.WriteLog("FG", e);

            }

            try
            {
                if (NoCloseProcess != null && !NoCloseProcess.HasExited)
                    Win32API.SetForegroundWindow(NoCloseProcess.MainWindowHandle);
            }
            catch (Exception e)
            {
                Logger.WriteLog("FG2", e);

            }

            if (ThreadTape != null)
                ThreadTape.BringToFront();
            if(MarqueeTape != null)
                MarqueeTape.Activate();
            if(Screen != null)
                Screen.BringToFront();
        }

        /// <summary>
        /// The window handle can still be zero right after a start, so the code waits for the
        /// process to reach idle first; processes with redirected output, as built for .bat items,
        /// have no window and are skipped, since WaitForInputIdle throws for a process without a
        /// graphical interface.
        /// </summary>
        public void Hide()
        {
            if (Process != null)
            {
                if (!Process.HasExited && Process.MainWindowHandle == IntPtr.Zero && !Process.StartInfo.RedirectStandardOutput)
                    Process.WaitForInputIdle();
                Win32API.ShowWindow(Process.MainWindowHandle, Win32API.WindowShowStyle.Minimize);
            }

            if (NoCloseProcess != null)
            {
                if (!NoCloseProcess.HasExited && NoCloseProcess.MainWindowHandle == IntPtr.Zero && !NoCloseProcess.StartInfo.RedirectStandardOutput)
                    NoCloseProcess.WaitForInputIdle();
                Win32API.ShowWindow(NoCloseProcess.MainWindowHandle, Win32API.WindowShowStyle.Minimize);
            }

            if (ThreadTape != null)
                ThreadTape.WindowState = FormWindowState.Minimized;
            if (MarqueeTape != null)
                MarqueeTape.Minimize();
            if (Screen != null)
                Screen.WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// Reverses Hide: external windows are restored and the form-based hosts return to the
        /// normal window state.
        /// </summary>
        public void Show()
        {
            if (Process != null && !Process.HasExited)
                Win32API.ShowWindow(Process.MainWindowHandle, Win32API.WindowShowStyle.Restore);
            if (NoCloseProcess != null && !NoCloseProcess.HasExited)
                Win32API.ShowWindow(NoCloseProcess.MainWindowHandle, Win32API.WindowShowStyle.Restore);
            if (ThreadTape != null)
                ThreadTape.WindowState = FormWindowState.Normal;
            if (MarqueeTape != null)
                MarqueeTape.Restore();
            if (Screen != null)
                Screen.WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// The extension test ignores case, so NEWS.PLUGIN and news.pluginx both count.
        /// </summary>
        public bool IsPlugin()
        {
            return (Path.GetExtension(FileName).ToLower() == ".plugin" ||
                Path.GetExtension(FileName).ToLower() == ".pluginx");
        }

        /// <summary>
        /// Runs Construct's host for display. The order matters: the previous video is freed first,
        /// mute is applied before anything makes sound, duplicates forward to their source, and
        /// only then are the hosts shown and started. Parent is used unguarded and must be set.
        /// </summary>
        public async Task Play()
        {
            // The extension list matches the video cases of Construct. Postponed is set before the
            // player is disposed, so that a later Preload of that item rebuilds its player.
            if (DestroyItem != null)
            {
                var ext = Path.GetExtension(DestroyItem.FileName).ToLower();
                if (ext == ".wmv" || ext == ".mp4" || ext == ".avi" || ext == ".mpg" || ext == ".dat" || ext == ".mov")
                {
                    DestroyItem.Postponed = true;
                    DestroyItem.DestroyMediaPlayer();
                }
            }

            // The frame may be muted for good, or the screen's audio may be switched off; either
            // one mutes every host of this item before it starts.
            if ((Parent?.PermanentMute ?? false) || (Parent?.MyScrDesc?.AudioMuted ?? false))
                Mute(true);

            IsPlaying = true;
            Tracking.WriteLog($"PLAY/{FrameID}/{Parent.PlaylistName}", Tracking.GetPath(FileName, EMSConsts.GetBasePath()));

            // A duplicate plays its source item and then records itself there, so the source lays
            // out with this item's Scale. The global open counter below is only counted for items
            // that own their host.
            if (DuplicateItem != null)
            {
                await DuplicateItem.Play();
                DuplicateItem.PlayingItemWhenDuplicate = this;
            }
            else
            {
                PlayingItemWhenDuplicate = this;
                // Counts every media open across the service. With ClearMemoryCount at 100, the
                // 101st open resets the counter to 0 and restarts the player; a ClearMemoryCount
                // of 0 turns the restart off.
                EMSService.GlobalMediaOpenCount++;
                if (EMSService.ClearMemoryCount > 0 && EMSService.GlobalMediaOpenCount > EMSService.ClearMemoryCount)
                {
                    Logger.WriteLog("OpenItem", "GlobalMediaOpenCount = {0}; ClearMemoryCount = {1}; EMS RESTART Triggered", EMSService.GlobalMediaOpenCount, EMSService.ClearMemoryCount);
                    EMSService.GlobalMediaOpenCount = 0;
                    await EMSService.TheService.RestartPlayer();
                }
                else
                {
                    Logger.WriteLog("OpenItem", "GlobalMediaOpenCount = {0} | Filename = '{1}'", EMSService.GlobalMediaOpenCount, FileName);
                }
            }

            if (NameLabel != null)
                NameLabel.Visible = true;

            if (Process != null)
            {
                // Blocks the calling thread in 10 ms steps until a running CloseProcess has
                // finished with the old instance.
                while (PluginState == ProcessState.Stopping)
                    Thread.Sleep(10);

                // A plug-in preloaded by Preload is already running with its window hidden, so it
                // only needs to be shown. StartInfo names beginning with shell:, as built for
                // .uwpx items, are skipped.
                if (LoadedPlugins.Contains(this))
                {
                    try
                    {
                        if (!Process.StartInfo.FileName.StartsWith("shell:"))
                            Win32API.ShowWindow(Process.MainWindowHandle, Win32API.WindowShowStyle.Show);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLog("ShowWindow", ex);

                    }
                }
                else
                {
                    // start plugin
                    LoadedPlugins.Add(this);

                    // The item is listed before the start so that Preload does not start it a
                    // second time. Starting holds off CloseProcess until WaitForCapture reports
                    // Started.
                    PluginState = ProcessState.Starting;

                    Process.Start();

                    // Redirected output (.bat) starts the asynchronous read that raises
                    // OutputDataReceived for each line. Any other process goes to WaitForCapture,
                    // which is not awaited, so Play carries on and IsReady is set before the
                    // window has been captured.
                    if (Process.StartInfo.RedirectStandardOutput)
                        Process.BeginOutputReadLine();
                    else
                        WaitForCapture(Process, false);

                    IsReady = true;
                }

            }

            if (NoCloseProcess != null)
            {
                try
                {
                    // On the first Play the process has never been started, so HasExited throws
                    // and the catch starts it; after it has exited, a new Process object reuses
                    // the saved StartInfo.
                    if (NoCloseProcess.HasExited)
                    {
                        var original = NoCloseProcess.StartInfo;
                        NoCloseProcess = new Process();
                        NoCloseProcess.StartInfo = original;
                        NoCloseProcess.Start();
                        NoCloseProcess.WaitForInputIdle();
                    }
                }
                catch (Exception)
                {
                    NoCloseProcess.Start();
                    NoCloseProcess.WaitForInputIdle();
                }
                // The external app fills the screen maximized, and the service window is minimized
                // so that it does not cover the app.
                Win32API.ShowWindow(NoCloseProcess.MainWindowHandle, Win32API.WindowShowStyle.ShowMaximized);
                if (EMSService.EmsServiceObj != null && EMSService.EmsServiceObj.WindowState != FormWindowState.Minimized)
                    EMSService.EmsServiceObj.WindowState = FormWindowState.Minimized;
            }

            if (VideoPanel != null)
                VideoPanel.Visible = true;

            if (MediaPlayer != null)
            {
                // A preloaded video is rewound to the start and played; otherwise assigning URL
                // loads the file, and the control's default autoStart begins playback.
                if (LoadedVideos.Contains(this))
                {
                    MediaPlayer.Ctlcontrols.currentPosition = 0;
                    MediaPlayer.Ctlcontrols.play();
                }
                else
                {
                    MediaPlayer.URL = FileName;
                    LoadedVideos.Add(this);
                }
                MediaPlayer.Visible = true;
            }

            if (ControlTape != null)
            {
                ControlTape.Start();
                ControlTape.Visible = true;
            }

            if (ThreadTape != null)
            {
                ThreadTape.RunInNewThread(false, ThreadPriority.Highest);
                ThreadTape.Visible = true;
            }

            // The marquee draws in a window of its own, so the frame underneath is hidden while it
            // runs; Stop makes the frame visible again.
            if (MarqueeTape != null)
            {
                MarqueeTape.Show();
                Parent.Visible = false;
            }

            if (VlcControl != null)
            {
                VlcControl.Visible = true;
                VlcControl.Play();
            }

            if (Picture != null)
            {
                Picture.Visible = true;
                // Stop cancels the refresh loop, so the loop is started again here. Only .jpgx and
                // .pngx items keep a source path in Tag; plain images have no Tag and never
                // refresh.
                if (CancellationToken != null && CancellationToken.IsCancellationRequested && Picture.Tag is string refreshSource)
                    StartRefresh(refreshSource);
            }

            if (WebBrowser != null)
                WebBrowser.Visible = true;

            if (WebView2 != null)
            {
                // The resume script is run before the view is shown. Stop always mutes the view,
                // so the mute state is worked out again from the frame and screen settings.
                if (!string.IsNullOrEmpty(WebViewTvContent?.ResumeScript))
                    await WebView2.ExecuteScriptAsync(WebViewTvContent.ResumeScript);
                WebView2.Visible = true;
                WebView2.CoreWebView2.IsMuted = (Parent?.PermanentMute ?? false) || (Parent?.MyScrDesc?.AudioMuted ?? false);
            }

            if (Screen != null)
            {
                // A nested screen is restarted from the top each time it plays, after Construct
                // left it stopped.
                await Screen.Restart();
                Screen.Visible = true;
            }

            if (VlcPlayer != null)
                VlcPlayer.Visible = true;

            if (MediaPlayerClassic != null)
                MediaPlayerClassic.Visible = true;

            if (NoSignal != null)
                NoSignal.Visible = true;

            if (SubItems.Count > 0)
            {
                // Rotates through the sub items. With three of them and an index starting at 0,
                // successive Plays start sub items 1, 2, 0, 1, and so on.
                await SubItems[++SubItemIndex % SubItems.Count].Play();
            }
        }

        /// <summary>
        /// Not awaited by its callers, so Play and Preload go on while it waits. Only the zip
        /// plug-ins, flagged by ProcessCleanupRequired, are captured on Windows; other processes
        /// stay in the Starting state. Afterwards the player's form is activated again so that it
        /// gets the focus back from the started process.
        /// </summary>
        private async void WaitForCapture(Process process, bool preloading)
        {
            // The plug-in window is captured into the frame through user32 (Windows); elsewhere
            // no window handle shows up and the plug-in places itself (ZipExe.SetForm).
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                PluginState = ProcessState.Started;
            else if (ProcessCleanupRequired)
            {
                if (!Process.StartInfo.RedirectStandardOutput) process.WaitForInputIdle();
                // Polls every 10 ms, with no time limit, until the plug-in has created its main
                // window.
                while (process.MainWindowHandle == IntPtr.Zero)
                {
                    await Task.Delay(10);
                }

                CaptureObtained(process, preloading);
                PluginState = ProcessState.Started;
            }
            if (Parent.InvokeRequired)
                Parent.Invoke(new ActiveHandler(Parent.ParentForm.Activate));
            else
                Parent.ParentForm.Activate();
        }

        /// <summary>
        /// Runs on the frame's UI thread. Most plug-ins are made child windows of the frame at 0,0
        /// and sized to it; a .epdir window stays top-level and is moved over the frame's screen
        /// rectangle instead.
        /// </summary>
        private void CaptureObtained(Process process, bool preloading)
        {
            if (Parent.InvokeRequired)
            {
                Parent.Invoke(new CaptureObtainedHandler(CaptureObtained), process, preloading);
                return;
            }

            if (Path.GetExtension(FileName).ToLower() != ".epdir")
            {
                Win32API.SetParent(process.MainWindowHandle, Parent.Handle);
                Win32API.SetWindowPos(process.MainWindowHandle, IntPtr.Zero, 0, 0, Parent.Width, Parent.Height, Win32API.SWP_NOACTIVATE);
            }
            else
            {
                Rectangle rect = Parent.RectangleToScreen(Parent.ClientRectangle);
                Win32API.SetWindowPos(process.MainWindowHandle, IntPtr.Zero, rect.Left, rect.Top, rect.Width, rect.Height, Win32API.SWP_NOACTIVATE);
            }
            // A preloaded plug-in is hidden right after placement, and Play shows it again when
            // its turn comes.
            if (preloading)
                Win32API.ShowWindow(Process.MainWindowHandle, Win32API.WindowShowStyle.Hide);
        }

        /// <summary>
        /// Hides and stops every host while keeping it ready for the next Play. With preload set, a
        /// video keeps its playlist and its LoadedVideos entry so that Play can simply rewind it;
        /// destroyingFrame skips the WebView2 pause script.
        /// </summary>
        public async Task Stop(bool preload = false, bool destroyingFrame = false)
        {
            IsPlaying = false;

            if (NameLabel != null)
                NameLabel.Visible = false;

            if (DuplicateItem != null)
                await DuplicateItem.Stop(preload, destroyingFrame);

            if (Process != null)
            {
                // Undoes what Play did for external processes: the service window comes back to
                // normal and the frame becomes visible again.
                if (EMSService.EmsServiceObj != null && EMSService.EmsServiceObj.WindowState != FormWindowState.Normal)
                    EMSService.EmsServiceObj.WindowState = FormWindowState.Normal;

                Parent.Visible = true;
                // The process is killed without deleting its folder (cleanup is false), so the
                // extracted plug-in can start again. A fresh Process with the same StartInfo takes
                // its place, and removing the item from LoadedPlugins sends the next Play down the
                // start path.
                var oldProcess = Process;
                CloseProcess(oldProcess, false);
                PluginState = ProcessState.Stopped;

                Process = new Process();
                Process.StartInfo = oldProcess.StartInfo;

                if (LoadedPlugins.Contains(this))
                    LoadedPlugins.Remove(this);
            }

            if (NoCloseProcess != null)
            {
                // The app is only hidden, not closed, so it keeps running for the next Play.
                Win32API.ShowWindow(NoCloseProcess.MainWindowHandle, Win32API.WindowShowStyle.Hide);
                if (EMSService.EmsServiceObj != null && EMSService.EmsServiceObj.WindowState != FormWindowState.Normal)
                    EMSService.EmsServiceObj.WindowState = FormWindowState.Normal;

                Parent.Visible = true;
            }

            if (VideoPanel != null)
                VideoPanel.Visible = false;

            if (MediaPlayer != null)
            {
                MediaPlayer.Ctlcontrols.stop();
                // Without the preload flag the playlist is cleared and the item leaves
                // LoadedVideos, so the next Play assigns URL again.
                if (!preload)
                    MediaPlayer.currentPlaylist.clear();
                MediaPlayer.Visible = false;
                if (!preload)
                    if (LoadedVideos.Contains(this))
                        LoadedVideos.Remove(this);
            }

            if (ControlTape != null)
            {
                ControlTape.Visible = false;
                ControlTape.Stop();
            }

            if (ThreadTape != null)
            {
                ThreadTape.Visible = false;
                // The ticker thread is ended here; Play starts it again in a new thread.
                ThreadTape.ExitThread();
            }

            if (MarqueeTape != null)
            {
                Parent.Visible = true;
                MarqueeTape.Collapse();
            }

            if (VlcControl != null)
            {
                VlcControl.Visible = false;
                VlcControl.Stop();
            }

            if (Picture != null)
                Picture.Visible = false;

            if (WebBrowser != null)
                WebBrowser.Visible = false;

            if (WebView2 != null)
            {
                WebView2.Visible = false;
                // Muted as well as hidden, since a hidden page keeps playing any sound of its own.
                WebView2.CoreWebView2.IsMuted = true;
                if (!destroyingFrame)
                {
                    if (!string.IsNullOrEmpty(WebViewTvContent?.PauseScript))
                        await WebView2.ExecuteScriptAsync(WebViewTvContent.PauseScript);
                }
            }

            if (Screen != null)
            {
                Screen.Visible = false;
                await Screen.Stop();
                // Like videos, a nested screen stays listed as loaded when the stop is part of a
                // preload.
                if (!preload)
                    if (LoadedPlaylist.Contains(this))
                        LoadedPlaylist.Remove(this);
            }

            if (VlcPlayer != null)
                VlcPlayer.Visible = false;

            // Ends the image refresh loop; Play restarts it for a .jpgx or .pngx item.
            if(CancellationToken != null)
                CancellationToken.Cancel();

            if (MediaPlayerClassic != null)
                MediaPlayerClassic.Visible = false;

            if (NoSignal != null)
                NoSignal.Visible = false;

            if(SubItems.Count > 0)
            {
                // Stops the sub item started by the last Play, using the same index.
                await SubItems[SubItemIndex % SubItems.Count].Stop(false, destroyingFrame);
            }

            Tracking.WriteLog($"STOP/{FrameID}/{Parent.PlaylistName}", Tracking.GetPath(FileName, EMSConsts.GetBasePath()));
        }

        /// <summary>
        /// Ends the host process of this item. A .uwpx item kills its package's processes by name
        /// and returns; the finally block then skips it too. For other items the window is detached
        /// from the frame and asked to close, and then the whole process tree is killed. The
        /// working folder is deleted only when cleanupRequired is true.
        /// </summary>
        private void CloseProcess(Process oldProcess, bool cleanupRequired)
        {
            try
            {
                if (Path.GetExtension(FileName).ToLower() == ".uwpx") {
                    PerformUwpAction(System.IO.File.ReadAllText(FileName).Trim(), CloseUwpAppsViaProcessName);
                    return;
                }
                // Waits for a zip plug-in that is still Starting, so that the capture in
                // WaitForCapture ends before its window is closed. DoEvents lets work posted to
                // this thread, such as WaitForCapture's continuations, run meanwhile.
                while (PluginState == ProcessState.Starting && ProcessCleanupRequired && !oldProcess.StartInfo.RedirectStandardOutput)
                    Application.DoEvents();
                PluginState = ProcessState.Stopping;
                if (oldProcess != null)
                {
                    if (!oldProcess.HasExited && oldProcess.MainWindowHandle != IntPtr.Zero)
                    {
                        // The window is detached from the frame before closing, so it no longer
                        // belongs to the frame while it shuts down.
                        Win32API.SetParent(oldProcess.MainWindowHandle, IntPtr.Zero);
                        oldProcess.CloseMainWindow();
                    }
                }

            }
            catch (Exception e)
            {
                Logger.WriteLog("CloseProcess", e);

            }
            finally
            {
                if (oldProcess != null && Path.GetExtension(FileName).ToLower() != ".uwpx")
                {
                    string deleteFolder = oldProcess.StartInfo.WorkingDirectory;

                    try
                    {
                        // Stops the asynchronous line reading begun in Play before the process
                        // goes away; a failure here is ignored.
                        if (oldProcess.StartInfo.RedirectStandardOutput)
                            oldProcess.CancelOutputRead();
                    }
                    catch (Exception)
                    {
                        // ignored
                    }

                    try
                    {
                        try
                        {
                            // Children are killed first, then the process itself, with no wait for
                            // CloseMainWindow to take effect. A failure while killing children is
                            // logged and does not stop the kill of the parent.
                            KillAllProcessesSpawnedBy(oldProcess.Id);
                        }
                        catch (Exception e)
                        {
                            Logger.WriteLog("CloseProcess", e);
                            
                        }
                        oldProcess.Kill();
                        oldProcess.Close();
                        oldProcess.Dispose();
                    }
                    catch (Exception)
                    {
                        // ignored
                    }

                    if (cleanupRequired)
                    {
                        try
                        {
                            // The folder can still be in use while the killed process exits; if
                            // the first delete fails, a background task retries every 500 ms until
                            // the folder is gone.
                            Directory.Delete(deleteFolder, true);
                        }
                        catch (Exception)
                        {
                            Task.Run(async () =>
                            {
                                while (oldProcess != null && Directory.Exists(deleteFolder))
                                {
                                    try
                                    {
                                        Directory.Delete(deleteFolder, true);

                                    }
                                    catch (Exception)
                                    {
                                        await Task.Delay(500);
                                    }
                                }
                            });
                        }
                    }
                }
            }


        }

        /// <summary>
        /// Asks PowerShell for the InstallLocation of the package whose family name matches
        /// familyName, then calls action with each .exe name in that folder. Single quotes are
        /// doubled, because inside a single-quoted PowerShell string a doubled quote stands for one
        /// quote.
        /// </summary>
        public static void PerformUwpAction(string familyName, UwpAction action) {
            var powershellScript = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    Arguments = $"Get-AppxPackage | Where-Object {{ $_.PackageFamilyName -eq '{familyName?.Replace("'", "''")}' }} | Select-Object -ExpandProperty InstallLocation"
                }
            };

            powershellScript.Start();
            // All output is read before waiting for exit, so a full output pipe cannot stall the
            // script; the wait pumps messages in 10 ms steps.
            string output = powershellScript.StandardOutput.ReadToEnd();
            while (!powershellScript.WaitForExit(10)) Application.DoEvents();
            powershellScript.Close();

            // When no package matches, the output is empty, which is no existing folder, so the
            // method throws.
            if (!Directory.Exists(output.Trim())) throw new Exception("Directory soes not exist !");

            // Only the top folder is searched, without subfolders. Splitting on backslash keeps
            // the last part, so a path ending in \App.exe passes App.exe to action.
            foreach(var item in Directory.GetFiles(output.Trim(), "*.exe").Distinct())
            {
                action(item.Split('\\').LastOrDefault().Trim());
            }
        }

        public static void CloseUwpAppsViaProcessName(string processName)
        {
            // GetProcessesByName takes names without an extension, so a trailing .exe is cut off
            // (matched case-sensitively): App.exe becomes App.
            processName = processName.EndsWith(".exe") ? processName.Substring(0, processName.Length - 4) : processName;
            foreach (var process in Process.GetProcessesByName(processName))
            {
                try
                {
                    // Each process is killed and awaited while messages are pumped; a failure is
                    // written to the console and the loop moves on to the next process.
                    process.Kill();
                    while (!process.WaitForExit(10)) Application.DoEvents();
                    process.Close();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error terminating process " + processName + ": " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Finds the top-level windows that belong to the named processes and whose title equals
        /// that name, then sets each one topmost over the frame's screen rectangle.
        /// </summary>
        public void TopMostUwpAppsViaProcessName(string processName)
        {
            processName = processName.EndsWith(".exe") ? processName.Substring(0, processName.Length - 4) : processName;
            Process[] processes = Process.GetProcessesByName(processName);
            Win32API.EnumWindows((hWnd, lParam) =>
            {
                // Looks up which process owns the window and keeps it only if that process is one
                // of the named ones.
                Win32API.GetWindowThreadProcessId(hWnd, out int processId);
                var match = processes.FirstOrDefault(p => p.Id == processId);
                if (match != null)
                {
                    StringBuilder title = new StringBuilder(256);
                    Win32API.GetWindowText(hWnd, title, 256);
                    if (title.ToString() == processName)
                    {
                        try
                        {
                            Rectangle rect = Parent.RectangleToScreen(Parent.ClientRectangle);
                            // The flags value 0x0040 is SWP_SHOWWINDOW, so the window is shown as
                            // well as moved and sized.
                            Win32API.SetWindowPos(hWnd, Win32API.HWND_TOPMOST, rect.Left, rect.Top, rect.Width, rect.Height, 0x0040);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Error topmost process " + processName + ": " + ex.Message);
                        }
                    }
                }
                // Returning true tells EnumWindows to go on with the next window, so every
                // top-level window is checked.
                return true;
            }, IntPtr.Zero);
        }

        /// <summary>
        /// Releases everything Construct built. Unlike Stop, the process working folder is deleted
        /// when ProcessCleanupRequired is set, NoCloseProcess is asked to close, and each control
        /// is removed from the frame and dropped, so the item cannot play again without a new
        /// Construct.
        /// </summary>
        public async Task Destroy()
        {
            if( NoCloseProcess != null)
            {
                try
                {
                    NoCloseProcess.CloseMainWindow();
                }
                catch (Exception e)
                {
                    Logger.WriteLog("Destroy", e);
                }
                // Close releases the Process object only; it does not end the app, which was asked
                // to close just above.
                NoCloseProcess.Close();
            }
            CloseProcess(Process, ProcessCleanupRequired);
            PluginState = ProcessState.Stopped;
            // Dropping the link means later calls on this item no longer reach the source item.
            DuplicateItem = null;
            Process = null;



            if (VideoPanel != null)
            {
                Parent.Controls.Remove(VideoPanel);
                VideoPanel = null;
            }

            DestroyMediaPlayer();

            if (ControlTape != null)
            {
                Parent.Controls.Remove(ControlTape);
                ControlTape = null;
            }

            if (ThreadTape != null)
            {
                ThreadTape = null;
            }

            if (MarqueeTape != null)
            {
                MarqueeTape.Close();
                MarqueeTape = null;
            }

            if (VlcControl != null)
            {
                Parent.Controls.Remove(VlcControl);
                VlcControl = null;
            }

            if (Picture != null)
            {
                // The refresh loop is cancelled before the image is disposed, so that it stops
                // drawing into the picture box.
                CancellationToken?.Cancel();
                Parent.Controls.Remove(Picture);
                // The image is detached from the control before it is disposed, so the control
                // never holds a disposed image.
                if (Picture.Image != null)
                {
                    Image img = Picture.Image;
                    Picture.Image = null;
                    img.Dispose();
                }
                Picture = null;
            }

            if (WebBrowser != null)
            {
                Parent.Controls.Remove(WebBrowser);
                WebBrowser.Dispose();
                WebBrowser = null;
            }

            if (WebView2 != null)
            {
                Parent.Controls.Remove(WebView2);
                WebView2.Dispose();
                WebView2 = null;
            }

            if (Screen != null)
            {
                // The nested screen is removed through the service, which created it in Construct.
                await EMSService.TheService.RemoveScreen(Screen);
                Screen = null;
            }

            if (VlcPlayer != null)
            {
                Parent.Controls.Remove(VlcPlayer);
                VlcPlayer = null;
            }

            if (MediaPlayerClassic != null)
            {
                MediaPlayerClassic.Close();
                MediaPlayerClassic = null;
            }

            if (DirectCapture != null)
            {
                DirectCapture.Dispose();
                DirectCapture = null;
            }

            if (NoSignal != null)
            {
                Parent.Controls.Remove(NoSignal);
                NoSignal = null;
            }
        }

        /// <summary>
        /// Can be reached from another thread through Play's DestroyItem handling, so it hops to
        /// the UI thread before touching the control.
        /// </summary>
        private void DestroyMediaPlayer()
        {
            if (MediaPlayer != null)
            {
                if (Parent.InvokeRequired)
                {
                    Parent.Invoke(new DestroyMediaPlayerHandler(DestroyMediaPlayer));
                    return;
                }
                Logger.WriteLog("Postpone", "Destroy {0}", FileName);
                Parent.Controls.Remove(MediaPlayer);
                MediaPlayer.Dispose();
                MediaPlayer = null;
            }
        }
        /// <summary>
        /// Finds the children of a process through WMI and kills them depth first, each child's own
        /// children before the child. The current process is never killed, even when it shows up as
        /// a child.
        /// </summary>
        private static void KillAllProcessesSpawnedBy(int parentProcessId)
        {
            Logger.WriteLog("KILL", parentProcessId.ToString());
            // NOTE: Process Ids are reused!
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                "SELECT * " +
                "FROM Win32_Process " +
                "WHERE ParentProcessId=" + parentProcessId);
            ManagementObjectCollection collection = searcher.Get();
            if (collection.Count > 0)
            {
                Logger.WriteLog("KILL_CHILD", "{0} has {1} child", parentProcessId, collection.Count);
                foreach (var item in collection)
                {
                    // WMI reports ProcessId as an unsigned integer, so it is unboxed as uint
                    // before it is converted to int.
                    int childProcessId = (int)(uint)item["ProcessId"];
                    if (childProcessId != Process.GetCurrentProcess().Id)
                    {
                        KillAllProcessesSpawnedBy(childProcessId);
                        try
                        {
                            var childProcess = Process.GetProcessById(childProcessId);
                            Logger.WriteLog("KILL_CHILD", childProcess.ProcessName);
                            childProcess.Kill();
                            childProcess.Close();
                        }
                        catch (Exception e)
                        {
                            Logger.WriteLog("KillAllProcessesSpawnedBy", e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pauses every host that can pause, including the duplicate source and every sub item, not
        /// only the current one; WebView2 pages are paused through their own script.
        /// </summary>
        public async Task Pause()
        {
            if (DuplicateItem != null)
                await DuplicateItem.Pause();

            if (MediaPlayer != null)
                MediaPlayer.Ctlcontrols.pause();

            if (VlcControl != null)
                VlcControl.Pause();
            if (Screen != null)
                await Screen.Pause(true);

            if (WebView2 != null)
            {
                if (!string.IsNullOrEmpty(WebViewTvContent?.PauseScript))
                    await WebView2.ExecuteScriptAsync(WebViewTvContent.PauseScript);
            }

            // The list is copied first, so a change to SubItems during the awaits does not break
            // the loop.
            foreach (var subi in SubItems.ToList())
                await subi.Pause();
        }

        /// <summary>
        /// Mirrors Pause: each host that Pause paused is resumed in the same order.
        /// </summary>
        public async Task Resume()
        {
            if (DuplicateItem != null)
                await DuplicateItem.Resume();

            if (MediaPlayer != null)
                MediaPlayer.Ctlcontrols.play();

            if (VlcControl != null)
                VlcControl.Play();
            if (Screen != null)
                await Screen.Resume(true);

            if (WebView2 != null)
            {
                if (!string.IsNullOrEmpty(WebViewTvContent?.ResumeScript))
                    await WebView2.ExecuteScriptAsync(WebViewTvContent.ResumeScript);
            }

            foreach (var subi in SubItems.ToList())
                await subi.Resume();
        }

        /// <summary>
        /// Sets the mute state on every host that plays sound, including the duplicate source and
        /// every sub item; external processes are not muted.
        /// </summary>
        public void Mute(bool mute)
        {
            if (DuplicateItem != null)
                DuplicateItem.Mute(mute);

            if (MediaPlayer != null)
                MediaPlayer.settings.mute = mute;

            if (VlcControl != null)
                VlcControl.AudioProperties.IsMute = mute;

            if (Screen != null)
                Screen.Mute(mute);

            // Chromium mutes through the browser host rather than the control.
            if (WebBrowser != null)
            {
                WebBrowser.GetBrowser().GetHost().SetAudioMuted(mute);
            }

            if (WebView2 != null)
            {
                WebView2.CoreWebView2.IsMuted = mute;
            }

            foreach (var subi in SubItems.ToList())
                subi.Mute(mute);
        }

        /// <summary>
        /// Keeps only letters and digits, so "Lobby Screen #2" becomes "LobbyScreen2"; Construct
        /// uses the result as a folder name for plug-in temp files.
        /// </summary>
        private string GetSafeName(string name)
        {
            var result = new StringBuilder();
            foreach (var c in name)
            {
                if (char.IsLetterOrDigit(c))
                    result.Append(c);
            }
            return result.ToString();
        }

        /// <summary>
        /// Builds the host that matches the file extension, hidden inside the parent frame. It
        /// returns true when a host was built or when the item became a duplicate, and false for an
        /// unknown extension or any exception. When fileToItemDict is given, the first item built
        /// for a file is registered there so later items with the same file reuse it.
        /// </summary>
        public async Task<bool> Construct(PlayerFrame parent, string MediaRootFolder, Dictionary<string, PlayItem> fileToItemDict, bool preview, bool postpone)
        {

            Parent = parent;

            // A duplicate returns before the dictionary is updated, so the dictionary keeps
            // pointing at the first item for that file.
            if (fileToItemDict != null)
            {
                if (fileToItemDict.ContainsKey(FileName))
                {
                    DuplicateItem = fileToItemDict[FileName];
                    return true;
                }
            }
            try
            {
                switch (Path.GetExtension(FileName).ToLower())
                {
                    case ".zip":
                    case ".epc":
                    case ".epclock":
                    case ".epqueue":
                    case ".epdir":
                    case ".epqx":
                    case ".epgrid":
                        // The zip-based plug-in types are unpacked by LoadZip into a temp folder
                        // named after the screen (when PlayerID is 0) or the player ID. LoadZip
                        // also gets the frame's screen rectangle, the delay, the playlist size, a
                        // log file under the startup log folder and the preview flag, and returns
                        // the Process that Play or Preload start later.
                        ProcessCleanupRequired = true;

                        // Parent.Parent.PointToScreen turns the frame's location inside its
                        // container into screen coordinates.
                        Process = await ZipRunner.Program.LoadZip(FileName, EMSConsts.GetPluginTempPath(parent.Display.PlayerID == 0 ? GetSafeName(parent.MyScrDesc.ScrName)
                                                        : parent.Display.GetPlayerID()), parent.Display.PlayerID == 0 ? parent.MyScrDesc.ScrName
                                                            : parent.Display.GetPlayerID(), new Rectangle(Parent.Parent.PointToScreen(parent.Location), Parent.Size), (int)Delay, parent.PlaylistWidth, parent.PlaylistHeight, Path.Combine(Application.StartupPath,
                                                                "log", Path.GetFileName(FileName) + ".log"), preview);
                        break;



                    case ".vx":

                        VideoPanel = new Panel();
                        VideoPanel.Dock = DockStyle.Fill;
                        VideoPanel.Visible = false;
                        Parent.Controls.Add(VideoPanel);
                        uint channel;
                        // The file holds a channel number. If it does not parse, only a log entry
                        // is written, and the item is still marked ready with an empty panel.
                        if (!UInt32.TryParse(File.ReadAllText(FileName), out channel))
                            Logger.WriteLog("VX", "bad channel: " + Path.GetFileNameWithoutExtension(FileName));
                        else
                        {
                            // The library handle is static, so it is loaded by the first .vx item
                            // and reused by the rest. A failed load leaves the switch at once,
                            // without setting IsReady, yet Construct still returns true.
                            if (hRGBDLL == IntPtr.Zero)
                            {
                                var error = Datapath.RGBEasy.RGB.Load(out hRGBDLL);
                                if (error != Datapath.RGBEasy.RGBERROR.OK)
                                {
                                    Logger.WriteLog("RGB", "Load Failed: 0x" + error.ToString("X"));
                                    break;
                                }
                            }
                            Datapath.RGBEasy.RGBERROR rgb = Datapath.RGBEasy.RGB.OpenInput(channel, out hRGB);
                            if (rgb != Datapath.RGBEasy.RGBERROR.OK)
                                Logger.WriteLog("RGB", "Open Input " + channel + " Failed: 0x" + rgb.ToString("X"));
                            else
                            {
                                // Down-scaling is set to 0 and the input is drawn straight into
                                // VideoPanel's window.
                                Datapath.RGBEasy.RGB.SetDownScaling(hRGB, 0);
                                Datapath.RGBEasy.RGB.SetWindow(hRGB, VideoPanel.Handle);
                            }

                        }
                        IsReady = true;
                        break;

                    case ".wmv":
                    case ".mp4":
                    case ".mpg":
                    case ".mov":
                    case ".avi":
                    case ".dat":
                        // A postponed video gets no player here; Preload builds it when its turn
                        // is near. Otherwise ConstructMediaPlayer builds it now and preloads it
                        // straight away.
                        Postponed = postpone;
                        if (!Postponed)
                            ConstructMediaPlayer(false);
                        break;


                    case ".tva":
                    case ".cam":
                    case ".ticker2":
                    case ".tvax":
                    case ".ticker":
                        {
                            // These files use the .exe.config layout, so they are opened as mapped
                            // configuration files and read through their appSettings keys.
                            Configuration config =
                                ConfigurationManager.OpenMappedExeConfiguration(
                                    new ExeConfigurationFileMap() { ExeConfigFilename = FileName }
                                    , ConfigurationUserLevel.None);

                            switch (Path.GetExtension(FileName).ToLower())
                            {
                                case ".ticker":
                                    // Without a media root folder, the service's default media
                                    // path is used.
                                    MarqueeTape = new TickerMarquee(parent, config, MediaRootFolder ?? EMSConsts.GetMediaPath());
                                    break;

                                case ".ticker3":
                                    ControlTape.LoadConfiguration(config, MediaRootFolder);
                                    ControlTape.Dock = DockStyle.Fill;
                                    ControlTape.Visible = false;
                                    ControlTape.Start();
                                    ControlTape.Stop();
                                    Parent.Controls.Add(ControlTape);
                                    break;

                                case ".ticker2":
                                    ThreadTape = new ThreadForm();
                                    ThreadTape.Width = Parent.Width;
                                    ThreadTape.Height = Parent.Height;
                                    // The ticker is a window of its own, so it is placed at the
                                    // frame's top-left corner on screen with the frame's size, not
                                    // added to the frame.
                                    var pt = Parent.PointToScreen(new Point(0, 0));
                                    ThreadTape.Left = pt.X;
                                    ThreadTape.Top = pt.Y;

                                    ThreadTape.StartTicker(config, MediaRootFolder);
                                    ThreadTape.Visible = false;
                                    break;

                                case ".tva":
                                    VlcControl = new Vlc.DotNet.Forms.VlcControl();
                                    VlcControl.Dock = DockStyle.Fill;
                                    VlcControl.Media = new Vlc.DotNet.Core.Medias.LocationMedia("dshow://");
                                    // A .tva item captures from DirectShow devices named by the
                                    // video and audio settings; size, fps and extra options are
                                    // added only when they are set.
                                    VlcControl.Media.AddOption(":dshow-vdev=" + config.AppSettings.Settings["video"].Value);
                                    VlcControl.Media.AddOption(":dshow-adev=" + config.AppSettings.Settings["audio"].Value);
                                    if (config.AppSettings.Settings["size"] != null &&
                                        !string.IsNullOrEmpty(config.AppSettings.Settings["size"].Value))
                                        VlcControl.Media.AddOption(":dshow-size=" + config.AppSettings.Settings["size"].Value);
                                    if (config.AppSettings.Settings["fps"] != null &&
                                        !string.IsNullOrEmpty(config.AppSettings.Settings["fps"].Value))
                                        VlcControl.Media.AddOption(":dshow-fps=" + config.AppSettings.Settings["fps"].Value);
                                    if (config.AppSettings.Settings["options"] != null &&
                                        !string.IsNullOrEmpty(config.AppSettings.Settings["options"].Value))
                                        VlcControl.Media.AddOption(config.AppSettings.Settings["options"].Value);
                                    VlcControl.Media.AddOption(":live-caching=300");
                                    // Play followed by Stop opens the media once, so the first
                                    // real Play starts faster.
                                    VlcControl.Play();
                                    VlcControl.Stop();
                                    VlcControl.Visible = false;
                                    Parent.Controls.Add(VlcControl);
                                    break;

                                case ".tvax":
                                    VlcControl = new Vlc.DotNet.Forms.VlcControl();
                                    VlcControl.Dock = DockStyle.Fill;
                                    VlcControl.Media = new Vlc.DotNet.Core.Medias.LocationMedia("dshow://");
                                    VlcControl.Media.AddOption(":dshow-vdev=" + config.AppSettings.Settings["video"].Value);
                                    VlcControl.Media.AddOption(":dshow-adev=" + config.AppSettings.Settings["audio"].Value);
                                    // Unlike .tva, size is fixed to HDTV and the frame rate falls
                                    // back to 25 when fps is missing or empty. Play followed by
                                    // Pause leaves the stream opened and paused.
                                    VlcControl.Media.AddOption(":dshow-size=\"HDTV\"");
                                    if (config.AppSettings.Settings["fps"] == null ||
                                        string.IsNullOrEmpty(config.AppSettings.Settings["fps"].Value))
                                        VlcControl.Media.AddOption(":dshow-fps=25");
                                    if (config.AppSettings.Settings["fps"] != null &&
                                        !string.IsNullOrEmpty(config.AppSettings.Settings["fps"].Value))
                                        VlcControl.Media.AddOption(":dshow-fps=" + config.AppSettings.Settings["fps"].Value);
                                    if (config.AppSettings.Settings["options"] != null &&
                                        !string.IsNullOrEmpty(config.AppSettings.Settings["options"].Value))
                                        VlcControl.Media.AddOption(config.AppSettings.Settings["options"].Value);
                                    VlcControl.Media.AddOption(":live-caching=500");
                                    VlcControl.Play();

                                    VlcControl.Pause();
                                    VlcControl.Visible = false;
                                    Parent.Controls.Add(VlcControl);
                                    break;

                                case ".cam":
                                    VlcControl = new Vlc.DotNet.Forms.VlcControl();
                                    VlcControl.Dock = DockStyle.Fill;
                                    VlcControl.Media =
                                        new Vlc.DotNet.Core.Medias.LocationMedia("rtsp://" +
                                                                                 config.AppSettings.Settings["user"]
                                                                                 .Value + ":" +
                                                                                 config.AppSettings.Settings["password"]
                                                                                 .Value + "@" +
                                                                                 config.AppSettings.Settings["URL"]
                                                                                 .Value + ":" +
                                                                                 config.AppSettings.Settings["Port"]
                                                                                 .Value + "/Master-0");
                                    // Like .tvax, the camera is opened with Play and held with
                                    // Pause, so Play only has to resume it.
                                    VlcControl.Media.AddOption(":network-caching=500");
                                    VlcControl.Play();
                                    VlcControl.Pause();
                                    VlcControl.Visible = false;
                                    Parent.Controls.Add(VlcControl);
                                    break;
                            }

                            IsReady = true;
                            break;
                        }


                    case ".jpgx":
                    case ".pngx":
                        // The source image is the file name minus its last character, so
                        // lobby.jpgx reads lobby.jpg and lobby.pngx reads lobby.png.
                        var sourceFile = FileName.Remove(FileName.Length - 1);
                        Picture = new PictureBox();
                        Picture.Dock = DockStyle.Fill;
                        // Both aspect-ratio modes use Zoom, which fits the whole image inside the
                        // frame, so the crop mode shows no crop for pictures. NoScaling centres
                        // the image, and any other value stretches it.
                        switch(PlayingItemWhenDuplicate?.Scale ?? this.Scale)
                        {
                            case PlayItemScale.StretchToFitInsideWithAspectRatio:
                                Picture.SizeMode = PictureBoxSizeMode.Zoom;
                                break;
                            case PlayItemScale.StretchToFillWithAspectRatioAndCropExcess:
                                Picture.SizeMode = PictureBoxSizeMode.Zoom;
                                break;
                            case PlayItemScale.Default:
                            default:
                                Picture.SizeMode = PictureBoxSizeMode.StretchImage;
                                break;
                            case PlayItemScale.NoScaling:
                                Picture.SizeMode = PictureBoxSizeMode.CenterImage;
                                break;

                        }
                            
                        // Tag keeps the source path so that Play can restart the refresh loop
                        // after a Stop.
                        Picture.Tag = sourceFile;
                        Picture.Visible = false;
                        Picture.BackColor = Color.Transparent;
                        Parent.Controls.Add(Picture);
                        // The file itself holds the refresh interval in milliseconds. When it does
                        // not parse, TryParse leaves 0, so the loop reloads with no delay between
                        // rounds.
                        if (!int.TryParse(File.ReadAllText(FileName), out var refreshRate))
                            Logger.WriteLog("imagex", "bad channel: " + Path.GetFileNameWithoutExtension(FileName));
                        RefreshRate = refreshRate;
                        // The first image is drawn once and disposed at once; the file is opened
                        // again on every refresh and never held open.
                        using (var img = Image.FromFile(sourceFile))
                        {
                            ShowImage(img);
                        }

                        StartRefresh(sourceFile);
                        IsReady = true;
                        break;

                    case ".jpg":
                    case ".bmp":
                    case ".gif":
                    case ".png":
                        Picture = new PictureBox();
                        Picture.Dock = DockStyle.Fill;
                        switch (PlayingItemWhenDuplicate?.Scale ?? this.Scale)
                        {
                            case PlayItemScale.StretchToFitInsideWithAspectRatio:
                                Picture.SizeMode = PictureBoxSizeMode.Zoom;
                                break;
                            case PlayItemScale.StretchToFillWithAspectRatioAndCropExcess:
                                Picture.SizeMode = PictureBoxSizeMode.Zoom;
                                break;
                            case PlayItemScale.Default:
                            default:
                                Picture.SizeMode = PictureBoxSizeMode.StretchImage;
                                break;
                            case PlayItemScale.NoScaling:
                                Picture.SizeMode = PictureBoxSizeMode.CenterImage;
                                break;

                        }
                        Picture.Visible = false;
                        // Image.FromFile keeps the file locked until the image is disposed, which
                        // happens in Destroy.
                        Picture.Image = Image.FromFile(FileName);
                        Picture.BackColor = Color.Transparent;
                        Parent.Controls.Add(Picture);
                        IsReady = true;
                        break;

                    // The page is loaded straight from the file path. IsReady is set when the main
                    // frame finishes loading, and each main-frame navigation posts an analytics
                    // entry without waiting for it.
                    case ".htm":
                    case ".html":
                        WebBrowser = new ChromiumWebBrowser(FileName);
                        WebBrowser.Dock = DockStyle.Fill;
                        WebBrowser.Visible = false;
                        WebBrowser.JavascriptObjectRepository.Settings.LegacyBindingEnabled = true;

                        // Registers this item as the async JavaScript object "player" through
                        // legacy binding, so page script can call its public methods such as
                        // hideFrame, showFrame and RefreshScript.
                        WebBrowser.JavascriptObjectRepository.Register("player", this, true, BindingOptions.DefaultBinder);

                        WebBrowser.FrameLoadEnd += (object sender, FrameLoadEndEventArgs e) =>
                        {
                            if (e.Frame.IsMain)
                                IsReady = true;
                        };
                        WebBrowser.FrameLoadStart += (object sender, FrameLoadStartEventArgs e) =>
                        {
                            if (e.Frame.IsMain)
                                _ = SendAnalyticDataForUrl(e.Url);
                        };
                        Parent.Controls.Add(WebBrowser);


                        break;

                    case ".url":
                        // The file content, trimmed, is the address to open; from here on it is
                        // set up like the .htm case.
                        var fullUri = File.ReadAllText(FileName).Trim();
                        WebBrowser = new ChromiumWebBrowser(fullUri);
                        WebBrowser.Dock = DockStyle.Fill;
                        WebBrowser.Visible = false;
                        WebBrowser.JavascriptObjectRepository.Settings.LegacyBindingEnabled = true;

                        WebBrowser.JavascriptObjectRepository.Register("player", this, true, BindingOptions.DefaultBinder);

                        WebBrowser.FrameLoadEnd += (object sender, FrameLoadEndEventArgs e) =>
                        {
                            if (e.Frame.IsMain)
                                IsReady = true;
                        };
                        WebBrowser.FrameLoadStart += (object sender, FrameLoadStartEventArgs e) =>
                        {
                            if (e.Frame.IsMain)
                                _ = SendAnalyticDataForUrl(e.Url);
                        };
                        Parent.Controls.Add(WebBrowser);
                        break;

                    case ".url2":
                        // The file holds encoded live TV content: the URL, view settings, scripts
                        // and zoom factor.
                        var args = EMSFormat.DecodeLiveTvFile(File.ReadAllText(FileName).Trim());
                        WebViewTvContent = args;
                        WebView2 = new Microsoft.Web.WebView2.WinForms.WebView2();
                        WebView2.Dock = DockStyle.Fill;
                        WebView2.Visible = false;
                        // CoreWebView2 can only be used after this initialisation, so everything
                        // below comes after it.
                        await WebView2.EnsureCoreWebView2Async();
                        // Every completed navigation sets IsReady. Analytics is posted only when
                        // the screen has a command server, since the server address is built from
                        // it.
                        WebView2.NavigationCompleted += (object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e) =>
                        {
                            IsReady = true;
                        };
                        if(!String.IsNullOrEmpty(Parent.MyScrDesc.CommandServer))
                        {
                            WebView2.NavigationStarting += async (object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs e) =>
                            {
                                await SendAnalyticDataForUrl(e.Uri);
                            };
                        }
                        Parent.Controls.Add(WebView2);
                        // When decoding yields no content, no URL is set, so no navigation happens
                        // and this handler never marks the item ready.
                        if (WebViewTvContent != null)
                        {
                            WebView2.CoreWebView2.Settings.IsPinchZoomEnabled = WebViewTvContent.IsPinchZoomEnabled;
                            WebView2.CoreWebView2.Settings.IsSwipeNavigationEnabled = WebViewTvContent.IsSwipeNavigationEnabled;
                            WebView2.CoreWebView2.Settings.IsZoomControlEnabled = WebViewTvContent.IsZoomControlEnabled;
                            // The page can hide or show its frame by posting the strings hideFrame
                            // or showFrame through the WebView2 web message channel; any other
                            // message is ignored.
                            WebView2.WebMessageReceived += (_, e) =>
                            {
                                var message = e.TryGetWebMessageAsString();
                                switch(message)
                                {
                                    case "hideFrame":
                                        hideFrame();
                                        break;

                                    case "showFrame":
                                        showFrame();
                                        break;
                                }
                            };
                            // A zoom factor of 0 or less falls back to 1, the normal size.
                            WebView2.ZoomFactor = WebViewTvContent.ZoomFactor > 0 ? WebViewTvContent.ZoomFactor : 1;
                            WebView2.Source = new Uri(WebViewTvContent.Url);
                            // The content's script runs after every completed navigation, not only
                            // after the first one.
                            if (!string.IsNullOrEmpty(WebViewTvContent.Script))
                            {
                                WebView2.NavigationCompleted += async (object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e) =>
                                {
                                    await WebView2.ExecuteScriptAsync(WebViewTvContent.Script);
                                };
                            }

                        }
                        break;
                    case ".ppt":
                    case ".pps":
                    case ".pptx":
                    case ".ppsx":
                        // Presentations open in Chromium by file path; unlike the web pages above,
                        // no player object is registered for them.
                        WebBrowser = new ChromiumWebBrowser(

                            FileName
                        );

                        WebBrowser.Dock = DockStyle.Fill;
                        WebBrowser.Visible = false;


                        WebBrowser.FrameLoadEnd += (object sender, FrameLoadEndEventArgs e) =>
                        {
                            if (e.Frame.IsMain)
                                IsReady = true;
                        };
                        WebBrowser.FrameLoadStart += (object sender, FrameLoadStartEventArgs e) =>
                        {
                            if (e.Frame.IsMain)
                                _ = SendAnalyticDataForUrl(e.Url);
                        };
                        Parent.Controls.Add(WebBrowser);

                        break;

                    case ".ems":

                        ScreenDescriptor desc = new ScreenDescriptor();
                        // The nested screen is named after the parent screen and this file, and
                        // WinScrIndex -1 stands for "no monitor", so it is sized to the frame and
                        // placed at its origin with the parent's background colour.
                        desc.ScrName = Parent.MyScrDesc.ScrName + " - " + FileName;
                        desc.WinScrIndex = -1;

                        desc.Left = 0;
                        desc.Top = 0;
                        desc.Width = Parent.Width;
                        desc.Height = Parent.Height;

                        desc.BackColorR = Parent.MyScrDesc.BackColorR;
                        desc.BackColorG = Parent.MyScrDesc.BackColorG;
                        desc.BackColorB = Parent.MyScrDesc.BackColorB;

                        Screen = await EMSService.TheService.AddScreen(desc, FileName, Parent);
                        Screen.Visible = false;
                        // The new screen is hidden and stopped at once; Play restarts it when its
                        // turn comes.
                        await Screen.Stop();

                        IsReady = true;
                        break;

                    case ".ex2":
                        // The file is copied next to itself with an .exe extension, overwriting
                        // any older copy. A failed copy is ignored, and whatever .exe is already
                        // there is started.
                        var newFile = Path.Combine(Path.GetDirectoryName(FileName), Path.GetFileNameWithoutExtension(FileName) + ".exe");
                        try
                        {
                            File.Copy(FileName, newFile, true);
                        }
                        catch (Exception) { }

                        var pi = new ProcessStartInfo();
                        pi.FileName = Path.Combine(Path.GetDirectoryName(FileName),
                                                            Path.GetFileName(newFile));
                        pi.WorkingDirectory = Path.GetDirectoryName(FileName);
                        pi.UseShellExecute = false;
                        // No folder cleanup is needed, and the service window is minimized so that
                        // the started app can be seen.
                        ProcessCleanupRequired = false;
                        Process = new Process();
                        Process.StartInfo = pi;
                        if (EMSService.EmsServiceObj != null)
                            EMSService.EmsServiceObj.WindowState = FormWindowState.Minimized;

                        break;

                    case ".ex3":
                        // The file content is the path of the program to start. It goes into
                        // NoCloseProcess, so it keeps running across Stop and Play restarts it
                        // only if it has exited.
                        var file = File.ReadAllText(FileName);
                        var pi3 = new ProcessStartInfo();
                        pi3.FileName = file;
                        pi3.WorkingDirectory = Path.GetDirectoryName(FileName);
                        pi3.UseShellExecute = false;
                        ProcessCleanupRequired = false;
                        NoCloseProcess = new Process();
                        NoCloseProcess.StartInfo = pi3;
                        if (EMSService.EmsServiceObj != null)
                            EMSService.EmsServiceObj.WindowState = FormWindowState.Minimized;
                        break;

                    case ".bat":
                        var pi4 = new ProcessStartInfo();
                        pi4.FileName = "cmd.exe";
                        // The batch file runs through cmd /c with its path in quotes, so paths
                        // with spaces work, and its output is redirected instead of shown in a
                        // window.
                        pi4.Arguments = "/c \"" + FileName + "\"";
                        pi4.WorkingDirectory = Path.GetDirectoryName(FileName);
                        pi4.CreateNoWindow = true;
                        pi4.UseShellExecute = false;
                        pi4.RedirectStandardError = true;
                        pi4.RedirectStandardOutput = true;
                        ProcessCleanupRequired = false;
                        Process = new Process();
                        Process.StartInfo = pi4;
                        // Each output line is passed to the service's BroadcastData, on the
                        // frame's UI thread when needed; a failure is logged and does not end the
                        // output read.
                        Process.OutputDataReceived += (sender, e) =>
                        {
                            if(EMSService.TheService != null)
                            {
                                try
                                {
                                    if (Parent.InvokeRequired)
                                        Parent.Invoke(new BroadcastDataHandler(EMSService.TheService.BroadcastData), e.Data);
                                    else
                                        EMSService.TheService.BroadcastData(e.Data);
                                }
                                catch (Exception ex)
                                {
                                    Logger.WriteLog("OutputDataReceived", ex);
                                }
                            }
                        };
                        break;

                    case ".uwpx":
                        var appli = System.IO.File.ReadAllText(FileName).Trim();
                        var pi6 = new ProcessStartInfo();
                        // The file content is a package family name; shell:appsFolder\name!App
                        // launches the package's App entry, and shell: names only work with
                        // UseShellExecute on.
                        pi6.FileName = $"shell:appsFolder\\{appli}!App";
                        pi6.UseShellExecute = true;
                        ProcessCleanupRequired = false;
                        Process = new Process();
                        Process.StartInfo = pi6;
                        if (EMSService.EmsServiceObj != null)
                            EMSService.EmsServiceObj.WindowState = FormWindowState.Minimized;
                        break;

                    case ".pluginx":
                    case ".plugin":
                        // The ini file is looked up in three steps: news.swf.pluginx first reads
                        // news.ini. For news.swf.plugin the first Replace changes nothing and the
                        // second reads news.ini. Any other name falls back to the file name plus
                        // .ini.
                        if (!PluginInfo.LoadFromIniFile(FileName.Replace(".swf.pluginx", ".ini")))
                            if (!PluginInfo.LoadFromIniFile(FileName.Replace(".swf.plugin", ".ini")))
                                PluginInfo.LoadFromIniFile(FileName + ".ini");

                        var pi2 = new ProcessStartInfo();
                        // The script named in the ini file, in the plugin's folder, gets the
                        // screen name, TCP host name and port as three quoted arguments.
                        pi2.FileName = Path.Combine(Path.GetDirectoryName(FileName),
                                                            PluginInfo.ScriptName);
                        pi2.Arguments = String.Format("\"{0}\" \"{1}\" \"{2}\"", Parent.MyScrDesc.ScrName, Parent.MyScrDesc.TcpHostname, Parent.MyScrDesc.TcpPortNo);
                        pi2.WorkingDirectory = Path.GetDirectoryName(FileName);
                        pi2.UseShellExecute = false;
                        ProcessCleanupRequired = false;
                        Process = new Process();
                        Process.StartInfo = pi2;

                        // Besides the process, an .html plug-in shows the plug-in file itself as
                        // HTML in Chromium, and a .url plug-in opens the address held in the file;
                        // both expose the player object.
                        if (FileName.EndsWith(".html.plugin") || FileName.EndsWith(".html.pluginx"))
                        {

                            WebBrowser = new ChromiumWebBrowser(
                                CefSharp.Web.HtmlString.FromFile(FileName)
                            );

                            WebBrowser.Dock = DockStyle.Fill;
                            WebBrowser.Visible = false;
                            WebBrowser.JavascriptObjectRepository.Settings.LegacyBindingEnabled = true;

                            WebBrowser.JavascriptObjectRepository.Register("player", this, true, BindingOptions.DefaultBinder);


                            WebBrowser.FrameLoadEnd += (object sender, FrameLoadEndEventArgs e) =>
                            {
                                if (e.Frame.IsMain)
                                    IsReady = true;
                            };

                            WebBrowser.FrameLoadStart += (object sender, FrameLoadStartEventArgs e) =>
                            {
                                if (e.Frame.IsMain)
                                    _ = SendAnalyticDataForUrl(e.Url);
                            };
                            Parent.Controls.Add(WebBrowser);

                        }

                        else if (FileName.EndsWith(".url.plugin") || FileName.EndsWith(".url.pluginx"))
                        {
                            var url = File.ReadAllText(FileName).Trim();
                            WebBrowser = new ChromiumWebBrowser(url);
                            WebBrowser.Dock = DockStyle.Fill;
                            WebBrowser.Visible = false;
                            WebBrowser.JavascriptObjectRepository.Settings.LegacyBindingEnabled = true;

                            WebBrowser.JavascriptObjectRepository.Register("player", this, true, BindingOptions.DefaultBinder);

                            WebBrowser.FrameLoadEnd += (object sender, FrameLoadEndEventArgs e) =>
                            {
                                if (e.Frame.IsMain)
                                    IsReady = true;
                            };
                            WebBrowser.FrameLoadStart += (object sender, FrameLoadStartEventArgs e) =>
                            {
                                if (e.Frame.IsMain)
                                    _ = SendAnalyticDataForUrl(e.Url);
                            };
                            Parent.Controls.Add(WebBrowser);
                        }
                        else
                            Logger.WriteLog("plugin", "No Plugin type");

                        break;

                    case ".tvlc":
                        VlcPlayer = new VlcViewer();
                        VlcPlayer.Dock = DockStyle.Fill;
                        VlcPlayer.Visible = false;
                        Parent.Controls.Add(VlcPlayer);

                        // The .tvlc file is also a mapped config file. options is required, and
                        // delay defaults to 500 ms.
                        Configuration config2 =
                            ConfigurationManager.OpenMappedExeConfiguration(
                                new ExeConfigurationFileMap() { ExeConfigFilename = FileName }
                                , ConfigurationUserLevel.None);

                        // If delay is set but does not parse, TryParse overwrites the default with
                        // 0.
                        int delay = 500;
                        if (config2.AppSettings.Settings["delay"] != null &&
                            !string.IsNullOrEmpty(config2.AppSettings.Settings["delay"].Value))
                            int.TryParse(config2.AppSettings.Settings["delay"].Value, out delay);
                        VlcPlayer.Open(config2.AppSettings.Settings["options"].Value, delay);

                        IsReady = true;
                        break;

                    case ".directx":
                    case ".tv":
                        // The DirectX capture path is used when the service asks for DirectX or
                        // the file is .directx; otherwise the frame's area is handed to
                        // MediaPlayerClassicWrapper.
                        if (EMSService.UseDirectX || Path.GetExtension(FileName).ToLower() == ".directx")
                        {
                            VideoPanel = new Panel();
                            VideoPanel.Dock = DockStyle.Fill;
                            VideoPanel.Visible = false;
                            Parent.Controls.Add(VideoPanel);

                            // The device number is the text between VIDEO and the next dot: a name
                            // ending in VIDEO2.tv gives 2, which becomes index 1; 0 stays 0.
                            string temp = FileName.Substring(FileName.IndexOf("VIDEO") + 5);
                            temp = temp.Substring(0, temp.IndexOf('.'));
                            int videoNo = Convert.ToInt32(temp);

                            if (videoNo > 0)
                                videoNo--;
                            else
                                videoNo = 0;

                            //find the capture devices 
                            if (Filters == null)
                                Filters = new Filters();

                            Filter videoDevice = null;
                            Filter audioDevice = null;

                            if (DirectCapture != null)
                            {
                                DirectCapture.Dispose();
                                DirectCapture = null;
                            }
                            // When no device with that index exists, a stretched no-signal image
                            // is shown instead of a live picture.
                            if (videoNo >= Filters.VideoInputDevices.Count)
                            {
                                if (NoSignal == null)
                                    NoSignal = new PictureBox();
                                NoSignal.Dock = DockStyle.Fill;
                                NoSignal.Image = Resources.nosignal;
                                NoSignal.SizeMode = PictureBoxSizeMode.StretchImage;
                                NoSignal.Visible = false;

                                Parent.Controls.Add(NoSignal);
                            }
                            else
                            {
                                {
                                    videoDevice = Filters.VideoInputDevices[videoNo];
                                    audioDevice = null;
                                    try
                                    {
                                        // The audio device with the same index is used unless live
                                        // audio is off; a missing audio device leaves audio null.
                                        if (!EMSService.NoLiveAudio)
                                            audioDevice = Filters.AudioInputDevices[videoNo];
                                    }
                                    catch
                                    {
                                        audioDevice = null;
                                    }
                                    
                                    DirectCapture = new DirectX.Capture.Capture(videoDevice, audioDevice);
                                    // The live picture is drawn into VideoPanel, which Play shows
                                    // and Stop hides.
                                    if (DirectCapture.PreviewWindow == null)
                                    {
                                        DirectCapture.PreviewWindow = VideoPanel;
                                    }
                                }
                            }

                        }
                        else
                        {
                            MediaPlayerClassic = new MediaPlayerClassicWrapper();
                            MediaPlayerClassic.Launch(Parent.PointToScreen(new Point(0, 0)), Parent.Size, Parent.MyScrDesc);
                        }
                            IsReady = true;
                        break;
                    case ".hauppauge":
                        MediaPlayerClassic = new MediaPlayerClassicWrapper();
                        MediaPlayerClassic.Launch(Parent.PointToScreen(new Point(0, 0)), Parent.Size, Parent.MyScrDesc);
                        IsReady = true;
                        break;

                    // Unknown extensions build nothing and are not registered; the caller gets
                    // false.
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                // Any failure while building is logged together with the file name, and the item
                // is reported as not constructed.
                Logger.WriteLog("File", FileName ?? "null");
                Logger.WriteLog("Construct", ex);

                return false;
            }

            // Registers the file only after a successful build, so later items with the same file
            // become duplicates of this one.
            if (fileToItemDict != null)
                fileToItemDict.Add(FileName, this);

            if (Parent.PermanentMute)
                Mute(true);
            Tracking.WriteLog($"LOAD/{FrameID}/{Parent.PlaylistName}", Tracking.GetPath(FileName, EMSConsts.GetBasePath()));
            return true;
        }

        /// <summary>
        /// One client per item, used only for the analytics posts.
        /// </summary>
        private HttpClient Client = new HttpClient();

        /// <summary>
        /// Splits the navigated address into analytics fields and posts them as JSON. A full URI
        /// with host h, path /a/b and query ?x=1 gives Domain h, Path /a/b and Query ?x=1. Media,
        /// Frame, Playlist and Display add context, and the full address goes last.
        /// </summary>
        private async Task SendAnalyticDataForUrl(string fullUri)
        {
            var uri = new Uri(fullUri);
            var entry = new AnalyticDataEntry
            {
                OwnerName = Parent.MyScrDesc.ScrName,
                OwnerToken = EMSService.PlayerID,
                PrevEntryID = LastAnalyticEntryID,
                ProjectCode = Parent.MyScrDesc.ProjectCode,
                Fields = new List<AnalyticDataField>()
                {
                    new AnalyticDataField
                    {
                        FieldName = "Domain",
                        FieldType = AnalyticType.String,
                        FieldPriority = 0,
                        StringValue = uri.Host
                    },
                    new AnalyticDataField
                    {
                        FieldName = "Path",
                        FieldType = AnalyticType.String,
                        FieldPriority = 1,
                        StringValue = uri.AbsolutePath
                    },
                    new AnalyticDataField
                    {
                        FieldName = "Query",
                        FieldType = AnalyticType.String,
                        FieldPriority = 2,
                        StringValue = uri.Query
                    },
                    new AnalyticDataField
                    {
                        FieldName = "Media",
                        FieldType = AnalyticType.String,
                        FieldPriority = 10,
                        StringValue = FileName
                    },
                    new AnalyticDataField
                    {
                        FieldName = "Frame",
                        FieldType = AnalyticType.String,
                        FieldPriority = 11,
                        StringValue = Parent.Name
                    },
                    new AnalyticDataField
                    {
                        FieldName = "Playlist",
                        FieldType = AnalyticType.String,
                        FieldPriority = 12,
                        StringValue = (Parent.Parent as EMSScreen)?.OriginalPlaylist ?? ""
                    },
                    new AnalyticDataField
                    {
                        FieldName = "Display",
                        FieldType = AnalyticType.String,
                        FieldPriority = 13,
                        StringValue = EMSService.Display.DisplayName
                    },
                    new AnalyticDataField
                    {
                        FieldName = "URL",
                        FieldType = AnalyticType.String,
                        FieldPriority = 30,
                        StringValue = fullUri
                    },
                }
            };
            try
            {
                string jsonData = JsonConvert.SerializeObject(entry);
                var postData = new StringContent(jsonData, Encoding.UTF8, "application/json");
                // The endpoint is plain string concatenation, so CommandServer has to end with a
                // slash: S/ gives S/api3/analytics.
                var response = await Client.PostAsync(Parent.MyScrDesc.CommandServer + "api3/analytics", postData);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string lastIDstr = await response.Content.ReadAsStringAsync();
                    // An OK reply holds the new entry ID; it becomes PrevEntryID of the next
                    // entry, and a body that is not a number resets it to 0.
                    LastAnalyticEntryID = int.TryParse(lastIDstr, out int result) ? result : 0;
                }

                else
                    Logger.WriteLog("Analytic", $"{response.StatusCode}: {fullUri}: {jsonData}");
            }
            catch (Exception e)
            {
                Logger.WriteLog("Analytic", e);
            }
        }

        /// <summary>
        /// Builds the hidden Windows Media Player control on the UI thread. CreateControl forces
        /// the ActiveX control to be created, so settings can be changed right away. Unless the
        /// caller is Preload itself, Preload(false) runs at once and loads the file.
        /// </summary>
        private void ConstructMediaPlayer(bool preloading)
        {
            if (Parent.InvokeRequired)
            {
                Parent.Invoke(new ConstructMediaPlayerHandler(ConstructMediaPlayer), preloading);
                return;
            }
            Logger.WriteLog("Postpone", "Construct {0}", FileName);

            MediaPlayer = new AxWMPLib.AxWindowsMediaPlayer();
            MediaPlayer.PlayStateChange += MediaPlayer_PlayStateChange;
            MediaPlayer.MediaError += MediaPlayer_MediaError;

            MediaPlayer.Dock = DockStyle.Fill;
            Parent.Controls.Add(MediaPlayer);
            MediaPlayer.CreateControl();


            IntPtr controlHandle = MediaPlayer.Handle;
            if (controlHandle != IntPtr.Zero)
            {
                // Videos loop unless the service turns looping off.
                if (!EMSService.DontLoopVideos)
                    MediaPlayer.settings.setMode("loop", true);
                // Preload passes true here, so this call does not start a second Preload from
                // inside it.
                if (!preloading)
                    Preload(false);
                MediaPlayer.Visible = false;
                MediaPlayer.uiMode = "none";
                MediaPlayer.stretchToFit = true;
            }
        }

        private void MediaPlayer_PlayStateChange(object sender, AxWMPLib._WMPOCXEvents_PlayStateChangeEvent e)
        {
            // The enum names start with the five letters wmpps, so Substring(5) turns wmppsPlaying
            // into Playing for the log.
            Logger.WriteLog("WMP", "{3}: PlayerState = {0}\t{2}:{1}", ((WMPLib.WMPPlayState)e.newState).ToString().Substring(5), Path.GetFileName(FileName), PlayItemID, FrameID);
            // State 3 is Playing. The layout is fixed when playback first starts, since only then
            // are the media's source dimensions known.
            if (e.newState == 3)
            {
                IsReady = true;

                double medRatio;

                switch (PlayingItemWhenDuplicate?.Scale ?? Scale)
                {
                    case PlayItemScale.StretchToFillWithAspectRatioAndCropExcess:
                        // Crop-to-fill math: with a 1920x1080 frame and a 4:3 video, frameRatio
                        // 1.78 >= 1.33, so the player is 1920 wide and 1440 high at top -180, and
                        // the excess is cut evenly at top and bottom.
                        var frameRatio = ((double)Parent.Width) / Parent.Height;
                        medRatio = ((double)MediaPlayer.currentMedia.imageSourceWidth) / MediaPlayer.currentMedia.imageSourceHeight;
                        MediaPlayer.Dock = DockStyle.None;

                        if (frameRatio >= medRatio)
                        {
                            double mediaHeightOnFullWidth = Parent.Width / medRatio;
                            MediaPlayer.Left = 0;
                            MediaPlayer.Width = Parent.Width;
                            MediaPlayer.Top = (int)(-((mediaHeightOnFullWidth - Parent.Height) / 2));
                            MediaPlayer.Height = (int)mediaHeightOnFullWidth;

                        }
                        else
                        {
                            // Portrait case: with a 1080x1920 frame and a 16:9 video, the player
                            // is 1920 high and about 3413 wide at left -1166, and the excess is
                            // cut evenly at left and right.
                            double mediaWidthOnFullHeight = Parent.Height * medRatio;
                            MediaPlayer.Top = 0;
                            MediaPlayer.Height = Parent.Height;
                            MediaPlayer.Left = (int)(-((mediaWidthOnFullHeight - Parent.Width) / 2));
                            MediaPlayer.Width = (int)mediaWidthOnFullHeight;

                        }
                        break;

                    // Both modes fill the frame without stretching the picture to fit.
                    case PlayItemScale.StretchToFillFully:
                    case PlayItemScale.NoScaling:
                        MediaPlayer.Dock = DockStyle.Fill;
                        MediaPlayer.stretchToFit = false;
                        break;


                    case PlayItemScale.Default:
                    default:
                        MediaPlayer.Dock = DockStyle.Fill;
                        MediaPlayer.stretchToFit = true;
                        break;
                }

                // A video that reaches Playing while its item is not playing was started by a
                // preload, so it is stopped again and left loaded.
                if (!IsPlaying)
                    FinishPreload();
            }
        }

        private void MediaPlayer_MediaError(object sender, AxWMPLib._WMPOCXEvents_MediaErrorEvent e)
        {
            // The error details are read through IWMPMedia3; without them a generic message is
            // logged.
            var media = e.pMediaObject as WMPLib.IWMPMedia3;
            if (media != null && media.Error != null)
                Logger.WriteLog("MEDIA", "{0}/{1}", FileName, media.Error.errorDescription);
            else
                Logger.WriteLog("MEDIA", "{0}/Unknown media error", FileName);
        }

        /// <summary>
        /// Warms up the host before Play when the type supports it and the shared list is under its
        /// limit. stopNow only matters for videos, which are otherwise stopped by PlayStateChange
        /// once they start playing.
        /// </summary>
        public void Preload(bool stopNow)
        {
            if (DuplicateItem != null)
            {
                DuplicateItem.Preload(stopNow);
                return;
            }
            switch (Path.GetExtension(FileName).ToLower())
            {
                case ".zip":
                case ".epc":
                case ".epclock":
                case ".epqueue":
                case ".epdir":
                case ".epqx":
                case ".epgrid":
                    // only the capture (Windows) hides a preloaded plug-in: elsewhere it starts at its turn (Play)
                    if (LoadedPlugins.Count <= PRELOAD_PLUGIN_LIMIT && !LoadedPlugins.Contains(this) && Environment.OSVersion.Platform == PlatformID.Win32NT)
                    {
                        // Waits for a pending stop to finish, then starts the plug-in hidden;
                        // WaitForCapture reparents it and keeps it hidden until Play shows it.
                        while (PluginState == ProcessState.Stopping)
                            Thread.Sleep(10);
                        if (Process != null)
                        {
                            LoadedPlugins.Add(this);

                            PluginState = ProcessState.Starting;

                            Process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            try
                            {
                                Process.Start();
                                WaitForCapture(Process, true);
                            }
                            catch (Exception e)
                            {
                                Logger.WriteLog("Preload", e);
                                // A failed start undoes the bookkeeping, so a later Play or
                                // Preload tries again.
                                PluginState = ProcessState.Stopped;
                                LoadedPlugins.Remove(this);
                                break;
                            }

                            IsReady = true;
                        }
                    }
                    break;

                case ".wmv":
                case ".mov":
                case ".mp4":
                case ".avi":
                case ".mpg":
                case ".dat":
                    if (LoadedVideos.Count <= PRELOAD_VIDEO_LIMIT && !LoadedVideos.Contains(this))
                    {
                        // A postponed video gets its player now, passing true so the player does
                        // not preload itself a second time.
                        if (Postponed && DuplicateItem == null && MediaPlayer == null)
                        {
                            Postponed = false;
                            ConstructMediaPlayer(true);
                        }

                        // The file is loaded and played so that decoding begins; PlayStateChange,
                        // or stopNow, stops it again until Play rewinds it.
                        if (MediaPlayer != null)
                        {
                            LoadedVideos.Add(this);
                            MediaPlayer.URL = FileName;
                            MediaPlayer.Ctlcontrols.play();
                            if (stopNow)
                                MediaPlayer.Ctlcontrols.stop();
                        }
                    }
                    break;

                case ".ems":
                    // A nested screen preloads through its own Preload, under its own limit.
                    if (LoadedPlaylist.Count <= PRELOAD_PLAYLIST_LIMIT && !LoadedPlaylist.Contains(this))
                    {
                        if (Screen != null)
                        {
                            LoadedPlaylist.Add(this);
                            Screen.Preload();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Stops a preloaded video that has started decoding but keeps it loaded; Play later
        /// rewinds it to 0 and plays it.
        /// </summary>
        public void FinishPreload()
        {
            if (DuplicateItem != null)
            {
                DuplicateItem.FinishPreload();
                return;
            }
            switch (Path.GetExtension(FileName).ToLower())
            {
                case ".wmv":
                case ".mp4":
                case ".avi":
                case ".mpg":
                case ".dat":
                case ".mov":
                    if (LoadedVideos.Contains(this) && MediaPlayer != null)
                        MediaPlayer.Ctlcontrols.stop();
                    break;
            }
        }

        /// <summary>
        /// Pushes variables from the plug-in's output file into its page. It returns false when the
        /// name does not match this plug-in (ignoring case) or on any error, and true after the
        /// variables have been applied, including when there is no browser to apply them to.
        /// </summary>
        public async Task<bool> RefreshScript(string pluginName)
        {
            try
            {
                if (PluginInfo.PluginName == null || PluginInfo.PluginName == "" ||
                       PluginInfo.PluginName.ToUpper() != pluginName.ToUpper())
                    return false;

                // The output file is XML read into a DataSet; each row of its first table carries
                // Key and Value, and a missing column value becomes an empty string.
                DataSet xmlFile = new DataSet("SetVariables");
                string outputFile = Path.Combine(Path.GetDirectoryName(FileName),
                                                            PluginInfo.OutputFile);
                xmlFile.ReadXml(outputFile);

                var frame = WebBrowser?.GetBrowser().MainFrame;

                foreach (DataRow row in xmlFile.Tables[0].Rows)
                {
                    // The value is JSON-encoded, so key title with value A "b" becomes the script
                    // title = "A \"b\""; the key goes in as written.
                    var item = new ScriptVar(row["Key"] as string ?? "", row["Value"] as string ?? "");
                    if (frame != null)
                        await frame.EvaluateScriptAsync($"{item.Key} = {JsonConvert.SerializeObject(item.Value)};");
                }
                // After all variables are set, the page's refreshEMS function is called to redraw
                // with them.
                if (frame != null)
                    await frame.EvaluateScriptAsync("refreshEMS();");

                return true;

            }
            catch (Exception e)
            {
                Logger.WriteLog("File", pluginName ?? "null");
                Logger.WriteLog("RefreshScript", e);
            }
            return false;
        }

        /// <summary>
        /// Starts the loop that redraws the picture from fileName every RefreshRate ms, until
        /// CancellationToken is cancelled (Stop, Destroy).
        /// </summary>
        private void StartRefresh(string fileName)
        {
            CancellationToken = new System.Threading.CancellationTokenSource();
            var token = CancellationToken.Token;
            // Passing the token to Task.Run as well means the loop never starts if the token is
            // already cancelled.
            Task.Run(async () =>
            {
                await RefreshStream(RefreshRate, fileName, token);
            }, token);
        }

        /// <summary>
        /// Waits one interval before each reload and checks for cancellation again after the wait,
        /// so a Stop during the delay draws nothing more. Any failure, such as a read error, only
        /// skips that round.
        /// </summary>
        private async Task RefreshStream(int refreshRate, string fileName, System.Threading.CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                await Task.Delay(refreshRate);
                if (token.IsCancellationRequested)
                    break;
                try
                {
                    using (var img = Image.FromFile(fileName))
                    {
                        // Invoke waits for the drawing to finish on the UI thread, so the image is
                        // disposed only after it has been drawn.
                        Picture.Invoke(new ShowImageHandler(ShowImage), img);
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Draws straight onto the picture box surface, scaled to the control's size whatever its
        /// SizeMode is; errors are ignored.
        /// </summary>
        private void ShowImage(Image img)
        {
            try
            {
                using (Graphics g = Picture.CreateGraphics())
                {
                    g.DrawImage(img, 0, 0, Picture.Width, Picture.Height);
                }
            }
            catch
            {

            }
        }

        int IComparable.CompareTo(object obj)
        {
            // obj must be a non-null PlayItem; any other value throws.
            PlayItem pi = (PlayItem)obj;

            if (Order > pi.Order)
                return 1;
            if (Order < pi.Order)
                return -1;
            if (SubOrder > pi.SubOrder)
                return 1;
            if (SubOrder < pi.SubOrder)
                return -1;
            return 0;
        }

        /// <summary>
        /// Copies only the descriptive settings of another item, never its hosts or runtime state,
        /// so Construct still has to be called on this item.
        /// </summary>
        public void CopyFrom(PlayItem otherItem)
        {
            PlayItemID = otherItem.PlayItemID;
            FrameID = otherItem.FrameID;
            FileName = otherItem.FileName;
            Delay = otherItem.Delay;
            InfinitePlay = otherItem.InfinitePlay;
            VoiceOnly = otherItem.VoiceOnly;
            Sync = otherItem.Sync;
            Order = otherItem.Order;
            ValidFrom = otherItem.ValidFrom;
            ValidTill = otherItem.ValidTill;
            TrackAnalytic = otherItem.TrackAnalytic;
            Scale = otherItem.Scale;
        }

        /// <summary>
        /// The lower-case names make these callable from the WebView2 message handler and from page
        /// script through the registered player object; both pass straight to the frame.
        /// </summary>
        public void hideFrame()
        {
            Parent.HideFrame();
        }

        public void showFrame()
        {
            Parent.ShowFrame();
        }

        /// <summary>
        /// Lets the .bat output handler invoke the service's BroadcastData on the frame's UI
        /// thread.
        /// </summary>
        public delegate void BroadcastDataHandler(string data);

        /// <summary>
        /// Hands incoming data to a WebView2 page through its input script once the page is ready.
        /// The text replaces every {INPUT} in the script as it is, so an input script
        /// onInput('{INPUT}') with data 42 runs onInput('42'); errors are logged.
        /// </summary>
        public async Task BroadcastData(string data)
        {
            try
            {
                if(WebView2 != null && !string.IsNullOrEmpty(WebViewTvContent.InputScript) && IsReady)
                {
                    await WebView2.ExecuteScriptAsync(WebViewTvContent.InputScript.Replace("{INPUT}", data));
                }
            }
            catch(Exception ex)
            {
                Logger.WriteLog("BroadcastData", ex);
            }
        }
    }
}
