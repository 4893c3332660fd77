using System.Configuration;
using System.Drawing;
using System.Windows.Forms.Integration;
using EmsMarqueeLib;

namespace EMSScreen
{
    /// <summary>
    /// The WPF marquee window of a .ticker item. Only a .ticker item creates one, so PlayItem and
    /// the other media types load where WPF is missing (Mono). The window is kept as object, so
    /// this class loads there as well; each method names the WPF types only in its body.
    /// </summary>
    public class TickerMarquee
    {
        private object Tape;

        public TickerMarquee(PlayerFrame parent, Configuration config, string mediaRootFolder)
        {
            Open(parent, config, mediaRootFolder);
        }

        private void Open(PlayerFrame parent, Configuration config, string mediaRootFolder)
        {
            var MarqueeTape = new Marquee();
            Tape = MarqueeTape;
            ElementHost.EnableModelessKeyboardInterop(MarqueeTape);
            MarqueeTape.Width = parent.Width;
            MarqueeTape.Height = parent.Height;
            var pt2 = parent.PointToScreen(new Point(0, 0));
            MarqueeTape.Left = pt2.X;
            MarqueeTape.Top = pt2.Y;
            MarqueeTape.PlaylistWidth = parent.PlaylistWidth;
            MarqueeTape.PlaylistHeight = parent.PlaylistHeight;

            MarqueeTape.LoadConfiguration(config, mediaRootFolder);
            MarqueeTape.Topmost = true;
            MarqueeTape.Show();
            MarqueeTape.Activate();
            MarqueeTape.Visibility = System.Windows.Visibility.Collapsed;
        }

        public void Activate()
        {
            ((Marquee)Tape).Activate();
        }

        public void Minimize()
        {
            ((Marquee)Tape).WindowState = System.Windows.WindowState.Minimized;
        }

        public void Restore()
        {
            ((Marquee)Tape).WindowState = System.Windows.WindowState.Normal;
        }

        public void Show()
        {
            ((Marquee)Tape).Visibility = System.Windows.Visibility.Visible;
        }

        public void Collapse()
        {
            ((Marquee)Tape).Visibility = System.Windows.Visibility.Collapsed;
        }

        public void Close()
        {
            ((Marquee)Tape).Close();
        }
    }
}
