/*
 * Declares the Win32 RECT layout and static P/Invoke entry points into user32 and gdi32 that the
 * player uses to find windows by enumeration, read their text and rectangles, reparent, place,
 * show or hide them, and capture their pixels. A capture follows the usual GDI order: get a screen
 * or window DC, make a compatible DC and bitmap, select the bitmap in, BitBlt, then free each
 * handle with its matching call.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace SnapShot
{
    /// <summary>
    /// A window or client rectangle as user32 fills it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        /// <summary>
        /// The four ints must stay in this order with sequential layout, because GetClientRect and
        /// GetWindowRect fill them by position.
        /// </summary>
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        /// <summary>
        /// Right is exclusive, so Left 10 and Right 110 give 100; nothing here checks for Right
        /// below Left, which gives a negative width.
        /// </summary>
        public int Width
        {
            get { return Right - Left; }
        }

        public int Height
        {
            get { return Bottom - Top; }
        }
    }

    /// <summary>
    /// The user32/gdi32 calls the player makes to place, show and capture windows.
    /// </summary>
    public static class Win32API
    {
        /// <summary>
        /// Passed as hWndInsertAfter to SetWindowPos, this places the window above all non-topmost
        /// windows.
        /// </summary>
        public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        /// <summary>
        /// A SetWindowPos flag that moves or sizes a window without activating it.
        /// </summary>
        public const uint SWP_NOACTIVATE = 0x0010;

        /// <summary>
        /// These are the nCmdShow codes ShowWindow expects, so their values cannot be renumbered.
        /// </summary>
        public enum WindowShowStyle : uint
        {
            Hide = 0,
            ShowMaximized = 3,
            Show = 5,
            Minimize = 6,
            Restore = 9
        }

        /// <summary>
        /// SRCCOPY makes BitBlt copy the source pixels unchanged into the destination.
        /// </summary>
        public enum TernaryRasterOperations : uint
        {
            SRCCOPY = 0x00CC0020
        }

        /// <summary>
        /// Called once per top-level window by EnumWindows; returning false stops the enumeration
        /// early.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, WindowShowStyle nCmdShow);

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error explain a failure, shown by an IntPtr.Zero
        /// return.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll")]
        public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        /// <summary>
        /// Returns the thread id and writes the owning process id to the out parameter.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        /// <summary>
        /// Returns the number of characters copied, and 0 for no title or an error; nMaxCount
        /// should not exceed the StringBuilder's capacity.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll")]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// System.Drawing.Point holds two ints in the same order as a Win32 POINT, so it can be
        /// passed by ref.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ClientToScreen(IntPtr hWnd, ref Point lpPoint);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll")]
        public static extern bool IsRectEmpty(ref RECT lprc);

        /// <summary>
        /// GetDC covers only the client area and GetWindowDC the whole window with its frame; each
        /// DC they return is freed with ReleaseDC.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        /// <summary>
        /// A DC made here is freed with DeleteDC, not ReleaseDC.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);

        /// <summary>
        /// Returns the object it replaces, so it can be selected back before the DC is deleted and
        /// the bitmap freed with DeleteObject.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("gdi32.dll")]
        public static extern bool BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, TernaryRasterOperations dwRop);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
    }
}
