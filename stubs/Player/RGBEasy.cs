// Stand-in for Datapath.RGBEasy (the Datapath capture-card driver), which exists only on Windows
// with the card fitted. Here the driver is not found, so Load reports an error and the player
// logs it.
using System;

namespace Datapath.RGBEasy
{
    public enum RGBERROR : uint
    {
        OK = 0,
        DRIVER_NOT_FOUND = 0x11000001
    }

    public static class RGB
    {
        public static RGBERROR Load(out IntPtr hDLL)
        {
            hDLL = IntPtr.Zero;
            return RGBERROR.DRIVER_NOT_FOUND;
        }

        public static RGBERROR OpenInput(uint input, out IntPtr hRGB)
        {
            hRGB = IntPtr.Zero;
            return RGBERROR.DRIVER_NOT_FOUND;
        }

        public static RGBERROR SetDownScaling(IntPtr hRGB, int downScaling)
        {
            return RGBERROR.DRIVER_NOT_FOUND;
        }

        public static RGBERROR SetWindow(IntPtr hRGB, IntPtr hWnd)
        {
            return RGBERROR.DRIVER_NOT_FOUND;
        }
    }
}
