using System;
using System.Drawing;
using System.Threading.Tasks;

namespace SnapShot
{
    /// <summary>
    /// Copies a window's pixels into a Bitmap, returning null with a logged reason when nothing can
    /// be captured.
    /// </summary>
    public class SnapShotTaker
    {
        /// <summary>
        /// Using BitBlt to take application snapshot.
        /// </summary>
        /// <param name="hWnd">Application Handle</param>
        /// <returns>Snapshot</returns>
        public static async Task<Image> GetSnapshotImage(IntPtr hWnd)
        {
            // Client area, copied from the desktop DC, so whatever covers that screen region is
            // captured too.
            return await SnapShotTaker.MakeSnapshot(hWnd, true, Win32API.WindowShowStyle.Restore,false);
 
        }
        /// <summary>
        /// 捕获指定程序的快照
        /// </summary>
        /// <param name="AppWndHandle">程序的句柄(程序窗体或者任务栏图标)</param>
        /// <param name="IsClientWnd">程序句柄是否是程序窗体</param>
        /// <param name="nCmdShow">窗体显示风格</param>
        /// <returns>窗体快照</returns>
        public static async Task<Bitmap> MakeSnapshot(IntPtr AppWndHandle, bool IsClientWnd, Win32API.WindowShowStyle nCmdShow, bool captureWinOnly=false)
        {
            // A zero, stale or hidden handle yields null instead of an exception.
            if ((AppWndHandle == IntPtr.Zero) || (!Win32API.IsWindow(AppWndHandle)) || (!Win32API.IsWindowVisible(AppWndHandle)))
            {
                EMSScreen.Logger.WriteLog("CAPTURE", "no handle");
                return null;
            }
            RECT appRect;
            bool gotRect;
            //API接口,获取窗体的尺寸
            if (IsClientWnd)
                gotRect = Win32API.GetClientRect(AppWndHandle, out appRect);
            else
                gotRect = Win32API.GetWindowRect(AppWndHandle, out appRect);
            // A failed query or zero width or height yields null.
            if (!gotRect || appRect.Height == 0 || appRect.Width == 0)
            {
                EMSScreen.Logger.WriteLog("CAPTURE", "hidden");
                return null;
            }
            //转换坐标系
            if (IsClientWnd)
            {
                // Client rects start at 0,0, so both corners are mapped: 0,0–800,600 with origin
                // at screen 100,50 becomes 100,50–900,650.
                Point zeroClient = new Point(appRect.Left, appRect.Top);
                Point endClient = new Point(appRect.Right, appRect.Bottom);
                Win32API.ClientToScreen(AppWndHandle, ref zeroClient);
                Win32API.ClientToScreen(AppWndHandle, ref endClient);
                appRect.Left = zeroClient.X;
                appRect.Top = zeroClient.Y;
                appRect.Right = endClient.X;
                appRect.Bottom = endClient.Y;
            }
            //获取窗体的区域
            RECT clsRect = appRect;
            IntPtr DesktopHandle = Win32API.GetDesktopWindow();
            // Also true when right ≤ left or bottom ≤ top after conversion.
            if (Win32API.IsRectEmpty(ref clsRect))
            {
                EMSScreen.Logger.WriteLog("CAPTURE", "invisible");
                return null;
            }

            Int32 Width = clsRect.Width;
            Int32 Height = clsRect.Height;
            IntPtr hdcTo = IntPtr.Zero, hdcFrom = IntPtr.Zero, hBitmap = IntPtr.Zero;
            try
            {
                Bitmap clsRet = null;
                //API接口,获取窗体/桌面的设备环境
                if (captureWinOnly)
                {
                    // This choice must match the handle passed to ReleaseDC in the outer finally.
                    hdcFrom = IsClientWnd ? Win32API.GetDC(AppWndHandle) : Win32API.GetWindowDC(AppWndHandle);
                } else
                {
                    hdcFrom = IsClientWnd ? Win32API.GetDC(DesktopHandle) : Win32API.GetWindowDC(DesktopHandle);
                }

                // Only the blit runs in this task; hdcFrom is acquired and released outside it.
                await Task.Run(() =>
                {
                    try
                    {
                        //API接口,创建一个与程序工作区DC兼容的DC
                        hdcTo = Win32API.CreateCompatibleDC(hdcFrom);

                        //API接口,创建一个与程序工作区兼容的位图
                        hBitmap = Win32API.CreateCompatibleBitmap(hdcFrom, Width, Height);

                        // If creation fails, clsRet stays null and is logged below.
                        if (hBitmap != IntPtr.Zero)
                        {
                            // If we getting the screenshot of a window, it is possible that it
                            // is partially off-screen. This will protect against negative
                            // left and top offsets in the BitBlt() call below.
                            // If it's on-screen, the offset calculated here will be zero.
                            int offsetX = captureWinOnly ? (appRect.Left < 0 ? -appRect.Left : 0) : appRect.Left;
                            // Desktop capture reads at the screen position, e.g. Left 100 gives
                            // 100; window capture reads from 0 unless negative, e.g. Left -20
                            // gives 20.
                            int offsetY = captureWinOnly ? (appRect.Top < 0 ? -appRect.Top : 0) : appRect.Top;

                            //API接口,将新位图选入DC
                            IntPtr hPrevBmp = Win32API.SelectObject(hdcTo, hBitmap);

                            //Attansion:程序窗体的左上角可能不在设备的原点上
                            Win32API.BitBlt(hdcTo, 0, 0, Width, Height, hdcFrom, offsetX, offsetY, Win32API.TernaryRasterOperations.SRCCOPY);

                            //API接口,将旧位图选入DC
                            Win32API.SelectObject(hdcTo, hPrevBmp);

                            // The old bitmap is reselected first because GDI won't delete a
                            // selected bitmap; FromHbitmap copies the pixels, so hBitmap can be
                            // freed.
                            clsRet = System.Drawing.Image.FromHbitmap(hBitmap);
                        }
                    }
                    finally
                    {
                        //清理非托管资源,程序必须进行清理操作
                        if (hdcTo != IntPtr.Zero)
                        {
                            //清理由 CreateCompatibleDC 函数创建的设备相关位图和一个位图缓冲区
                            Win32API.DeleteDC(hdcTo);
                        }
                        if (hBitmap != IntPtr.Zero)
                        {
                            //清理GDI对象
                            Win32API.DeleteObject(hBitmap);
                        }
                    }
                });
                if (clsRet == null)
                {
                    EMSScreen.Logger.WriteLog("CAPTURE", "null bitmap");
                }



                return clsRet;

            }
            finally
            {
                // Runs even if the blit task throws, releasing the source DC on every path.
                if (hdcFrom != IntPtr.Zero)
                {
                    //API接口,清理
                    Win32API.ReleaseDC(captureWinOnly ? AppWndHandle : DesktopHandle, hdcFrom);
                }
            }



        }
    }

}
