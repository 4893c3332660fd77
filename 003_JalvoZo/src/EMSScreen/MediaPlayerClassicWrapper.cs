/*
 * Starts Media Player Classic from the codec folder, waits for its main window, pins that window
 * topmost at the requested position and size, and then hides it. The Visible property shows or
 * hides the window through Win32 calls and moves the mouse cursor to its centre. Close kills the
 * process. Visible and Close depend on the handle and process that Launch stores, so Launch has to
 * run first.
 */
using SnapShot;
using System;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace EMSScreen
{
    public class MediaPlayerClassicWrapper
    {
        protected Process CodecProcess;
        protected IntPtr ProcessHandle;
        protected Size CodecWindowSize;
        protected Point CodecWindowPosition;

        protected string MediaPlayerClassicApp = "MPC-HC\\mpc-hc.exe";
        protected string MediaPlayerClassicParams = "/device /fixedsize {0},{1}";

        public const int CODEC_LOAD_DELAY = 5000;

        /// <summary>
        /// Scans every running process for a main window title that contains any identifier. The
        /// title is upper-cased before the comparison. On the first match it keeps that window's
        /// handle.
        /// </summary>
        private bool FindOldProcess()
        {
            Process[] oProcesses = Process.GetProcesses();
            foreach (Process p in oProcesses)
            {
                string titleText = p.MainWindowTitle?.ToUpper();
                foreach (string s in MEDIAPLAYERCLASSIC_IDENTIFIERS)
                {
                    if (titleText.Contains(s))
                    {
                        ProcessHandle = p.MainWindowHandle;
                        return true;
                    }
                }
            }
            return false;
        }

        // MEDIAPLAYERCLASSIC_IDENTIFIERS: If any of the following strings appears in the window title, then this is MediaPlayerClassic
        public static string[] MEDIAPLAYERCLASSIC_IDENTIFIERS = { "MEDIA PLAYER CLASSIC", "LIVE |", "HAUPPAUGE" };

        /// <summary>
        /// Because this is async void, the caller gets control back at the first await. The window
        /// may not be placed yet when Launch returns, and the caller cannot await it.
        /// </summary>
        public async void Launch(Point Location, Size WindowSize, ScreenDescriptor MyScrDesc)
        {
            CodecWindowPosition = Location;
            CodecWindowSize = WindowSize;
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = Path.GetFullPath(Path.Combine(EMSConsts.GetCodecPath(), MediaPlayerClassicApp));
            // For example, a 640 by 480 size gives "/device /fixedsize 640,480".
            startInfo.Arguments = string.Format(MediaPlayerClassicParams, CodecWindowSize.Width, CodecWindowSize.Height);
            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            try
            {
                ProcessHandle = (IntPtr)0;
                CodecProcess = Process.Start(startInfo);

                int retry = 0;
                // Polls up to 100 times with 50 ms between checks, about five seconds in all, for
                // the window to appear. If it never appears, the window is not positioned.
                while ((CodecProcess.MainWindowHandle == IntPtr.Zero) && (retry++ < 100))
                {
                    await Task.Delay(50);
                }

                if (CodecProcess.MainWindowHandle != IntPtr.Zero)
                {
                    ProcessHandle = CodecProcess.MainWindowHandle;
                    Win32API.SetWindowPos(ProcessHandle, (IntPtr)Win32API.HWND_TOPMOST, CodecWindowPosition.X, CodecWindowPosition.Y, WindowSize.Width, WindowSize.Height, 0x0040u);
                    // Hiding the window and clearing isVisible means the first Visible = true
                    // actually calls ShowWindow.
                    Win32API.ShowWindow(ProcessHandle, Win32API.WindowShowStyle.Hide);
                    isVisible = false;
                }
                // For example, position (100,50) with size (640,480) puts the cursor at (420,290).
                Cursor.Position = new Point(CodecWindowPosition.X + (CodecWindowSize.Width / 2), CodecWindowPosition.Y + (CodecWindowSize.Height / 2));

            }
            catch (Exception ex)
            {
                Logger.WriteLog("CODEC", "Media Player Classic launch error: " + ex.Message);
            }
        }
        bool isVisible;
        public bool Visible
        {
            get
            {
                return isVisible;
            }
            set
            {
                // ShowWindow is called only when the state changes, but the cursor is re-centred
                // on every set.
                if (isVisible & !value)
                {
                    Win32API.ShowWindow(ProcessHandle, Win32API.WindowShowStyle.Hide);
                }
                else if (!isVisible & value)
                {
                    Win32API.ShowWindow(ProcessHandle, Win32API.WindowShowStyle.Show);
                }
                Cursor.Position = new Point(CodecWindowPosition.X + (CodecWindowSize.Width / 2), CodecWindowPosition.Y + (CodecWindowSize.Height / 2));
                isVisible = value;
            }
        }

        public void Close()
        {
            try
            {
                if (CodecProcess != null)
                {
                    // If Kill throws, the exception is logged. In that case CodecProcess stays set
                    // and ProcessHandle is not cleared.
                    CodecProcess.Kill();
                    CodecProcess.Dispose();
                    CodecProcess = null;
                }
                ProcessHandle = (IntPtr)0;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("CODEC", "Media Player Classic close error: " + ex.Message);
            }
        }

    }
}
