/*
 * Runs a line-based TCP command protocol for the signage player. Incoming UTF-8 bytes are buffered
 * in `_receivedStr` until an `EMS_EOT` terminator appears, then split into messages that are
 * uppercased and dispatched. `PING` is answered directly. Every other message needs the
 * `EMSService.EmsServiceObj` singleton and goes through `ProcessCommand`. Each helper it calls
 * re-invokes itself on the owning control's UI thread when `InvokeRequired` is true, and logs
 * rather than rethrows its own failures. Replies are framed by `WriteResponse` in the same
 * `EMS_EOT` format, and `GetPlayItems` with `BuildPlayItemIndex` produces a text index of the
 * current play items.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using TaskbarHide;

namespace EMSScreen
{
    public class EMSServiceProvider : TcpLib.TcpServiceProvider
    {
        /// <summary>
        /// Greeting that `OnAcceptConnection` sends to each new connection. It is formatted once
        /// when the type initialises.
        /// </summary>
        public static readonly string INTRO_MESSAGE = string.Format("LANNETRO Signage Player 3.{0} (2023)\r\n", 58);
        /// <summary>
        /// Shared by all provider instances. It is set to `DateTime.Now` on each `PING` and stays
        /// at `DateTime`'s default until the first one arrives.
        /// </summary>
        public static DateTime PingTime = new DateTime();

        /// <summary>
        /// Holds text that has been read but not yet consumed as messages; text after the last
        /// terminator is kept here between `OnReceiveData` calls. `OnAcceptConnection` resets it.
        /// </summary>
        private string _receivedStr = "";
        /// <summary>
        /// Serialises the read loop and the updates to `_receivedStr`, so overlapping
        /// `OnReceiveData` calls on this instance cannot interleave their appends and splits.
        /// </summary>
        private object locker = new object();
        /// <summary>
        /// Delimiter used in both directions: it ends incoming messages, and `WriteResponse`
        /// appends it to every reply.
        /// </summary>
        public const string EMS_EOT = "<EMS_EOT>";
        public const int READ_BUFFER_SIZE = 1024;


        public EMSServiceProvider() : base()
        {

        }

        /// <summary>
        /// Returns a new instance with an empty receive buffer and its own lock, so no buffered
        /// text is shared with this instance.
        /// </summary>
        public override object Clone()
        {
            return new EMSServiceProvider();
        }

        /// <summary>
        /// Clears leftover buffered text before greeting the client. If the greeting cannot be
        /// written, the connection is ended immediately.
        /// </summary>
        public override void OnAcceptConnection(TcpLib.ConnectionState state)
        {
            _receivedStr = "";
            if (!WriteResponse(state, INTRO_MESSAGE))
            {
                state.EndConnection();
            }
        }


        /// <summary>
        /// Drains all currently available bytes into `_receivedStr`. It returns early while no
        /// terminator has arrived yet, and otherwise splits the buffer into messages and handles
        /// them in order. Everything after the lock is inside the try, so a failing command is
        /// logged and reported to the client as "Exception: ...", and the messages after it in the
        /// same batch are skipped.
        /// </summary>
        public async override void OnReceiveData(TcpLib.ConnectionState state)
        {
            try
            {
                string[] receivedMsgs;

                lock (locker)
                {
                    // The buffer is allocated per call. `Read` fills at most `READ_BUFFER_SIZE`
                    // bytes per pass until `AvailableData` reports zero.
                    byte[] readBuffer = new byte[READ_BUFFER_SIZE];
                    while (state.AvailableData > 0)
                    {
                        int nBytesRead = state.Read(readBuffer, 0, READ_BUFFER_SIZE);
                        if (nBytesRead > 0)
                        {
                            _receivedStr += Encoding.UTF8.GetString(readBuffer, 0, nBytesRead);
                        }
                        else
                        {
                            // A read returning no bytes ends the connection.
                            state.EndConnection();
                        }
                    }

                    // No terminator yet, so the partial text stays buffered for the next call.
                    if (_receivedStr.IndexOf(EMS_EOT) < 0) return;
                    // `RemoveEmptyEntries` drops the empty pieces produced by adjacent or trailing
                    // terminators. For example, "A<EMS_EOT><EMS_EOT>B<EMS_EOT>" splits into
                    // ["A","B"].
                    receivedMsgs = _receivedStr.Split(new string[] { EMS_EOT }, StringSplitOptions.RemoveEmptyEntries);
                    // When the text ends with the terminator, everything was consumed and the
                    // buffer is cleared. Otherwise the last split piece is the text after the
                    // final terminator, and it is kept.
                    if (!_receivedStr.EndsWith(EMS_EOT))
                        _receivedStr = receivedMsgs[receivedMsgs.Length - 1];
                    else
                        _receivedStr = "";
                }

                // Messages are handled outside the lock because C# does not allow `await` inside a
                // `lock` block. Blank or whitespace-only pieces are skipped.
                foreach (string receivedMsg in receivedMsgs.Where(x => !string.IsNullOrWhiteSpace(x)))
                {
                    // Uppercasing makes every command match case-insensitive. It also means all
                    // arguments passed on below, such as plugin names and keys, arrive uppercased.
                    string receivedMsgUpper = receivedMsg.ToUpper();
                    Logger.WriteLog("MESSAGE", receivedMsgUpper);

                    EMSService svc = EMSService.EmsServiceObj;

                    // `PING` is checked before the service lookup, so it is answered even when no
                    // `EMSService` exists.
                    if (receivedMsgUpper == "PING")
                    {
                        PingTime = DateTime.Now;
                        WriteResponse(state, "PONG");
                    }
                    else
                    {
                        // The exception is caught by the surrounding handler, which sends it back
                        // to the client as an "Exception:" reply.
                        if (svc == null || svc.IsDisposed)
                            throw new System.Exception("EMSService object has not been created.");

                        ScreenDescriptor screen = svc.MyScrDesc;
                        // Each command is awaited before the next message is handled, so commands
                        // from one batch run strictly in order.
                        await ProcessCommand(state, receivedMsgUpper, screen);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.WriteLog("MESSAGE", ex);
                WriteResponse(state, "Exception: " + ex.Message);
            }

        }

        /// <summary>
        /// Dispatches one uppercased message. The addressed form (TO/SCRNAME/CMD) is tried first,
        /// then the exact or prefix matches in order; the first match wins, and unmatched text is
        /// ignored with no reply. `state` may be null, in which case the guarded progress replies
        /// are skipped, and `LIST` and `PLAYLIST` are not handled at all.
        /// </summary>
        public async Task ProcessCommand(TcpLib.ConnectionState state, string receivedMsgUpper, ScreenDescriptor screen)
        {
            // The addressed form is accepted only when TO is EMSSCREEN and SCRNAME equals this
            // screen's name, compared uppercase on both sides. Its CMD and PLUGINNAME values go to
            // `RefreshEmsService`.
            if (EMSService.ParseValueOf(receivedMsgUpper, "TO") == "EMSSCREEN"
                && EMSService.ParseValueOf(receivedMsgUpper, "SCRNAME") == screen.ScrName.ToUpper())
            {
                string cmd = EMSService.ParseValueOf(receivedMsgUpper, "CMD");
                string plugin = EMSService.ParseValueOf(receivedMsgUpper, "PLUGINNAME");
                RefreshEmsService(cmd, plugin);
            }
            else if (receivedMsgUpper == "QUIT")
            {
                // The screen is awaited to teardown, which also shows the taskbar again, before
                // the application exits.
                await DestroyScreen();

                Application.Exit();
            }
            else if (receivedMsgUpper == "STOP")
            {
                await DestroyScreen();
            }
            else if (receivedMsgUpper == "RESTART")
            {
                await DestroyScreen();

                Application.Restart();
            }
            else if (receivedMsgUpper == "PAUSE")
            {
                // `PAUSE` and `RESUME` pass false, while `MPAUSE` and `MRESUME` pass true to the
                // same frame methods.
                SendControl(async f => { await f.Pause(false); });
            }
            else if (receivedMsgUpper == "RESUME")
            {
                SendControl(async f => { await f.Resume(false); });
            }
            else if (receivedMsgUpper == "MPAUSE")
            {
                SendControl(async f => { await f.Pause(true); });
            }
            else if (receivedMsgUpper == "MRESUME")
            {
                SendControl(async f => { await f.Resume(true); });
            }
            else if (receivedMsgUpper == "NEXT")
            {
                SendControl(async f => { await f.Next(); });
            }
            else if (receivedMsgUpper == "PREV")
            {
                SendControl(async f => { await f.Prev(); });
            }
            else if (receivedMsgUpper.StartsWith("KEY "))
            {
                // The first token is the word "KEY" itself and the second is passed as the key.
                // For example, "KEY F5" becomes `RefreshEmsKey("KEY", "F5")`.
                string[] received = receivedMsgUpper.Split(' ');

                if (state != null) WriteResponse(state, "Starting key...");
                if (received.Length >= 1)
                {
                    RefreshEmsKey(received[0], received[1]);
                }
                if (state != null) WriteResponse(state, "Key completed...");
            }
            else if (receivedMsgUpper.StartsWith("REFRESH_") 
                || receivedMsgUpper.StartsWith("ACTIVATE_TRIGGER"))
            {
                // The first token is the command and the optional second token is its argument.
                // For example, "REFRESH_PLUGIN CLOCK" becomes `RefreshEmsService("REFRESH_PLUGIN",
                // "CLOCK")`, and a bare "REFRESH_SCREEN" passes an empty argument. Any further
                // tokens are ignored.
                string[] received = receivedMsgUpper.Split(' ');

                if (state != null) WriteResponse(state, "Starting refresh...");
                if (received.Length >= 2)
                {
                    RefreshEmsService(received[0], received[1]);
                }
                else if (received.Length == 1)
                {
                    RefreshEmsService(received[0], string.Empty);
                }
                if (state != null) WriteResponse(state, "Refresh completed...");
            }
            else if (receivedMsgUpper.StartsWith("SYNC_"))
            {
                if (receivedMsgUpper.StartsWith("SYNC_REGISTER"))
                {
                    // `SYNC_REGISTER` needs two arguments after the command word, for example
                    // "SYNC_REGISTER A B" gives `RefreshEmsSync("A", "B")`. With fewer tokens
                    // nothing happens.
                    string[] received = receivedMsgUpper.Split(' ');

                    if (received.Length >= 3)
                    {
                        await RefreshEmsSync(received[1], received[2]);
                    }
                }
                else
                {
                    // Other `SYNC_` forms carry their value after the underscore, for example
                    // "SYNC_3" gives `RefreshEmsSync("", "3")`.
                    string[] received = receivedMsgUpper.Split('_');
                    if (received.Length >= 2)
                    {
                        await RefreshEmsSync("", received[1]);
                    }
                }
            }
            else if (receivedMsgUpper == "PUBLISH")
            {
                // The screen is torn down before new content is published, so the published files
                // are swapped while nothing is playing. The client receives a progress line for
                // each stage.
                if (state != null) WriteResponse(state, "Received PUBLISH signal. Initiating new content publishing...");
                if (state != null) WriteResponse(state, "Closing EMS Screen....");
                await DestroyScreen();
                
                if (state != null) WriteResponse(state, "Updating new schedule & playlist...");
                PublishContent();

                // The screen descriptor decides whether publishing ends in a full application
                // restart or only a screen rebuild through `REFRESH_SCREEN`.
                if (screen.RestartOnPublish)
                {
                    if (state != null) WriteResponse(state, "Destroying & restarting EMS Player...");
                    await DestroyScreen();

                    Application.Restart();
                }
                else
                {
                    if (state != null) WriteResponse(state, "Restarting EMS screen...");
                    RefreshEmsService("REFRESH_SCREEN", "");
                }


            }
            else if (receivedMsgUpper == "PUBLISH_QUIT")
            {
                // Creates or overwrites an empty PUBLISHING.TXT in the staging folder before the
                // screen is torn down and publishing starts.
                File.WriteAllText(Path.Combine(EMSConsts.GetStagingPath(), "PUBLISHING.TXT"), "");


                if (state != null) WriteResponse(state, "Received PUBLISH signal. Initiating new content publishing...");
                if (state != null) WriteResponse(state, "Closing EMS Screen....");
                Logger.WriteLog("PUBLISH_QUIT", "DestroyScreen");
                await DestroyScreen();

                if (state != null) WriteResponse(state, "Updating new schedule & playlist...");
                Logger.WriteLog("PUBLISH_QUIT", "PublishContent");
                PublishContent();
                if (state != null) WriteResponse(state, "Quiting EMS screen...");
                Logger.WriteLog("PUBLISH_QUIT", "DestroyScreen2");
                await DestroyScreen();

                Application.Exit();
            }
            else if (receivedMsgUpper == "SHUTDOWN")
            {
                if (state != null) WriteResponse(state, "Received SHUTDOWN signal. Initiating Sequence...");
                if (state != null) WriteResponse(state, "Closing EMS Screen....");
                await DestroyScreen();

                // `shutdown /s /f` powers off Windows and forces open applications to close.
                // `Process.Start` does not wait for it, so the application then exits on its own.
                System.Diagnostics.Process.Start("shutdown", "/s /f");

                Application.Exit();
            }
            else if (receivedMsgUpper == "RESTART")
            {
                if (state != null) WriteResponse(state, "Received RESTART signal. Initiating Sequence...");
                if (state != null) WriteResponse(state, "Closing EMS Screen....");
                await DestroyScreen();

                System.Diagnostics.Process.Start("shutdown", "/r /f");

                Application.Exit();
            }
            else if (receivedMsgUpper == "HIBERNATE")
            {
                if (state != null) WriteResponse(state, "Received HIBERNATE signal. Initiating Sequence...");
                if (state != null) WriteResponse(state, "Closing EMS Screen....");
                await DestroyScreen();

                System.Diagnostics.Process.Start("shutdown", "/h /f");

                Application.Exit();
            }
            else if (receivedMsgUpper == "SLEEP")
            {
                if (state != null) WriteResponse(state, "Received SLEEP signal. Initiating Sequence...");
                if (state != null) WriteResponse(state, "Closing EMS Screen....");

                // Suspends with `force` true and wake events disabled. This branch neither
                // destroys the screen nor exits the application.
                Application.SetSuspendState(PowerState.Suspend, true, true);
            }
            else if (receivedMsgUpper.StartsWith("PREVIEW"))
            {
                // Tokens are scanned left to right, and the first NOW, ON or OFF acts and stops
                // the scan. For example, "PREVIEW ON" starts capture with a 5000 ms interval; with
                // no such token nothing is done.
                string[] received = receivedMsgUpper.Split(' ');
                foreach (string r in received)
                {
                    if (r == "NOW")
                    {
                        if (state != null) WriteResponse(state, "PREVIEW is generated NOW.");
                        CaptureScreen();
                        break;
                    }
                    else if (r == "ON")
                    {
                        if (state != null) WriteResponse(state, "PREVIEW is turned ON.");
                        CaptureScreenSetTimer(true, 5000);
                        break;
                    }
                    else if (r == "OFF")
                    {
                        if (state != null) WriteResponse(state, "PREVIEW is turned OFF.");
                        CaptureScreenSetTimer(false, 5000);
                        break;
                    }
                }
            }
            else if (receivedMsgUpper.StartsWith("LIST") && state != null)
            {
                // Tokens are processed left to right, so CHECKSUM only affects areas listed after
                // it. "LIST CHECKSUM ACTIVE" includes hashes, while "LIST ACTIVE CHECKSUM" does
                // not. Each STAGING, ACTIVE or LOG token sends its own listing followed by END.
                bool checksum = false;
                string[] received = receivedMsgUpper.Split(' ');
                foreach (string r in received)
                {
                    if (r == "CHECKSUM")
                    {
                        checksum = true;
                    }
                    else if (r == "STAGING")
                    {
                        EMSUtils.ListFiles(this, state, EMSConsts.GetStagingPlaylistPath(), checksum);
                        EMSUtils.ListFiles(this, state, EMSConsts.GetStagingPluginPath(), checksum);
                        EMSUtils.ListFiles(this, state, EMSConsts.GetStagingMediaPath(), checksum);
                        EMSUtils.ListFiles(this, state, EMSConsts.GetStagingAudioPath(), checksum);
                        WriteResponse(state, "END");
                    }
                    else if (r == "ACTIVE")
                    {
                        EMSUtils.ListFiles(this, state, EMSConsts.GetPlaylistPath(), checksum);
                        EMSUtils.ListFiles(this, state, EMSConsts.GetPluginPath(), checksum);
                        EMSUtils.ListFiles(this, state, EMSConsts.GetMediaPath(), checksum);
                        EMSUtils.ListFiles(this, state, EMSConsts.GetAudioPath(), checksum);
                        WriteResponse(state, "END");
                    }
                    else if (r == "LOG")
                    {
                        // `LOG` lists only the names of files directly in the log folder, with no
                        // size, time or subfolders.
                        string[] files = Directory.GetFiles(Tracking.LogFolder);
                        foreach (String f in files)
                        {
                            WriteResponse(state, "FILE|" + Path.GetFileName(f));
                        }
                        WriteResponse(state, "END");

                    }
                }
            }
            else if (receivedMsgUpper.StartsWith("PLAYLIST") && state != null)
            {
               // The whole index is sent as one framed reply.
               WriteResponse(state, GetPlayItems());
            }
            else if (receivedMsgUpper.StartsWith("KEYUP"))
            {
                // The text after "KEYUP " is parsed as a `Keys` name, ignoring case. An unknown
                // name makes `Enum.Parse` throw here, outside `RelayKeyUp`'s handler, so the error
                // reaches the caller.
                RelayKeyUp((Keys)Enum.Parse(typeof(Keys), receivedMsgUpper.Substring("KEYUP ".Length), true));
            }
        }

        public override void OnDropConnection(TcpLib.ConnectionState state)
        {
        }

        /// <summary>
        /// `msg` is always passed through `string.Format`, even with no `args`, so braces in it act
        /// as placeholders. Any failure, including a formatting or write error, is logged and
        /// returns false instead of throwing.
        /// </summary>
        public bool WriteResponse(TcpLib.ConnectionState state, string msg, params object[] args)
        {
            try {
                // Frames a reply as CRLF, text, `EMS_EOT`, CRLF. For example, "PONG" becomes
                // "\r\nPONG<EMS_EOT>\r\n".
                string formattedMsg = "\r\n" + string.Format(msg, args) + EMS_EOT + "\r\n";
                byte[] buffer = Encoding.UTF8.GetBytes(formattedMsg);
                return state.Write(buffer, 0, buffer.Length);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("WRITE", ex);
                return false;
            }
        }

        private delegate void RelayKeyUpDelegate(Keys key);
        /// <summary>
        /// When called off the UI thread, `Invoke` re-enters this same method on the service's
        /// thread, where `InvokeRequired` is false and the service is called directly. `Invoke`
        /// blocks until that finishes.
        /// </summary>
        private void RelayKeyUp(Keys key)
        {
            try
            {
                EMSService svc = EMSService.EmsServiceObj;
                if (svc.InvokeRequired)
                {
                    RelayKeyUpDelegate flr = new RelayKeyUpDelegate(RelayKeyUp);
                    svc.Invoke(flr, key);
                }
                else
                {
                    svc.RelayKeyUp(key);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("ESP", ex);
            }
        }

        /// <summary>
        /// One delegate type serves both `RefreshEmsKey` and `RefreshEmsService` because they share
        /// the (string, string) signature.
        /// </summary>
        private delegate void RefreshEmsServiceDelegate(string cmd, string plugin);
        /// <summary>
        /// Keys go through the same `RefreshEMS` entry point as refresh commands, with the key
        /// token as the second argument.
        /// </summary>
        private void RefreshEmsKey(string cmd, string key)
        {
            try
            {
                EMSService svc = EMSService.EmsServiceObj;
                if (svc.InvokeRequired)
                {
                    RefreshEmsServiceDelegate flr = new RefreshEmsServiceDelegate(RefreshEmsKey);
                    svc.Invoke(flr, cmd, key );
                }
                else
                {
                    svc.RefreshEMS(cmd, key );
                }
            }
            catch(Exception ex)
            {
                Logger.WriteLog("ESP", ex);
            }
        }

        private void RefreshEmsService(string cmd, string plugin)
        {
            try
            {
                EMSService svc = EMSService.EmsServiceObj;
                if (svc.InvokeRequired)
                {
                    RefreshEmsServiceDelegate flr = new RefreshEmsServiceDelegate(RefreshEmsService);
                    svc.Invoke(flr, cmd, plugin);
                }
                else
                {
                    svc.RefreshEMS(cmd, plugin);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("ESP", ex);
            }
        }

        /// <summary>
        /// Off the UI thread this uses `BeginInvoke`, which queues the sync and returns at once, so
        /// the awaiting caller continues before the sync has run. The lambda runs as a void
        /// delegate, so failures after its first await are not seen by this catch.
        /// </summary>
        async Task RefreshEmsSync(string interval, string num)
        {
            try
            {
                EMSService emsService = EMSService.EmsServiceObj;
                if (emsService.InvokeRequired)
                {
                    RefreshEmsServiceDelegate flr = new RefreshEmsServiceDelegate(async (xinterval, xnum) => {
                        await emsService.RefreshSync(xinterval, xnum);
                    });
                    emsService.BeginInvoke(flr, interval, num);
                }
                else
                {
                    await emsService.RefreshSync(interval, num);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("ESP", ex);
            }
        }

        public delegate void SendControlDelegate(Action<PlayerFrame> frameAction);
        /// <summary>
        /// Passes a frame action to the service on its UI thread. The async lambdas from
        /// `ProcessCommand` become void `Action`s, so this returns without waiting for `Pause`,
        /// `Next` and the like to complete.
        /// </summary>
        public static void SendControl(Action<PlayerFrame> frameAction)
        {
            try
            {
                EMSService svc = EMSService.EmsServiceObj;
                if (svc.InvokeRequired)
                {
                    SendControlDelegate flc = new SendControlDelegate(SendControl);
                    svc.Invoke(flc, frameAction);
                }
                else
                {
                    svc.SendControl(frameAction);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("ESP", ex);
            }
        }

        delegate void ScreenOperationsDelegate();
        /// <summary>
        /// Off the UI thread, `Invoke` runs the async lambda on the service's thread and returns
        /// the `Task` it started. Awaiting that `Task` waits for both the teardown and
        /// `Taskbar.Show`. The taskbar is shown only after the screen is destroyed.
        /// </summary>
        public static async Task DestroyScreen()
        {
            try
            {
                EMSService emsService = EMSService.EmsServiceObj;
                if (emsService.InvokeRequired)
                {
                    Func<Task> flr = async () => {
                        await emsService.DestroyScreen();
                        Taskbar.Show();
                    };
                    await (Task)emsService.Invoke(flr);
                }
                else
                {
                    await emsService.DestroyScreen();
                    Taskbar.Show();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("ESP", ex);
            }
        }

        /// <summary>
        /// `Invoke` is synchronous, so the caller blocks until publishing finishes on the UI
        /// thread. This keeps the destroy, publish and restart steps in `PUBLISH` in order.
        /// </summary>
        void PublishContent()
        {
            try
            {
                EMSService svc = EMSService.EmsServiceObj;
                if (svc.InvokeRequired)
                {
                    ScreenOperationsDelegate flr = new ScreenOperationsDelegate(PublishContent);
                    svc.Invoke(flr);
                }
                else
                {
                    svc.PublishContent();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("ESP", ex);
            }
        }

        /// <summary>
        /// Marshals onto the screen control's thread rather than the service's. If either the
        /// service or its screen is null, nothing is captured.
        /// </summary>
        void CaptureScreen()
        {
            try
            {
                EMSService svc = EMSService.EmsServiceObj;
                if (svc != null)
                {
                    EMSScreen ems = svc.emsScreen;
                    if (ems != null)
                    {
                        if (ems.InvokeRequired)
                        {
                            ScreenOperationsDelegate flr = new ScreenOperationsDelegate(CaptureScreen);
                            ems.Invoke(flr);
                        }
                        else
                        {
                            ems.CaptureEmsScreen();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("ESP", ex);
            }
        }

        private delegate void CaptureScreenSetTimerDelegate(bool On, int DurationMsecs);
        /// <summary>
        /// Marshalling follows the same pattern as `CaptureScreen`, carrying the on/off flag and
        /// interval in milliseconds. A null screen makes this a no-op.
        /// </summary>
        void CaptureScreenSetTimer(bool On, int DurationMsecs)
        {
            try
            {
                EMSScreen ems = EMSService.EmsServiceObj.emsScreen;
                if (ems != null)
                {
                    if (ems.InvokeRequired)
                    {
                        CaptureScreenSetTimerDelegate flr = new CaptureScreenSetTimerDelegate(CaptureScreenSetTimer );
                        ems.Invoke(flr, On, DurationMsecs );
                    }
                    else
                    {
                        ems.CaptureScreenSetTimer(On, DurationMsecs);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("ESP", ex);
            }
        }

        /// <summary>
        /// Builds one index entry per current play item. The absolute media folder is the base
        /// path, and the media folder joined with the item's file name is the item path. On error
        /// the exception is logged and the partial index built so far is returned.
        /// </summary>
        string GetPlayItems()
        {
            StringBuilder index = new StringBuilder();
            try
            {
                foreach (PlayItem mediaFile in EMSService.EmsServiceObj.Current_PlayItems)
                {
                    BuildPlayItemIndex(index, mediaFile.Delay, mediaFile.FileName, Path.GetFullPath(EMSConsts.GetMediaPath()), Path.Combine(EMSConsts.GetMediaPath(), mediaFile.FileName), mediaFile.ValidFrom, mediaFile.ValidTill, mediaFile.Scale );
                }

            }
            catch (Exception ex)
            {
                Logger.WriteLog("ESP", ex);

            }
            return index.ToString();
        }

        /// <summary>
        /// A directory is expanded recursively, files first and then subfolders, with each entry
        /// inheriting the item's delay and validity. The entry's full path also replaces
        /// `fileName`, which is used as the fallback name below.
        /// </summary>
        static void BuildPlayItemIndex(StringBuilder index, double delay, string fileName, string basePath, string strFullpath, DateTime? validFrom, DateTime? validTill, JalvoZo.Models.PlayItemScale scale)
        {
            if (Directory.Exists(strFullpath))
            {
                foreach (string f in Directory.GetFiles(strFullpath))
                    BuildPlayItemIndex(index, delay, f, basePath, f, validFrom, validTill, scale);
                foreach (string dir in Directory.GetDirectories(strFullpath))
                    BuildPlayItemIndex(index, delay, dir, basePath, dir, validFrom, validTill, scale);
                return;
            }
    
            // Computing file information.
            DateTime tim = new DateTime(1800, 1, 1);
            long siz = 0;
            if (File.Exists(strFullpath))
            {
                FileInfo inf = new FileInfo(strFullpath);
                tim = inf.LastWriteTime;
                siz = inf.Length;
            }

            // Printing out file information.
            index.AppendLine("#FILE");
            index.Append("File=");
			// Paths under `basePath` are written as the text that remains after `basePath` is
			// removed.
			if (strFullpath.StartsWith(basePath))
			{
				// - Local file.
				index.AppendLine(strFullpath.Substring(basePath.Length)); 
			}
			else
			{
				// - Remote file.
				string pathup = "";
				// Walks up the ancestors of `basePath`, adding "..\" per extra level, until one is
				// a text prefix of the path. For base C:\P\media and path C:\P\other\x.mp4, the
				// first ancestor C:\P matches, giving "other\x.mp4". For D:\x.mp4 the walk reaches
				// null and the fallback name is written.
				string searchPath = Path.GetDirectoryName(basePath);
				while(searchPath != null && !strFullpath.StartsWith(searchPath)) {
					pathup = pathup + "..\\";
					searchPath = Path.GetDirectoryName(searchPath);
				}
           
				if (searchPath != null) {
					index.AppendLine(pathup + strFullpath.Substring(searchPath.Length + 1));
				}
				else {
					index.AppendLine(fileName);
				}
			}
        
            index.Append("Size=");
            index.AppendLine(siz.ToString());
            index.Append("Time=");
            // Times use the sortable "s" format (yyyy-MM-ddTHH:mm:ss). ValidFrom and ValidTill
            // lines appear only when set, and each record ends with #END.
            index.AppendLine(tim.ToString("s"));
            index.Append("Duration=");
            index.AppendLine(delay.ToString());

            if (validFrom != null)
            {
                index.Append("ValidFrom=");
                index.AppendLine(((DateTime)validFrom).ToString("s"));
            }

            if (validTill != null)
            {
                index.Append("ValidTill=");
                index.AppendLine(((DateTime)validTill).ToString("s"));
            }

            index.AppendLine("#END");
        }

    }
}
