/*
 * Scrolls a queue of text strings and RSS feed entries across a Windows Forms control, each with
 * its own font, colour, blinking, direction and optional icon. LoadConfiguration fills OutputList
 * from appSettings keys. Those keys can come from a network config file named by NetworkPath,
 * which a FileSystemWatcher then watches for reloads. Start resets the clock and indexes, calls
 * LoadNext to turn the current Output into a drawable Style, and starts a timer whose ticks
 * repaint the control. The Paint handler works out positions from the time elapsed since
 * startTime, retires items that have scrolled off, and calls LoadNext, which moves OutputIndex and
 * RssIndex on through GetText.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Net;
using System.Drawing.Text;
using Sloppycode.net;
using System.ComponentModel;
using System.IO;
using EmsMarqueeLib;
using System.Configuration;
using System.Web;

namespace EMSScreen
{
    public class TickerControl : UserControl
    {
        /// <summary>
        /// Base folder for resolving BackImage in Start; when null or empty, Start uses the path
        /// from EMSConsts.GetMediaPath() instead.
        /// </summary>
        private String MediaRootFolder;

        public TickerControl()
        {
            // Speed is set before any configuration is loaded, so a bare control still scrolls.
            // The Paint handler moves items Speed pixels per 200 ms, so 100 gives 500 pixels per
            // second.
            Speed = 100;
            this.InitializeComponent();
        }

        /// <summary>
        /// Fetched when RssIndex is 0; later calls read entries from it until the feed is
        /// exhausted.
        /// </summary>
        RssFeed ActiveFeed;
        /// <summary>
        /// OutputIndex is the next OutputList entry to load and may run past the end, since
        /// LoadNext wraps it modulo the count. RssIndex is the next entry within ActiveFeed, and 0
        /// means the feed is fetched again.
        /// </summary>
        int RssIndex, OutputIndex;
        /// <summary>
        /// Time origin for scroll position and blink phase; moved forward as items retire so the
        /// remaining items keep their places.
        /// </summary>
        DateTime startTime;

        /// <summary>
        /// Path of a separate config file; when set, LoadConfiguration reads its settings from
        /// there and CheckWatcher watches that file.
        /// </summary>
        public String NetPath { get; set; }
        /// <summary>
        /// When false, one item is on stage at a time; when true, items follow one another with a
        /// gap.
        /// </summary>
        public bool ContinuousStream { get; set; }

        public int Speed { get; set; }
        public String BackImage { get; set; }
        public Color TextColor { get; set; }
        public int TextSize { get; set; }
        public String TextFont { get; set; }
        public bool Bold { get; set; }
        public bool Italics { get; set; }
        public bool Underline { get; set; }
        public bool Blinking { get; set; }
        public int BlinkSpeed { get; set; }
        public Marquee.TickerFlowDirection Direction { get; set; }
        public Image Icon { get; set; }

        public static String ConvertColor2String(Color clr)
        {
            // Writes R,G,B,A in the order ConvertString2Color reads them, so a colour survives a
            // round trip; opaque red becomes "255,0,0,255".
            return String.Format("{0},{1},{2},{3}", clr.R, clr.G, clr.B, clr.A);
        }

        /// <summary>
        /// Parses "R,G,B[,A]". A failed TryParse leaves that component at 0, so "x,0,0" is opaque
        /// black. Fewer than three parts, a null string, or a component above 255 makes Split,
        /// indexing or Color.FromArgb throw, and defaultValue is returned.
        /// </summary>
        public static Color ConvertString2Color(string str, Color defaultValue)
        {
            try
            {
                String[] val = str.Split(',');
                int r = 0, g = 0, b = 0, a = 0xff;
                int.TryParse(val[0], out r);
                int.TryParse(val[1], out g);
                int.TryParse(val[2], out b);

                // val[3] is read only when it exists; "255,0,0" gives a = 255, opaque red.
                if (val.Length <= 3 || !int.TryParse(val[3], out a))
                    a = 0xff;

                return Color.FromArgb(a, r, g, b);
            }
            catch
            {
                return defaultValue;
            }

        }

        /// <summary>
        /// A missing key and a non-integer value such as "abc" both yield defaultValue.
        /// </summary>
        public static int ReadInt(System.Configuration.Configuration cfg, string field, int defaultValue)
        {
            int val;
            if (cfg.AppSettings.Settings[field] != null &&
                int.TryParse(cfg.AppSettings.Settings[field].Value, out val))
            {
                return val;
            }

            return defaultValue;

        }


        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any case; anything else, such as "1", yields
        /// defaultValue.
        /// </summary>
        public static bool ReadBool(System.Configuration.Configuration cfg, string field, bool defaultValue)
        {
            bool val;
            if (cfg.AppSettings.Settings[field] != null &&
                bool.TryParse(cfg.AppSettings.Settings[field].Value, out val))
            {
                return val;
            }

            return defaultValue;
        }

        /// <summary>
        /// A present key is returned as is, even when empty; only a missing key yields
        /// defaultValue.
        /// </summary>
        public static string ReadStr(System.Configuration.Configuration cfg, string field, string defaultValue)
        {
            if (cfg.AppSettings.Settings[field] != null)
                return cfg.AppSettings.Settings[field].Value;

            return defaultValue;
        }

        public static T ReadEnum<T>(System.Configuration.Configuration cfg, string field, T defaultValue) where T : struct
        {
            T val = defaultValue;
            // Enum.TryParse writes default(T) into val on failure, so defaultValue is returned
            // explicitly. A numeric string also parses, even one that names no member.
            if (cfg.AppSettings.Settings[field] != null &&
                Enum.TryParse<T>(cfg.AppSettings.Settings[field].Value, out val))
            {
                return val;
            }

            return defaultValue;
        }

        public static Color ReadColor(System.Configuration.Configuration cfg, string field, Color defaultValue)
        {
            // A present but malformed value still falls back to defaultValue inside
            // ConvertString2Color.
            if (cfg.AppSettings.Settings[field] != null)
                return ConvertString2Color(cfg.AppSettings.Settings[field].Value, defaultValue);

            return defaultValue;
        }

        public bool HasConfig(System.Configuration.Configuration cfg, string field)
        {
            return (cfg.AppSettings.Settings[field] != null);
        }

        public void LoadConfiguration(System.Configuration.Configuration cfg, string mediaRootFolder)
        {
            this.LoadConfiguration(cfg, mediaRootFolder, false);
        }

        /// <summary>
        /// networkReload false allows one redirect to the file named by NetworkPath; true reads cfg
        /// directly.
        /// </summary>
        public void LoadConfiguration(System.Configuration.Configuration cfg, string mediaRootFolder, bool networkReload)
        {
            // NetPath is read from whichever config is being loaded. If the network file lacks
            // NetworkPath, NetPath becomes empty and CheckWatcher stops watching on the next tick.
            NetPath = ReadStr(cfg, "NetworkPath", "");

            // The recursive call passes networkReload true, so the network file cannot redirect
            // again. If opening or loading it throws, the error is logged and the local cfg is
            // used below.
            if (!networkReload && !String.IsNullOrEmpty(NetPath))
            {
                try
                {
                    System.Configuration.ExeConfigurationFileMap configFile = new ExeConfigurationFileMap();
                    configFile.ExeConfigFilename = NetPath;
                    System.Configuration.Configuration conf = ConfigurationManager.OpenMappedExeConfiguration(configFile, ConfigurationUserLevel.None);

                    LoadConfiguration(conf, mediaRootFolder, true);
                    return;
                }
                catch (Exception e)
                {
                    Logger.WriteLog("load", e);
                }
            }

            {
                // Control-wide values; each one also serves as the default for the matching
                // per-item key read below.
                Speed = ReadInt(cfg, "Speed", 100);
                BackColor = ReadColor(cfg, "BackColor", BackColor);
                BackImage = ReadStr(cfg, "BackImage", null);
                ContinuousStream = ReadBool(cfg, "ContinuousStream", false);

                MediaRootFolder = mediaRootFolder;
                TextSize = ReadInt(cfg, "TextSize", 20);
                TextFont = ReadStr(cfg, "TextFont", "Arial");
                TextColor = ReadColor(cfg, "TextColor", Color.Black);
                Bold = ReadBool(cfg, "Bold", false);
                Italics = ReadBool(cfg, "Italics", false);
                Underline = ReadBool(cfg, "Underline", false);
                BlinkSpeed = ReadInt(cfg, "BlinkSpeed", 5);
                Blinking = ReadBool(cfg, "Blinking", false);
                // An explicit Direction key wins. Otherwise the boolean LeftToRight key chooses
                // between LeftToRight and BottomUp, and BottomUp applies when both keys are
                // absent.
                if (HasConfig(cfg, "Direction"))
                {
                    Direction = ReadEnum(cfg, "Direction", Marquee.TickerFlowDirection.BottomUp);
                }
                else
                {
                    Direction = ReadBool(cfg, "LeftToRight", false) ? Marquee.TickerFlowDirection.LeftToRight : Marquee.TickerFlowDirection.BottomUp;
                }

                // Existing items and their icons are dropped, so a reload replaces the list rather
                // than appending to it.
                ClearOutput();

                int i, n;

                // Feeds are keyed Rss0 to Rss{RssCount-1}, and a missing index is skipped, so
                // RssCount=3 with only Rss0 and Rss2 set adds two feeds. Property keys add a
                // suffix to the item name, such as Rss0Bold.
                n = ReadInt(cfg, "RssCount", 0);
                for (i = 0; i < n; i++)
                {
                    string name = "Rss" + i;
                    if (HasConfig(cfg, name))
                    {
                        Output output = AddRss(cfg.AppSettings.Settings[name].Value);
                        output.Bold = ReadBool(cfg, name + "Bold", this.Bold);
                        output.Italics = ReadBool(cfg, name + "Italics", this.Italics);
                        output.Underline = ReadBool(cfg, name + "Underline", this.Underline);
                        output.TextFont = ReadStr(cfg, name + "TextFont", this.TextFont);
                        output.TextSize = ReadInt(cfg, name + "TextSize", this.TextSize);
                        output.TextColor = ReadColor(cfg, name + "TextColor", this.TextColor);
                        output.BlinkSpeed = ReadInt(cfg, name + "BlinkSpeed", this.BlinkSpeed);
                        output.Blinking = ReadBool(cfg, name + "Blinking", this.Blinking);

                        if (HasConfig(cfg, name + "Direction"))
                        {
                            output.Direction = ReadEnum(cfg, name + "Direction", Marquee.TickerFlowDirection.BottomUp);
                        }
                        else
                        {
                            output.Direction = ReadBool(cfg, name + "LeftToRight", false) ? Marquee.TickerFlowDirection.LeftToRight : Marquee.TickerFlowDirection.BottomUp;
                        }

                        // A base64 image; an empty value clears the icon, and undecodable data is
                        // logged by the IconData setter.
                        output.IconData = ReadStr(cfg, name + "Icon", "");

                        // Only RSS items read DecodeHTML, ShowTitle and ShowDescription; text
                        // items keep the field defaults.
                        output.DecodeHTML = ReadBool(cfg, name + "DecodeHTML", false);
                        output.ShowTitle = ReadBool(cfg, name + "ShowTitle", true);
                        output.ShowDescription = ReadBool(cfg, name + "ShowDescription", true);
                    }
                }

                // Text items are added after all feeds, so one pass over OutputList plays every
                // feed before any fixed text.
                n = ReadInt(cfg, "TextCount", 0);
                for (i = 0; i < n; i++)
                {
                    string name = "Text" + i;
                    if (HasConfig(cfg, name))
                    {
                        Output output = AddText(cfg.AppSettings.Settings[name].Value);
                        output.Bold = ReadBool(cfg, name + "Bold", this.Bold);
                        output.Italics = ReadBool(cfg, name + "Italics", this.Italics);
                        output.Underline = ReadBool(cfg, name + "Underline", this.Underline);
                        output.TextFont = ReadStr(cfg, name + "TextFont", this.TextFont);
                        output.TextSize = ReadInt(cfg, name + "TextSize", this.TextSize);
                        output.TextColor = ReadColor(cfg, name + "TextColor", this.TextColor);
                        output.BlinkSpeed = ReadInt(cfg, name + "BlinkSpeed", this.BlinkSpeed);
                        output.Blinking = ReadBool(cfg, name + "Blinking", this.Blinking);

                        if (HasConfig(cfg, name + "Direction"))
                        {
                            output.Direction = ReadEnum(cfg, name + "Direction", Marquee.TickerFlowDirection.BottomUp);
                        }
                        else
                        {
                            output.Direction = ReadBool(cfg, name + "LeftToRight", false) ? Marquee.TickerFlowDirection.LeftToRight : Marquee.TickerFlowDirection.BottomUp;
                        }

                        output.IconData = ReadStr(cfg, name + "Icon", "");
                    }
                }
            }
        }

        public enum OutputType
        {
            Text,
            Rss
        }
        /// <summary>
        /// One configured item: Value holds literal text for Text and the feed URL for Rss, plus
        /// formatting that a Style copies when the item is loaded.
        /// </summary>
        public class Output
        {
            public OutputType Type;
            public String Value;
            public bool DecodeHTML;
            public Color TextColor;
            public int TextSize;
            public String TextFont;
            public bool Bold, Italics, Underline;
            public bool Blinking;
            public int BlinkSpeed;

            /// <summary>
            /// Exposes Icon as a base64 PNG string, so an icon can be stored in a config value.
            /// </summary>
            public String IconData
            {
                get
                {
                    if (Icon == null)
                        return "";

                    using (MemoryStream ms = new MemoryStream())
                    {
                        Icon.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        return Convert.ToBase64String(ms.ToArray());
                    }
                }
                set
                {
                    // An empty value clears the current icon and disposes it.
                    if (String.IsNullOrEmpty(value))
                    {
                        Image oldIcon = Icon;
                        Icon = null;
                        if (oldIcon != null)
                            oldIcon.Dispose();
                    }
                    else
                    {
                        Image oldIcon = Icon;
                        try
                        {
                            // The decoded image is copied into a new Bitmap, so Icon does not
                            // depend on the stream closed here. The old icon is disposed only
                            // after the copy succeeds; on any failure the old icon stays.
                            using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(value)))
                            {
                                using (Image img = Image.FromStream(ms))
                                    Icon = new Bitmap(img);
                                if (oldIcon != null)
                                    oldIcon.Dispose();
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.WriteLog("pic", ex);
                        }
                    }
                }
            }
            public Image Icon;
            /// <summary>
            /// Both default to true, matching the defaults LoadConfiguration uses.
            /// </summary>
            public bool ShowTitle = true, ShowDescription = true;
            public Marquee.TickerFlowDirection Direction = Marquee.TickerFlowDirection.BottomUp;

            public Output(OutputType type, String value)
            {
                Type = type;
                Value = value;
            }

            /// <summary>
            /// IconData round-trips through PNG, so this item gets its own icon copy; disposing
            /// either icon leaves the other intact.
            /// </summary>
            public void CopyFormat(Output fromOutput)
            {
                TextColor = fromOutput.TextColor;
                TextSize = fromOutput.TextSize;
                TextFont = fromOutput.TextFont;
                Bold = fromOutput.Bold;
                Italics = fromOutput.Italics;
                Underline = fromOutput.Underline;
                Blinking = fromOutput.Blinking;
                BlinkSpeed = fromOutput.BlinkSpeed;
                Direction = fromOutput.Direction;
                IconData = fromOutput.IconData;
            }
        }

        /// <summary>
        /// Configured items in play order, indexed by OutputIndex in LoadNext.
        /// </summary>
        public List<Output> OutputList = new List<Output>();
        /// <summary>
        /// Items now on stage, oldest first; the Paint handler retires from the front and LoadNext
        /// appends at the back.
        /// </summary>
        List<Style> styles = new List<Style>();
        Style next = new Style();

        /// <summary>
        /// Drawing state for one showing of an item: the resolved font, brush, blink and direction
        /// settings, and the text chosen.
        /// </summary>
        private class Style : IDisposable
        {
            public Style()
            {
            }
            public Style(Output output)
            {
                // Field initializers have already built a default font and brush before this body
                // runs, so those are disposed before being replaced.
                activeFont.Dispose();
                FontStyle fs = FontStyle.Regular;
                if (output.Bold)
                {
                    fs |= FontStyle.Bold;
                }

                if (output.Italics)
                {
                    fs |= FontStyle.Italic;
                }

                if (output.Underline)
                {
                    fs |= FontStyle.Underline;
                }

                // The font size is in millimetres, so TextSize 20 asks for a 20 mm font.
                activeFont = new Font(output.TextFont, output.TextSize, fs, GraphicsUnit.Millimeter);

                // set color of text
                activeBrush.Dispose();
                activeBrush = new SolidBrush(output.TextColor);

                // set text blinking
                this.activeBlinking = output.Blinking;
                this.activeBlinkSpeed = output.BlinkSpeed;

                this.activeDirection = output.Direction;

                // The icon is shared with the Output, not copied; Dispose leaves it alone, and
                // ClearOutput disposes it through IconData.
                this.icon = output.Icon;
            }

            public bool activeBlinking;
            public int activeBlinkSpeed = 5;
            public Marquee.TickerFlowDirection activeDirection = Marquee.TickerFlowDirection.BottomUp;
            public Image icon;
            public Brush activeBrush = new SolidBrush(Color.Black);
            public Font activeFont = new Font("Arial", 30, FontStyle.Bold, GraphicsUnit.Millimeter);
            public String text = "";

            /// <summary>
            /// Releases only the font and brush this Style created.
            /// </summary>
            public void Dispose()
            {
                activeFont.Dispose();
                activeBrush.Dispose();
            }
        }

        public Output AddText(String text)
        {
            // The item is appended to the end of the play order and returned, so the caller can
            // set its formatting.
            Output output = new Output(OutputType.Text, text);
            OutputList.Add(output);
            return output;
        }

        public Output AddRss(String url)
        {
            Output output = new Output(OutputType.Rss, url);
            OutputList.Add(output);
            return output;
        }

        /// <summary>
        /// Styles are dropped because they share the icons that setting IconData to null disposes
        /// next.
        /// </summary>
        public void ClearOutput()
        {
            styles.Clear();
            foreach (var output in OutputList)
                output.IconData = null;
            OutputList.Clear();
        }

        /// <summary>
        /// Runs every 5 ms; Refresh repaints at once, so the Paint handler drives all scrolling.
        /// </summary>
        private void timerTick_Tick(object sender, EventArgs e)
        {
            CheckWatcher();
            this.Refresh();
        }

        /// <summary>
        /// Keeps the watcher in step with NetPath, which any reload may change. A bad path or
        /// missing folder makes setup throw; the watcher then stays disabled, so setup is retried
        /// on the next tick.
        /// </summary>
        private void CheckWatcher()
        {
            if (watcher.EnableRaisingEvents)
            {
                // check if NetworkPath has been removed.

                if (String.IsNullOrEmpty(this.NetPath))
                {
                    watcher.EnableRaisingEvents = false;
                }
            }
            else if (!String.IsNullOrEmpty(this.NetPath))
            {
                // check if NetworkPath has been activated.
                try
                {
                    watcher.Path = Path.GetDirectoryName(this.NetPath);
                    watcher.Filter = Path.GetFileName(this.NetPath);
                    watcher.EnableRaisingEvents = true;
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("Watcher", ex);
                }
            }
        }


        /// <summary>
        /// Disposes the item icons when the window handle goes away.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            ClearOutput();
            base.OnHandleDestroyed(e);
        }

        private void TickerControl_Load(object sender, EventArgs e)
        {
        }

        public void Start()
        {
            // BackImage is resolved against the media folder when set; the clock, both indexes and
            // the first item are then reset before the timer starts.
            if (this.BackImage != null)
            {
                if (String.IsNullOrEmpty(this.MediaRootFolder))
                {
                    // The media path and BackImage are joined by plain string concatenation, so no
                    // separator is inserted between them.
                    this.BackgroundImage = Image.FromFile(Path.GetFullPath(EMSConsts.GetMediaPath() + this.BackImage));
                }
                else
                {
                    // The combined path is stored back into BackImage.
                    this.BackgroundImage = Image.FromFile(this.BackImage = Path.Combine(this.MediaRootFolder, this.BackImage));
                }
            }

            this.startTime = DateTime.Now;
            this.OutputIndex = 0;
            // Resetting RssIndex to 0 makes the next RSS item fetch its feed again.
            this.RssIndex = 0;
            LoadNext();
            timerTick.Start();
        }

        public void Stop()
        {
            timerTick.Stop();
        }

        /// <summary>
        /// Builds a Style for the item at OutputIndex and appends it to the stage. An empty list
        /// only clears Text, so the Paint handler calls again on each repaint. With 3 items,
        /// OutputIndex 3 wraps to 0.
        /// </summary>
        private void LoadNext()
        {
            if (OutputList.Count == 0)
            {
                this.Text = "";
                return;
            }

            if (OutputIndex >= OutputList.Count)
            {
                OutputIndex = OutputIndex % OutputList.Count;
            }

            currentOutput = OutputList[OutputIndex];
            Style output = new Style(currentOutput);

            // GetText moves the indexes on, so the next call loads the following item or feed
            // entry.
            output.text = GetText(true);

            styles.Add(output);
        }

        /// <summary>
        /// The item LoadNext is loading; GetText reads its type, value and RSS options.
        /// </summary>
        Output currentOutput;

        /// <summary>
        /// A text item advances OutputIndex at once. An RSS item gives one entry per call: with 3
        /// entries RssIndex runs 0, 1, 2, then returns to 0 and OutputIndex moves on.
        /// </summary>
        private String GetText(bool moveNext)
        {
            switch (currentOutput.Type)
            {
                case OutputType.Text:
                    OutputIndex++;
                    return currentOutput.Value;
                case OutputType.Rss:

                    // The feed is fetched only at the start of a pass. Each title and description
                    // is HTML-decoded once, or blanked when its flag is off.
                    if (this.RssIndex == 0)
                    {
                        try
                        {
                            ActiveFeed = RssReader.GetFeed(currentOutput.Value);

                            for (int i = 0; i < ActiveFeed.Items.Count; i++)
                            {
                                RssItem item = ActiveFeed.Items[i];
                                item.Title = currentOutput.ShowTitle ? WebUtility.HtmlDecode(item.Title) : "";
                                item.Description = currentOutput.ShowDescription ? WebUtility.HtmlDecode(item.Description) : "";
                            }
                        }
                        catch (Exception e)
                        {
                            // A failed fetch returns an empty string without advancing
                            // OutputIndex, so the next load tries the same feed again.
                            Logger.WriteLog("ticker", (currentOutput.Value ?? ""));
                            Logger.WriteLog("rss", e);
                            return "";
                        }
                    }

                    // An empty feed is skipped by moving on to the next item.
                    if (ActiveFeed.Items.Count == 0)
                    {
                        this.OutputIndex++;
                        return "";
                    }

                    // Title and description are joined by a space, so with ShowTitle off the text
                    // starts with that space.
                    String result = ActiveFeed.Items[this.RssIndex].Title;
                    if (currentOutput.ShowDescription)
                    {
                        result += " " + ActiveFeed.Items[this.RssIndex].Description;
                    }
                    this.RssIndex++;

                    if (this.RssIndex >= ActiveFeed.Items.Count)
                    {
                        this.RssIndex = 0;
                        this.OutputIndex++;
                    }

                    // Decodes a second time on top of the decoding at fetch, so "&amp;amp;"
                    // becomes "&amp;" there and "&" here.
                    if (currentOutput.DecodeHTML)
                    {
                        result = System.Web.HttpUtility.HtmlDecode(result);
                    }
                    return result;

                default:
                    return "";
            }

        }

        private void TickerControl_SizeChanged(object sender, EventArgs e)
        {
            // Positions depend on Width, so a resize while running restarts the scroll from zero.
            if (this.timerTick.Enabled)
            {
                this.timerTick.Stop();
                this.Start();
            }
        }

        private void TickerControl_Paint(object sender, PaintEventArgs e)
        {
            DateTime now = DateTime.Now;
            int xpos;

            // Position comes from elapsed time rather than frame count, so a slow repaint does not
            // slow the scroll. At Speed 100 after 1000 ms, xpos = 1000*100/200 = 500.
            xpos = (int)(((TimeSpan)(now - startTime)).TotalMilliseconds * Speed / 200.0);


            // clean up any old texts running off stage
            while (styles.Count > 0)
            {
                Style output = styles[0];
                e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
                SizeF sz = e.Graphics.MeasureString(output.text, output.activeFont);
                if (output.icon != null)
                {
                    if (output.icon.Height > this.Height)
                    {
                        // An icon taller than the control is scaled to the control's height; a
                        // 200x100 icon in a 50-pixel control adds 200*50/100 = 100 pixels.
                        sz.Width += output.icon.Width * this.Height / output.icon.Height;
                    }
                    else
                    {
                        sz.Width += output.icon.Width;
                    }
                }
                // The front item stays until it has travelled the control's width plus its own
                // width, which takes its trailing edge past the far side.
                if (xpos <= (int)(this.Width + sz.Width))
                {
                    break;
                }

                // Single-item mode: the stage is cleared, the clock restarted and the next item
                // loaded, so each item enters from the edge alone.
                if (!ContinuousStream)
                {
                    foreach (Style o in styles)
                    {
                        o.Dispose();
                    }
                    styles.Clear();

                    xpos = xpos % ((int)(this.Width + sz.Width));
                    startTime = now;
                    LoadNext();
                    break;
                }
                else
                {
                    // when in a continuous stream, the new text should wait half a screen before appearing.
                    int margin = this.Speed;
                    if (margin > this.Width / 2)
                    {
                        margin = this.Width / 2;
                    }

                    // startTime moves forward by the time the retired item took to cover its width
                    // plus margin, so the others keep their places. Width 300, margin 100 and
                    // Speed 100 give 400*200/100 = 800 ms, the time xpos takes to grow by 400.
                    xpos -= (int)sz.Width + margin;

                    output.Dispose();
                    styles.RemoveAt(0);

                    startTime = startTime.AddMilliseconds((sz.Width + margin) * 200 / Speed);

                    // If the stage empties with distance still to cover, the next item is loaded
                    // at once.
                    if (styles.Count == 0 && xpos > 0)
                        LoadNext();
                }
            }

            // draw texts on stage
            int j = 0;
            // Items are drawn front to back; xpos drops by each item's extent, giving the next
            // item's position.
            while (j < styles.Count)
            {
                Style output = styles[j];
                e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
                SizeF sz = e.Graphics.MeasureString(output.text, output.activeFont);
                // Icons are drawn only for BottomUp items, just ahead of the text; xpos drops by
                // the icon width so the text follows the icon.
                if (output.icon != null && output.activeDirection == Marquee.TickerFlowDirection.BottomUp)
                {
                    if (output.icon.Height > this.Height)
                    {
                        e.Graphics.DrawImage(output.icon, new Rectangle(this.Width - xpos, 0, output.icon.Width * this.Height / output.icon.Height, this.Height), new Rectangle(0, 0, output.icon.Width, output.icon.Height), GraphicsUnit.Pixel);
                        xpos -= output.icon.Width * this.Height / output.icon.Height;
                    }
                    else
                    {
                        e.Graphics.DrawImage(output.icon, this.Width - xpos, (this.Height - output.icon.Height) / 2);
                        xpos -= output.icon.Width;
                    }
                }

                // Blink phase counts from startTime. With BlinkSpeed 5, blinkPos = ms/1000, so the
                // text shows for one second and hides for the next.
                int blinkPos = (int)(((TimeSpan)(now - startTime)).TotalMilliseconds * output.activeBlinkSpeed / 5000.0);

                if (!output.activeBlinking || (blinkPos % 2) == 0)
                {
                    // LeftToRight items enter from the left with their trailing edge at xpos;
                    // other items enter from the right at Width - xpos. Text is centred vertically
                    // on whole pixels.
                    if (output.activeDirection == Marquee.TickerFlowDirection.LeftToRight)
                    {
                        e.Graphics.DrawString(output.text, output.activeFont, output.activeBrush, xpos - sz.Width, (float)(int)((this.Height - sz.Height) / 2f));
                    }
                    else
                    {
                        e.Graphics.DrawString(output.text, output.activeFont, output.activeBrush, this.Width - xpos, (float)(int)((this.Height - sz.Height) / 2f));
                    }
                }

                if (ContinuousStream)
                {
                    // The next item trails by this one's width plus Speed pixels. Once the last
                    // item has fully entered, another is loaded; it joins styles during this loop
                    // and is drawn in the same frame.
                    xpos -= ((int)(sz.Width)) + this.Speed;

                    if (j == styles.Count - 1 && xpos > 0)
                        LoadNext();
                }
                else
                {
                    // Single-item mode draws only the front item.
                    break;
                }
                j++;
            }

            // Refills an empty stage, for example after an empty list left nothing to draw.
            if (styles.Count == 0)
                LoadNext();
        }

        private void watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Runs on the UI thread because SynchronizingObject is the control. Nothing reloads
            // unless NetPath exists, so a deletion has no effect. The file is loaded with
            // networkReload true, so it cannot redirect again.
            if (!String.IsNullOrEmpty(NetPath) && File.Exists(NetPath))
            {
                try
                {
                    System.Configuration.ExeConfigurationFileMap configFile = new ExeConfigurationFileMap();
                    configFile.ExeConfigFilename = e.FullPath;
                    System.Configuration.Configuration conf = ConfigurationManager.OpenMappedExeConfiguration(configFile, ConfigurationUserLevel.None);

                    LoadConfiguration(conf, MediaRootFolder, true);
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("load", ex);
                }
            }
        }

        /// <summary>
        /// Owns the timer, so disposing it also stops and releases the timer.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Timer timerTick;
        private System.IO.FileSystemWatcher watcher;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up a 5 ms timer and a watcher raising Changed, Created and Deleted on the control's
        /// thread. Double buffering is turned on and the Load, SizeChanged and Paint handlers are
        /// wired.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timerTick = new System.Windows.Forms.Timer(this.components);
            this.watcher = new System.IO.FileSystemWatcher();
            ((System.ComponentModel.ISupportInitialize)(this.watcher)).BeginInit();
            this.SuspendLayout();
            // 
            // timerTick
            // 
            this.timerTick.Interval = 5;
            this.timerTick.Tick += new System.EventHandler(this.timerTick_Tick);
            // 
            // watcher
            // 
            this.watcher.SynchronizingObject = this;
            this.watcher.Changed += new System.IO.FileSystemEventHandler(this.watcher_Changed);
            this.watcher.Created += new System.IO.FileSystemEventHandler(this.watcher_Changed);
            this.watcher.Deleted += new System.IO.FileSystemEventHandler(this.watcher_Changed);
            // 
            // TickerControl
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.DoubleBuffered = true;
            this.Name = "TickerControl";
            this.Load += new System.EventHandler(this.TickerControl_Load);
            this.SizeChanged += new System.EventHandler(this.TickerControl_SizeChanged);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.TickerControl_Paint);
            ((System.ComponentModel.ISupportInitialize)(this.watcher)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
