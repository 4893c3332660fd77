using System;
using System.Configuration;
using System.Windows.Forms;

namespace EMSScreen
{
    /// <summary>
    /// The window of a .ticker2 item: a borderless top-most form over the frame that shows a
    /// TickerControl (through TickerPanel). PlayItem runs it on its own thread (RunInNewThread) and
    /// ends that thread with ExitThread when the item stops; the handle goes with it, so the next
    /// play runs it again.
    /// </summary>
    public class ThreadForm : Form
    {
        private TickerPanel Ticker;

        public ThreadForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = true;
        }

        public void StartTicker(Configuration config, string mediaRootFolder)
        {
            Ticker = new TickerPanel();
            Ticker.Dock = DockStyle.Fill;
            Ticker.LoadConfiguration(config, mediaRootFolder);
            Controls.Add(Ticker);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (Ticker != null)
                Ticker.Start();
        }

        public void ExitThread()
        {
            if (!IsHandleCreated)
                return;
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(ExitThread));
                return;
            }
            if (Ticker != null)
                Ticker.Stop();
            Hide();
            DestroyHandle();
            Application.ExitThread();
        }
    }
}
