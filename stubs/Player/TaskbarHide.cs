// Stand-in for TaskbarHide (hides the Windows taskbar behind the full-screen player). There is no
// Windows taskbar here, so Hide and Show do nothing.
namespace TaskbarHide
{
    public static class Taskbar
    {
        public static void Hide()
        {
        }

        public static void Show()
        {
        }
    }
}
