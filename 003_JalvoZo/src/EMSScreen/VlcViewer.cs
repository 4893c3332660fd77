using System;
using System.Windows.Forms;
using Vlc.DotNet.Core.Medias;
using Vlc.DotNet.Forms;

namespace EMSScreen
{
    /// <summary>
    /// The view of a .tvlc item: a VLC control that opens the location and options the item's
    /// "options" setting holds (location first, then the VLC options, separated by blanks) and
    /// starts playing once the item's delay in milliseconds has passed.
    /// </summary>
    public class VlcViewer : UserControl
    {
        private VlcControl Vlc;
        private Timer tmrStart;

        public VlcViewer()
        {
            Vlc = new VlcControl();
            Vlc.Dock = DockStyle.Fill;
            Controls.Add(Vlc);
            tmrStart = new Timer();
            tmrStart.Tick += tmrStart_Tick;
        }

        public void Open(string options, int delay)
        {
            string[] parts = (options ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return;
            Vlc.Media = new LocationMedia(parts[0]);
            for (int i = 1; i < parts.Length; i++)
                Vlc.Media.AddOption(parts[i]);

            tmrStart.Interval = Math.Max(1, delay);
            tmrStart.Start();
        }

        private void tmrStart_Tick(object sender, EventArgs e)
        {
            tmrStart.Stop();
            Vlc.Play();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                tmrStart.Dispose();
                Vlc.Stop();
            }
            base.Dispose(disposing);
        }
    }
}
