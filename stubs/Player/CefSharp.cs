// Stand-in for CefSharp (the Chromium browser control), which needs Windows binaries not available
// here. The control shows the address it was given and reports the main frame loaded, so the
// player's web-page items get ready and play; no page is rendered and no script runs.
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharp
{
    public enum LogSeverity
    {
        Verbose = 1
    }

    public class CefSettingsBase
    {
        public LogSeverity LogSeverity { get; set; }
        public string CachePath { get; set; }
        public bool IgnoreCertificateErrors { get; set; }
    }

    public static class Cef
    {
        public static bool Initialize(CefSettingsBase settings)
        {
            return true;
        }

        public static void Shutdown()
        {
        }
    }

    public class BindingOptions
    {
        public static BindingOptions DefaultBinder { get; } = new BindingOptions();
    }

    public class JavascriptBindingSettings
    {
        public bool LegacyBindingEnabled { get; set; }
    }

    public class JavascriptObjectRepository
    {
        public JavascriptBindingSettings Settings { get; } = new JavascriptBindingSettings();

        public void Register(string name, object objectToBind, bool isAsync, BindingOptions options)
        {
        }
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    public interface IFrame
    {
        bool IsMain { get; }
        string Url { get; }
        Task<JavascriptResponse> EvaluateScriptAsync(string script);
    }

    public interface IBrowserHost
    {
        void SetAudioMuted(bool mute);
    }

    public interface IBrowser
    {
        IFrame MainFrame { get; }
        IBrowserHost GetHost();
    }

    public class FrameLoadStartEventArgs : EventArgs
    {
        public FrameLoadStartEventArgs(IFrame frame) { Frame = frame; Url = frame.Url; }
        public IFrame Frame { get; }
        public string Url { get; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(IFrame frame) { Frame = frame; }
        public IFrame Frame { get; }
    }
}

namespace CefSharp.Web
{
    public class HtmlString
    {
        public string Html { get; }
        public string FileName { get; }

        public HtmlString(string html, string fileName = null)
        {
            Html = html;
            FileName = fileName;
        }

        public static HtmlString FromFile(string fileName)
        {
            return new HtmlString(File.ReadAllText(fileName), fileName);
        }
    }
}

namespace CefSharp.WinForms
{
    public class CefSettings : CefSettingsBase
    {
    }

    /// <summary>
    /// Shows the address it was given; raises FrameLoadStart/FrameLoadEnd for its main frame
    /// shortly after it is created.
    /// </summary>
    public class ChromiumWebBrowser : Control, IBrowser, IFrame, IBrowserHost
    {
        public string Address { get; }
        public JavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();

        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;
        private EventHandler<FrameLoadEndEventArgs> frameLoadEnd;
        private bool loadScheduled;

        /// <summary>
        /// The first handler added starts the "load": start and end are raised on a worker thread.
        /// </summary>
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd
        {
            add
            {
                frameLoadEnd += value;
                if (loadScheduled) return;
                loadScheduled = true;
                Task.Run(async () =>
                {
                    await Task.Delay(50);
                    FrameLoadStart?.Invoke(this, new FrameLoadStartEventArgs(this));
                    frameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(this));
                });
            }
            remove { frameLoadEnd -= value; }
        }

        public ChromiumWebBrowser(string address)
        {
            Address = address;
            BackColor = Color.White;
            ForeColor = Color.Black;
        }

        public ChromiumWebBrowser(CefSharp.Web.HtmlString html)
            : this(html.FileName ?? "about:blank")
        {
        }

        public IBrowser GetBrowser()
        {
            return this;
        }

        IFrame IBrowser.MainFrame
        {
            get { return this; }
        }

        IBrowserHost IBrowser.GetHost()
        {
            return this;
        }

        bool IFrame.IsMain
        {
            get { return true; }
        }

        string IFrame.Url
        {
            get { return Address; }
        }

        Task<JavascriptResponse> IFrame.EvaluateScriptAsync(string script)
        {
            return Task.FromResult(new JavascriptResponse { Success = false, Message = "no script engine in the stand-in" });
        }

        void IBrowserHost.SetAudioMuted(bool mute)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Address ?? "", Font, ClientRectangle, ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }
    }
}
