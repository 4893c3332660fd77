using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;
using Microsoft.Win32;

namespace TorreNix
{
    public partial class TVViewer : UserControl
    {
        /// <summary>
        /// Message that asks a window to close. Close sends it to the adopted viewer window after
        /// the process component is released.
        /// </summary>
        public const uint WM_CLOSE = 0x0010;
        [DllImport("user32.dll", EntryPoint = "SetParent", SetLastError = true)]
        static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);
        [DllImport("user32.dll", EntryPoint = "SetFocus", SetLastError = true)]
        static extern IntPtr SetFocus(IntPtr hWnd);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool SetWindowPos(
             IntPtr hWnd,                // window handle
             IntPtr hWndInsertAfter,     // placement-order handle
             int X,                      // horizontal position
             int Y,                      // vertical position
             int cx,                     // width
             int cy,                     // height
            uint uFlags);               // window positioning flags


        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, ShowWindowCommand nCmdShow);

        private enum ShowWindowCommand
        {
            /// <summary>
            /// Hides the window and activates another window.
            /// </summary>
            Hide = 0,
            /// <summary>
            /// Activates and displays a window. If the window is minimized or 
            /// maximized, the system restores it to its original size and position.
            /// An application should specify this flag when displaying the window 
            /// for the first time.
            /// </summary>
            Normal = 1,
            /// <summary>
            /// Activates the window and displays it as a minimized window.
            /// </summary>
            ShowMinimized = 2,
            /// <summary>
            /// Maximizes the specified window.
            /// </summary>
            Maximize = 3,
            /// <summary>
            /// Activates the window and displays it as a maximized window.
            /// </summary>       
            ShowMaximized = 3,
            /// <summary>
            /// Displays a window in its most recent size and position. This value 
            /// is similar to <see cref="ShowWindowCommand.Normal"/>, except 
            /// the window is not actived.
            /// </summary>
            ShowNoActivate = 4,
            /// <summary>
            /// Activates the window and displays it in its current size and position. 
            /// </summary>
            Show = 5,
            /// <summary>
            /// Minimizes the specified window and activates the next top-level 
            /// window in the Z order.
            /// </summary>
            Minimize = 6,
            /// <summary>
            /// Displays the window as a minimized window. This value is similar to
            /// <see cref="ShowWindowCommand.ShowMinimized"/>, except the 
            /// window is not activated.
            /// </summary>
            ShowMinNoActive = 7,
            /// <summary>
            /// Displays the window in its current size and position. This value is 
            /// similar to <see cref="ShowWindowCommand.Show"/>, except the 
            /// window is not activated.
            /// </summary>
            ShowNA = 8,
            /// <summary>
            /// Activates and displays the window. If the window is minimized or 
            /// maximized, the system restores it to its original size and position. 
            /// An application should specify this flag when restoring a minimized window.
            /// </summary>
            Restore = 9,
            /// <summary>
            /// Sets the show state based on the SW_* value specified in the 
            /// STARTUPINFO structure passed to the CreateProcess function by the 
            /// program that started the application.
            /// </summary>
            ShowDefault = 10,
            /// <summary>
            ///  <b>Windows 2000/XP:</b> Minimizes a window, even if the thread 
            /// that owns the window is not responding. This flag should only be 
            /// used when minimizing windows from a different thread.
            /// </summary>
            ForceMinimize = 11
        }


        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, UIntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public static readonly int GWL_STYLE = -16;
        public static readonly int GWL_EXSTYLE = -20;
        #region Internal Window Styles

        [Flags]
        internal enum WindowStyles : uint
        {
            WS_OVERLAPPED = 0x00000000,
            WS_POPUP = 0x80000000,
            WS_CHILD = 0x40000000,
            WS_MINIMIZE = 0x20000000,
            WS_VISIBLE = 0x10000000,
            WS_DISABLED = 0x08000000,
            WS_CLIPSIBLINGS = 0x04000000,
            WS_CLIPCHILDREN = 0x02000000,
            WS_MAXIMIZE = 0x01000000,
            WS_BORDER = 0x00800000,
            WS_DLGFRAME = 0x00400000,
            WS_VSCROLL = 0x00200000,
            WS_HSCROLL = 0x00100000,
            WS_SYSMENU = 0x00080000,
            WS_THICKFRAME = 0x00040000,
            WS_GROUP = 0x00020000,
            WS_TABSTOP = 0x00010000,
            /// <summary>
            /// These two share their bits with WS_GROUP and WS_TABSTOP. Which meaning applies
            /// depends on whether the window has a caption or is a dialog control.
            /// </summary>
            WS_MINIMIZEBOX = 0x00020000,
            WS_MAXIMIZEBOX = 0x00010000,
            WS_CAPTION = WS_BORDER | WS_DLGFRAME,
            WS_TILED = WS_OVERLAPPED,
            WS_ICONIC = WS_MINIMIZE,
            WS_SIZEBOX = WS_THICKFRAME,
            WS_TILEDWINDOW = WS_OVERLAPPEDWINDOW,
            WS_OVERLAPPEDWINDOW = (WS_OVERLAPPED | WS_CAPTION | WS_SYSMENU | WS_THICKFRAME | WS_MINIMIZEBOX | WS_MAXIMIZEBOX),
            WS_POPUPWINDOW = (WS_POPUP | WS_BORDER | WS_SYSMENU),
            WS_CHILDWINDOW = (WS_CHILD),
        }
        [Flags]
        public enum WindowStylesEx : int
        {
            WS_EX_DLGMODALFRAME = 0x00000001,
            WS_EX_NOPARENTNOTIFY = 0x00000004,
            WS_EX_TOPMOST = 0x00000008,
            WS_EX_ACCEPTFILES = 0x00000010,
            WS_EX_TRANSPARENT = 0x00000020,
            WS_EX_MDICHILD = 0x00000040,
            WS_EX_TOOLWINDOW = 0x00000080,
            WS_EX_WINDOWEDGE = 0x00000100,
            WS_EX_CLIENTEDGE = 0x00000200,
            WS_EX_CONTEXTHELP = 0x00000400,
            WS_EX_RIGHT = 0x00001000,
            WS_EX_LEFT = 0x00000000,
            WS_EX_RTLREADING = 0x00002000,
            WS_EX_LTRREADING = 0x00000000,
            WS_EX_LEFTSCROLLBAR = 0x00004000,
            WS_EX_RIGHTSCROLLBAR = 0x00000000,
            WS_EX_CONTROLPARENT = 0x00010000,
            WS_EX_STATICEDGE = 0x00020000,
            WS_EX_APPWINDOW = 0x00040000,
        }

        /// <summary>
        /// GetWindowLong returns an int, so it is cast through uint. That keeps the top bit
        /// (WS_POPUP) intact in the uint-based enum.
        /// </summary>
        internal WindowStyles GetWindowStyle(IntPtr hWnd)
        {
            return ((WindowStyles)(uint)GetWindowLong(hWnd, GWL_STYLE));
        }
       

        internal void SetWindowStyle(IntPtr hWnd, WindowStyles windowStyle)
        {
            SetWindowLong(hWnd, GWL_STYLE, (int)windowStyle);
           
        }

        internal WindowStylesEx GetWindowStyleEx(IntPtr hWnd)
        {
            return (WindowStylesEx)GetWindowLong(hWnd, GWL_EXSTYLE);
        }


        internal void SetWindowStyleEx(IntPtr hWnd, WindowStylesEx windowStyle)
        {
            SetWindowLong(hWnd, GWL_EXSTYLE, (int)windowStyle);
        }



        #endregion

        public TVViewer()
        {
            InitializeComponent();
        }


        private void TVViewer_Load(object sender, EventArgs e)
        {
            // This handler fires when any control leaves the parent, not only this one. Each time,
            // the viewer is closed.
            this.Parent.ControlRemoved += Parent_ControlRemoved;
            if (this.ParentForm!=null)
                this.ParentForm.FormClosing += ParentForm_FormClosing;
        }

        private void Parent_ControlRemoved(object sender, ControlEventArgs e)
        {
           Close();
        }



        private void ParentForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            Close();
        }

        private void TVViewer_SizeChanged(object sender, EventArgs e)
        {
                if (Started && !processViewer.HasExited)
                    SetWindowPos(processViewer.MainWindowHandle, IntPtr.Zero, 0, 0, this.Width, this.Height, WM_CLOSE);
        }


        /// <summary>
        /// SynchronizingObject is this control, so this runs on the UI thread. It restarts only
        /// while Started is still true. Close clears Started before the window is told to close,
        /// which keeps a deliberate close from relaunching the viewer.
        /// </summary>
        private void processViewer_Exited(object sender, EventArgs e)
        {
            if (Started)
                Open(processViewer.StartInfo.FileName);
        } 


        public bool Opened
        {
            get
            {
                // True only between a successful launch and the viewer's exit. Close clears
                // Started, so this is also false after Close.
                return Started && !processViewer.HasExited;       
            }
        }

        public void Close()
        {
            if (Started)
            {
                // If the process has already exited, Started stays true. The Exited handler then
                // relaunches it.
                if (!processViewer.HasExited)
                {
                  
                    timerCapture.Stop();
                    if (!Captured) ViewerWindow = processViewer.MainWindowHandle;
                    processViewer.Close();
                    // Cleared before the close message so that processViewer_Exited does not
                    // reopen the viewer.
                    Started = false;
                    SendMessage(ViewerWindow, WM_CLOSE, IntPtr.Zero, UIntPtr.Zero);
                }
              
            }
            picNoSignal.Visible = false;
        }

        bool Started = false;
        bool Captured = false;
        IntPtr ViewerWindow;
        public void Open(string name)
        {
            // Shuts down any running viewer and hides the no-signal picture before a new launch.
            Close();
            this.ParentForm.TopMost = true;

            RegistryKey reg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Hauppauge\WinTV7");
            if (reg!=null)
            {
                string dir = reg.GetValue("DataDirectory") as string ?? "";
              string settingpath =   System.IO.Path.Combine(dir , "Settings.xml");
             // The template must exist beside Settings.xml with the ".original" suffix, or
             // ReadAllText throws. The placeholder becomes "x,y,width,height"; a 640×480 control
             // gives "0,0,640,480".
             string strSetting = System.IO.File.ReadAllText(settingpath+".original");
                System.IO.File.WriteAllText(settingpath, strSetting.Replace("&&COORDS&&", "0,0," + this.Width.ToString() + "," + this.Height.ToString()));
            }
            else picNoSignal.Visible = true;

            RegistryKey reg2 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Hauppauge\radio");
            if (reg2 != null)
            {
                string dir = reg2.GetValue("TVAppPath") as string ?? "";
                processViewer.StartInfo.FileName = System.IO.Path.Combine(dir , @"WinTV7\WinTV7.exe");
                processViewer.Start();
                // Blocks the UI thread until the viewer's message loop is idle, so its main window
                // can be found later.
                processViewer.WaitForInputIdle();
                Started = true;
                Captured = false;
                // The first capture attempt comes 45 s after launch. If the main window handle is
                // still zero, the timer keeps ticking at this interval until a window appears.
                timerCapture.Interval = 45000; // 45s allowance
                timerCapture.Start();
                // Moves the pointer to the top-right edge of the active form.
                Cursor.Position = new Point((System.Windows.Forms.Form.ActiveForm ?? this.ParentForm).Width, 0);
                return;
            }
            picNoSignal.Visible = true;

        }

        /// <summary>
        /// The order matters. Styles are stripped while the window is still top-level, then it is
        /// reparented into this control, then sized to fill it. Clearing WS_EX_TOPMOST keeps it
        /// from floating above other windows once embedded.
        /// </summary>
        private void timerCapture_Tick(object sender, EventArgs e)
        {
            IntPtr hWnd = processViewer.MainWindowHandle;
            if (hWnd == IntPtr.Zero) return;
            WindowStylesEx windowStyle = GetWindowStyleEx(hWnd);
            // WS_EX_APPWINDOW forces a top-level window onto the taskbar. It is removed along with
            // the edge and topmost bits.
            windowStyle &= ~(WindowStylesEx.WS_EX_TOPMOST | WindowStylesEx.WS_EX_WINDOWEDGE | WindowStylesEx.WS_EX_APPWINDOW);
            SetWindowStyleEx(hWnd, windowStyle);
            WindowStyles windowStyleBorders = GetWindowStyle(hWnd);

            // WS_SIZEBOX is WS_THICKFRAME, so this drops the thin border and the resizing frame.
            windowStyleBorders &= (~(WindowStyles.WS_BORDER | WindowStyles.WS_SIZEBOX)) ;
             SetWindowStyle(hWnd, windowStyleBorders);
            // From here on the viewer's window moves, hides and clips with this control.
            SetParent(hWnd, this.Handle);


            // Coordinates are now relative to this control's client area. A zero insert-after
            // handle puts it on top of sibling controls such as the no-signal picture.
            SetWindowPos(hWnd, IntPtr.Zero, 0, 0, this.Width, this.Height, 0);
            // Close needs this handle to send the close message.
            ViewerWindow = hWnd; Captured = true;
            timerCapture.Stop();
            // Gives the embedded viewer the keyboard focus.
            SetFocus(hWnd);
        }
    }
}
