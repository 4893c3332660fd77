// Stand-in for the Windows Media Player ActiveX control (AxWMPLib/WMPLib), which exists only on
// Windows. It keeps the URL and the mute setting it is given, reports the state changes
// a player reports (Playing, Paused, Stopped; a media error for a missing file) and shows the file
// name it "plays"; no video is decoded.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace WMPLib
{
    public enum WMPPlayState
    {
        wmppsUndefined = 0,
        wmppsStopped = 1,
        wmppsPaused = 2,
        wmppsPlaying = 3
    }

    public interface IWMPErrorItem
    {
        string errorDescription { get; }
    }

    public interface IWMPMedia
    {
        int imageSourceWidth { get; }
        int imageSourceHeight { get; }
    }

    public interface IWMPMedia3 : IWMPMedia
    {
        IWMPErrorItem Error { get; }
    }
}

namespace AxWMPLib
{
    public class _WMPOCXEvents_PlayStateChangeEvent
    {
        public int newState;

        public _WMPOCXEvents_PlayStateChangeEvent(int newState)
        {
            this.newState = newState;
        }
    }

    public class _WMPOCXEvents_MediaErrorEvent
    {
        public object pMediaObject;

        public _WMPOCXEvents_MediaErrorEvent(object pMediaObject)
        {
            this.pMediaObject = pMediaObject;
        }
    }

    public delegate void _WMPOCXEvents_PlayStateChangeEventHandler(object sender, _WMPOCXEvents_PlayStateChangeEvent e);
    public delegate void _WMPOCXEvents_MediaErrorEventHandler(object sender, _WMPOCXEvents_MediaErrorEvent e);

    public class WMPControls
    {
        private readonly AxWindowsMediaPlayer player;

        internal WMPControls(AxWindowsMediaPlayer player)
        {
            this.player = player;
        }

        public double currentPosition { get; set; }

        public void play()
        {
            player.SetState(WMPLib.WMPPlayState.wmppsPlaying);
        }

        public void pause()
        {
            player.SetState(WMPLib.WMPPlayState.wmppsPaused);
        }

        public void stop()
        {
            currentPosition = 0;
            player.SetState(WMPLib.WMPPlayState.wmppsStopped);
        }
    }

    public class WMPSettings
    {
        public bool mute { get; set; }

        public void setMode(string mode, bool value)
        {
        }
    }

    public class WMPPlaylist
    {
        public void clear()
        {
        }
    }

    public class WMPMedia : WMPLib.IWMPMedia3
    {
        public int imageSourceWidth { get; set; }
        public int imageSourceHeight { get; set; }
        public WMPLib.IWMPErrorItem Error { get; set; }
    }

    public class WMPErrorItem : WMPLib.IWMPErrorItem
    {
        public string errorDescription { get; set; }
    }

    public class AxWindowsMediaPlayer : Control
    {
        private string url;

        public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;
        public event _WMPOCXEvents_MediaErrorEventHandler MediaError;

        public AxWindowsMediaPlayer()
        {
            Ctlcontrols = new WMPControls(this);
            BackColor = Color.Black;
            ForeColor = Color.White;
        }

        public WMPControls Ctlcontrols { get; }
        public WMPSettings settings { get; } = new WMPSettings();
        public WMPPlaylist currentPlaylist { get; } = new WMPPlaylist();
        public WMPMedia currentMedia { get; private set; }
        public string uiMode { get; set; }
        public bool stretchToFit { get; set; }

        /// <summary>
        /// Opening a URL starts playing it, as the real control does; a missing file is a media
        /// error.
        /// </summary>
        public string URL
        {
            get { return url; }
            set
            {
                url = value;
                if (!string.IsNullOrEmpty(value) && !File.Exists(value) && !value.Contains("://"))
                {
                    currentMedia = new WMPMedia { Error = new WMPErrorItem { errorDescription = "file not found: " + value } };
                    Raise(() => MediaError?.Invoke(this, new _WMPOCXEvents_MediaErrorEvent(currentMedia)));
                    return;
                }
                currentMedia = new WMPMedia { imageSourceWidth = Math.Max(Width, 1), imageSourceHeight = Math.Max(Height, 1) };
                Ctlcontrols.currentPosition = 0;
                SetState(WMPLib.WMPPlayState.wmppsPlaying);
            }
        }

        internal void SetState(WMPLib.WMPPlayState state)
        {
            Invalidate();
            Raise(() => PlayStateChange?.Invoke(this, new _WMPOCXEvents_PlayStateChangeEvent((int)state)));
        }

        // Events come through the message loop, as from the ActiveX control, once there is a handle.
        private void Raise(Action raise)
        {
            if (IsHandleCreated && !IsDisposed)
                BeginInvoke(raise);
            else
                raise();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Path.GetFileName(url ?? ""), Font, ClientRectangle, ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }
    }
}
