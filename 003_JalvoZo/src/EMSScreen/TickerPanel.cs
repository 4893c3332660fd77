using System.Configuration;
using System.Windows.Forms;

namespace EMSScreen
{
    /// <summary>
    /// Holds a TickerControl for PlayItem (ControlTape) and ThreadForm. TickerControl ties to the
    /// WPF assembly (Marquee.TickerFlowDirection), so a method that names its members fails where
    /// WPF is missing (Mono); kept here as a Control, only the ticker's own calls fail there and
    /// every other media type plays.
    /// </summary>
    public class TickerPanel : UserControl
    {
        private Control Ticker;

        public void LoadConfiguration(Configuration config, string mediaRootFolder)
        {
            var ticker = new TickerControl();
            ticker.Dock = DockStyle.Fill;
            ticker.LoadConfiguration(config, mediaRootFolder);
            Controls.Add(ticker);
            Ticker = ticker;
        }

        public void Start()
        {
            if (Ticker != null)
                ((TickerControl)Ticker).Start();
        }

        public void Stop()
        {
            if (Ticker != null)
                ((TickerControl)Ticker).Stop();
        }
    }
}
