// Stand-in for Vlc.DotNet 1.x (the VLC player control), which needs libvlc's Windows build. The
// control keeps the media it is given and shows the media location; no stream is
// opened.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Vlc.DotNet.Core.Medias
{
    public class MediaBase
    {
        public void AddOption(string option)
        {
        }
    }

    public class LocationMedia : MediaBase
    {
        public string Location { get; }

        public LocationMedia(string location)
        {
            Location = location;
        }
    }
}

namespace Vlc.DotNet.Forms
{
    public class VlcAudioProperties
    {
        public bool IsMute { get; set; }
    }

    public class VlcControl : Control
    {
        public Vlc.DotNet.Core.Medias.MediaBase Media { get; set; }
        public VlcAudioProperties AudioProperties { get; } = new VlcAudioProperties();

        public VlcControl()
        {
            BackColor = Color.Black;
            ForeColor = Color.White;
        }

        public void Play()
        {
            Invalidate();
        }

        public void Pause()
        {
        }

        public void Stop()
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            string text = (Media as Vlc.DotNet.Core.Medias.LocationMedia)?.Location ?? "";
            TextRenderer.DrawText(e.Graphics, text, Font, ClientRectangle, ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }
    }
}
