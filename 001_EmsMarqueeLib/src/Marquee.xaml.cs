/*
 * Runs a ticker window that scrolls text, icon images and RSS items across a canvas, or reveals
 * text in place with a typing effect. LoadConfiguration reads app settings into a list of Output
 * entries; the settings may instead come from a network file, which a FileSystemWatcher then
 * tracks. Start calls Refresh, which uses Construct and ConstructTextBlock to build animated
 * blocks for entry after entry until enough content is queued. Each text animation sets
 * IsCompleted and calls Refresh when it ends, so Refresh both removes finished blocks and tops up
 * the queue. StartIndex and EndIndex bound the entries on screen and wrap modulo the list length,
 * and a null in an entry's TextControls marks where that entry ends.
 */
namespace EmsMarqueeLib
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;

    public partial class Marquee : Window
    {
                /// <summary>
                /// One configured ticker entry: the string it shows or passes to the feed reader in
                /// Value, its formatting, and the controls built for it so far. TextControls holds
                /// its blocks in screen order, each batch followed by a null that marks the end of
                /// the entry. Refresh drops blocks from the front as their animations complete, and
                /// advances StartIndex when it reaches that null.
                /// </summary>
                public class Output
        {
            /// <summary>
            /// Only type and value are set here. The formatting fields keep their defaults (size 0,
            /// the default color, and LeftToRight because it is the first enum member) until
            /// LoadConfiguration or CopyFormat fills them.
            /// </summary>
            public Output(OutputType type, string value)
            {
                this.Type = type;
                this.Value = value;
            }
            public OutputType Type;
            public string Value;
            public bool DecodeHTML;
            public bool ShowTitle;
            public bool ShowDescription;
            public System.Windows.Media.Color TextColor;
            public int TextSize;
            public string TextFont;
            public bool Bold;
            public bool Italics;
            public bool Underline;
            public bool Blinking;
            public int BlinkSpeed;           
            public TickerFlowDirection Direction;
            public BitmapImage Icon;
            /// <summary>
            /// Base64 text form of Icon, which lets the icon be read from and written to
            /// configuration strings. The getter encodes the current image as JPEG again on every
            /// read, and it returns an empty string when there is no icon.
            /// </summary>
            public string IconData
            {
                get
                {
                    if (Icon == null) return "";
                    JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(Icon));
                    using (MemoryStream ms = new MemoryStream())
                    {
                        encoder.Save(ms);
                        return Convert.ToBase64String(ms.ToArray());
                    }
                }
                set
                {
                    // A null or empty value clears the icon. ClearOutput uses this to drop icons,
                    // and Construct tests the string to decide whether an image is shown.
                    if (string.IsNullOrEmpty(value))
                    {
                        Icon = null;
                        return;
                    }
                    // Bad base64 or image data that cannot be decoded is swallowed, and Icon keeps
                    // its previous value instead of being cleared.
                    try
                    {
                        using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(value)))
                        {
                            BitmapImage tmp = new BitmapImage();
                            tmp.BeginInit();
                            // OnLoad makes the decoder read the whole stream during EndInit, which
                            // is what allows the MemoryStream to be disposed when the using block
                            // ends.
                            tmp.CacheOption = BitmapCacheOption.OnLoad;
                            tmp.StreamSource = ms;
                            tmp.EndInit();
                            Icon = tmp;
                        }
                    }
                    catch (Exception) { }
                }
            }
            public Sloppycode.net.RssFeed Feed;
            /// <summary>
            /// Icon images live in ImageControls and are only built for scrolling Text entries;
            /// Refresh removes them from the front once they are fully off the canvas.
            /// </summary>
            public List<EnhancedTextBlock> TextControls = new List<EnhancedTextBlock>();
            public List<Image> ImageControls = new List<Image>();
            /// <summary>
            /// Copies every formatting field and the icon from another entry, and leaves Type,
            /// Value, the feed flags and the control lists as they are. The icon goes through
            /// IconData, so it is encoded to JPEG and decoded again rather than shared.
            /// </summary>
            public void CopyFormat(Output fromOutput)
            {
                this.TextColor = fromOutput.TextColor;
                this.TextSize = fromOutput.TextSize;
                this.TextFont = fromOutput.TextFont;
                this.Bold = fromOutput.Bold;
                this.Italics = fromOutput.Italics;
                this.Underline = fromOutput.Underline;
                this.Blinking = fromOutput.Blinking;
                this.BlinkSpeed = fromOutput.BlinkSpeed;
                this.Direction = fromOutput.Direction;
                this.IconData = fromOutput.IconData;
            }
            /// <summary>
            /// Fetches the feed named by Value on a thread-pool thread, then resumes on the
            /// awaiting context to rewrite each item. Titles and descriptions are HTML-decoded when
            /// shown and set to empty when hidden. Any failure, including a fetch error or a null
            /// feed, is swallowed; Feed then keeps whatever it held before, which is null on the
            /// first load.
            /// </summary>
            public async Task LoadRss()
            {
                try
                {
                    await Task.Run(() => { Feed = Sloppycode.net.RssReader.GetFeed(Value); });
                    for (int i = 0; i < Feed.Items.Count; ++i)
                    {
                        var i1 = Feed.Items[i];
                        i1.Title = ShowTitle ? WebUtility.HtmlDecode(i1.Title) : "";
                        i1.Description = ShowDescription ? WebUtility.HtmlDecode(i1.Description) : "";
                    }
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// Text entries show Value as one block, and Rss entries build one block per feed item.
        /// Aggregate entries are created only by LoadConfiguration, to hold blocks left over from
        /// the previous list.
        /// </summary>
        public enum OutputType
        {
            Text,
            Rss,
            Aggregate
        }
        /// <summary>
        /// The four scrolling values animate Canvas.Left or Canvas.Top. The three Type values keep
        /// the block in place and reveal text by animating ExpandableWidth; they differ only in
        /// text alignment.
        /// </summary>
        public enum TickerFlowDirection
        {
            LeftToRight,
            TopDown,
            RightToLeft,
            BottomUp,
            TypeFromCenter, 
            TypeFromLeft,
            TypeFromRight
        }
        /// <summary>
        /// IsCompleted is set by the Completed handler attached in ConstructTextBlock, and Refresh
        /// checks it to decide when a text block can leave the canvas. Image animations also use
        /// this type but never get that handler.
        /// </summary>
        public class EnhancedDoubleAnimation : DoubleAnimation
        {
            public bool IsCompleted;
        }

                /// <summary>
                /// Text block that shows a growing start (or end, when right aligned) of
                /// OriginalText to give a typing effect. Animating ExpandableWidth drives the
                /// visible text, and CanvasWidth precomputes where the text must restart so that
                /// the visible part fits the canvas. Setup order matters: fonts and OriginalText
                /// first, then CanvasWidth, then ExpandableWidth, as ConstructTextBlock does it.
                /// </summary>
                public class EnhancedTextBlock : TextBlock
        {
            public static int InstanceNo;
            /// <summary>
            /// The default is 0.0. Every change calls OnExpandableWidthChanged, which rewrites Text
            /// from OriginalText.
            /// </summary>
            public static readonly DependencyProperty ExpandableWidthProperty = DependencyProperty.Register("ExpandableWidth", typeof(double), typeof(EnhancedTextBlock), new PropertyMetadata(0.0, OnExpandableWidthChanged));
            private double _canvasWidth;            
            /// <summary>
            /// Ascending start indexes of the sections of OriginalText that fit within CanvasWidth.
            /// The CanvasWidth setter builds the list, and it always ends with the text length.
            /// </summary>
            private System.Collections.Generic.List<int> splitIndex;

            /// <summary>
            /// Width at or above which the text is blanked. ConstructTextBlock sets it to the
            /// arranged width plus the gap that follows the block, and the ExpandableWidth
            /// animation runs up to it.
            /// </summary>
            public double WidthLimit;
            /// <summary>
            /// ExpandableWidth is scaled against this width when it is turned into a character
            /// count.
            /// </summary>
            public double OriginalActualWidth;
            public string OriginalText;

            /// <summary>
            /// Setting this measures OriginalText word by word with a throwaway block that copies
            /// this block's font settings. A new section starts at a word whenever the current
            /// section, including that word and its trailing space, would be wider than the value.
            /// Example: if only seven characters fit, "aaa bbb " overflows in "aaa bbb ccc", so a
            /// section starts at index 4 and the list becomes [4, 11].
            /// </summary>
            public double CanvasWidth
            {
                get { return this._canvasWidth; }
                set
                {
                    this._canvasWidth = value;
                    this.splitIndex = new System.Collections.Generic.List<int>();
                    TextBlock tmpTextBlock = new TextBlock
                    {
                        FontStyle = this.FontStyle,
                        FontWeight = this.FontWeight,
                        FontSize = this.FontSize,
                        FontFamily = this.FontFamily
                    };
                    // p is where the current section starts; sp is the first character of the word
                    // being tested.
                    int p = 0;
                    for (int i = 0; i < this.OriginalText.Length; ++i)
                    {
                        int sp = i;
                        while (i < this.OriginalText.Length && this.OriginalText[i] != ' ') ++i;
                        // The final word has no space after it, so the scan stops there and that
                        // word is never measured; it simply stays in the last section.
                        if(i >= this.OriginalText.Length) break;
                        tmpTextBlock.Text = this.OriginalText.Substring(p, i + 1 - p);
                        tmpTextBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                        if(tmpTextBlock.DesiredSize.Width > value)
                        {
                            this.splitIndex.Add(sp);
                            p = sp;
                        }
                    }
                    // The closing length entry gives both branches of OnExpandableWidthChanged an
                    // end for the last section.
                    this.splitIndex.Add(this.OriginalText.Length);
                }
            }
            /// <summary>
            /// ConstructTextBlock animates this from minus the block's offset up to WidthLimit.
            /// Negative values mean the typing has not started yet.
            /// </summary>
            public double ExpandableWidth
            {
                get { return (double)this.GetValue(ExpandableWidthProperty); }
                set { this.SetValue(ExpandableWidthProperty, value); }
            }
            /// <summary>
            /// Static callback required by the dependency property registration; it forwards to the
            /// instance handler.
            /// </summary>
            private static void OnExpandableWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                (d as EnhancedTextBlock).OnExpandableWidthChanged(e);
            }
            /// <summary>
            /// Turns the animated width into a character count in proportion to OriginalActualWidth
            /// and shows only the section of text that count has reached. Example: with 40
            /// characters, OriginalActualWidth 800 and width 400, 20 characters are in play. From
            /// width 800 up to WidthLimit the count is capped at 40, so the finished text stays
            /// visible for the length of the gap.
            /// </summary>
            private void OnExpandableWidthChanged(DependencyPropertyChangedEventArgs e)
            {
                double width = (double)e.NewValue;
                // Below zero the block is still waiting for its turn, and at WidthLimit it has
                // finished; in both cases nothing is shown.
                if(width < 0 || width >= this.WidthLimit)
                {                                        
                    this.SetValue(TextProperty, ""); // hide block if all rolled
                    return;
                }
                // Right-aligned text grows from its end. The last charCount characters are taken,
                // then cut at the first section boundary after their start, so only one section is
                // shown at a time. With [4, 11] on "aaa bbb ccc" and charCount 9, the start is 2
                // and the text shown is "a ".
                if(this.TextAlignment == TextAlignment.Right)
                {
                    int charCount = (int)(this.OriginalText.Length * width / this.OriginalActualWidth);
                    if(charCount > this.OriginalText.Length) charCount = this.OriginalText.Length;
                    string toWrite = this.OriginalText.Substring(this.OriginalText.Length - charCount);
                    foreach(int i in this.splitIndex)
                    {
                        if(i - (this.OriginalText.Length - charCount) >= 0)
                            toWrite = this.OriginalText.Substring(this.OriginalText.Length - charCount, i - (this.OriginalText.Length - charCount));
                        // A boundary equal to the start does not end the search, so the text is
                        // cut at the next boundary instead.
                        if(this.OriginalText.Length - charCount < i) break;
                    }
                    this.SetValue(TextProperty, toWrite);
                }
                else
                {
                    // Left and centre alignment grow from the beginning, and the visible text
                    // starts at the last section boundary below charCount. With [4, 11] on "aaa
                    // bbb ccc" and charCount 9, the text shown is "bbb c".
                    int charCount = (int)(this.OriginalText.Length * width / this.OriginalActualWidth);
                    if(charCount > this.OriginalText.Length) charCount = this.OriginalText.Length;                                        
                    string toWrite = this.OriginalText.Substring(0, charCount);
                    foreach(int i in this.splitIndex)
                    {
                        // The boundaries are ascending, so the first one at or beyond charCount
                        // ends the search.
                        if(charCount <= i) break;
                        toWrite = this.OriginalText.Substring(i, charCount - i);
                    }
                    this.SetValue(TextProperty, toWrite);
                }
            }
        }

        // ReSharper disable once InconsistentNaming
        public enum GetWindowLongFields
        {            
            /// <summary>
            /// Index that makes GetWindowLong and SetWindowLong read or write the extended window
            /// style.
            /// </summary>
            GWL_EXSTYLE = (-20)
        }

        // ReSharper disable once InconsistentNaming
        [Flags]
        public enum ExtendedWindowStyles
        {
            /// <summary>
            /// Extended style for a tool window, which Windows keeps off the taskbar and out of the
            /// Alt+Tab list.
            /// </summary>
            WS_EX_TOOLWINDOW = 0x00000080,
        }
        
        /// <summary>
        /// Reads a window value. Marquee_Loaded casts the result to int and uses only those bits.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// 64-bit entry point; the SetWindowLong wrapper picks it when pointers are 8 bytes.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", SetLastError = true)]
        private static extern IntPtr IntSetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        /// <summary>
        /// 32-bit entry point, used when pointers are 4 bytes, since 32-bit user32 does not export
        /// SetWindowLongPtr.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetWindowLong", SetLastError = true)]
        private static extern int IntSetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        // ReSharper disable once InconsistentNaming
        // ReSharper disable once IdentifierTypo
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "SetLastError")]
        public static extern void SetLastError(int dwErrorCode);

        /// <summary>
        /// Once Start runs, this timer calls CheckWatcher every 5 ms; it does no animation work.
        /// </summary>
        private DispatcherTimer dispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Watches the NetPath file. CheckWatcher points it at that file and enables it, and its
        /// Changed event reloads the configuration.
        /// </summary>
        private FileSystemWatcher watcher = new FileSystemWatcher();
        /// <summary>
        /// True until the first successful ReloadConfig. While it is true, ReloadConfig neither
        /// stops nor restarts the ticker, and LoadConfiguration may still set AllowsTransparency.
        /// </summary>
        private bool FirstTime = true;
        /// <summary>
        /// Animation pool: ConstructTextBlock takes animations from DeadAnims into ActiveAnims, and
        /// Refresh removes completed ones from ActiveAnims.
        /// </summary>
        private List<EnhancedDoubleAnimation> DeadAnims = new List<EnhancedDoubleAnimation>();
        private List<EnhancedDoubleAnimation> ActiveAnims = new List<EnhancedDoubleAnimation>();
        /// <summary>
        /// Text block pool, used the same way as the animation pool. Stop removes every block in
        /// both lists from the canvas.
        /// </summary>
        private List<EnhancedTextBlock> DeadBlocks = new List<EnhancedTextBlock>();
        private List<EnhancedTextBlock> ActiveBlocks = new List<EnhancedTextBlock>();
        /// <summary>
        /// Font families are cached by name, so blocks that use the same font name share one
        /// FontFamily instance.
        /// </summary>
        private Dictionary<string, System.Windows.Media.FontFamily> Fonts = new Dictionary<string, System.Windows.Media.FontFamily>();
        private string MediaRootFolder;
        /// <summary>
        /// Shared brushes for non-blinking text, one per color. Blinking text gets its own brush
        /// because its opacity is animated.
        /// </summary>
        private Dictionary<System.Windows.Media.Color, Brush> Brushes = new Dictionary<System.Windows.Media.Color, Brush>();
        /// <summary>
        /// Configured entries in display order. Indexes into the list are always taken modulo its
        /// count, so the ticker cycles through it.
        /// </summary>
        private List<Output> OutputList = new List<Output>();
        /// <summary>
        /// Index of the first entry that still has controls on screen. Both indexes grow without
        /// bound and are reduced together at the end of Refresh.
        /// </summary>
        private int StartIndex;
        /// <summary>
        /// Index of the last entry built. Start sets it one below StartIndex to mean that nothing
        /// has been built yet.
        /// </summary>
        private int EndIndex;

        /// <summary>
        /// These are the handlers that Start attaches again and Stop detaches. Loaded runs Start
        /// once the window exists.
        /// </summary>
        public Marquee()
        {
            InitializeComponent();
            this.Loaded += Marquee_Loaded;
            this.Closed += Marquee_Closed;
            this.SizeChanged += Marquee_SizeChanged;
        }
        /// <summary>
        /// The window handle exists by the time Loaded fires, so the extended style can be changed
        /// here. It is read, the tool-window bit is ORed in and written back, and only then does
        /// the ticker start.
        /// </summary>
        void Marquee_Loaded(object sender, RoutedEventArgs e)
        {
            var interopHelper = new System.Windows.Interop.WindowInteropHelper(this);
            int exStyle = (int)Marquee.GetWindowLong(interopHelper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE);
            exStyle |= (int)ExtendedWindowStyles.WS_EX_TOOLWINDOW;
            SetWindowLong(interopHelper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE, (IntPtr)exStyle);
            Start();
        }
        /// <summary>
        /// Closing stops the timer, watcher and animations, then drops the entry list and its
        /// images.
        /// </summary>
        private void Marquee_Closed(object sender, EventArgs e)
        {
            this.Stop();
            this.ClearOutput();
        }
        /// <summary>
        /// Keeps the drawing canvas the same size as the window, because every position and
        /// duration is computed from the canvas's actual size.
        /// </summary>
        private void Marquee_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CanvasMain.Width = this.Width;
            CanvasMain.Height = this.Height;
        }
        /// <summary>
        /// Reference width used to scale text: ConstructTextBlock multiplies TextSize by the canvas
        /// width divided by this value. Zero turns the scaling off.
        /// </summary>
        public int PlaylistWidth
        {
            get;
            set;
        }
        /// <summary>
        /// Reference height used with PlaylistWidth; zero turns it off.
        /// </summary>
        public int PlaylistHeight
        {
            get;
            set;
        }
        /// <summary>
        /// Resets the window of entries to empty (EndIndex -1 below StartIndex 0), so the fill loop
        /// in Refresh builds from entry 0. Closed and SizeChanged are removed before being added,
        /// so they stay single even though the constructor already attached them. The watcher and
        /// timer handlers are only added, so Stop has to run between two calls of Start.
        /// </summary>
        public void Start()
        {
            // A background image replaces the solid color brush that LoadConfiguration set.
            // BackImage is combined with MediaRootFolder to form the path.
            if (this.BackImage != null)
            {
                this.Background = new ImageBrush(new BitmapImage(new Uri(Path.Combine(this.MediaRootFolder, this.BackImage))));
            }
            this.StartIndex = 0;
            this.EndIndex = -1;
            // Refresh runs before the timer starts and builds the first blocks from the configured
            // entries.
            this.Refresh();            
            this.watcher.Changed += Watcher_Changed;
            this.dispatcherTimer.Tick += dispatcherTimer_Tick;
            this.Closed -= Marquee_Closed;
            this.Closed += Marquee_Closed;
            this.SizeChanged -= Marquee_SizeChanged;
            this.SizeChanged += Marquee_SizeChanged;
            // 5 ms interval; this TimeSpan constructor takes days, hours, minutes, seconds and
            // milliseconds.
            this.dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 5);
            this.dispatcherTimer.Start();
        }
        /// <summary>
        /// Clears the animation and block pools and detaches every handler, including the window
        /// events, so a following Start subscribes each of them once. Loaded is not reattached
        /// by Start.
        /// </summary>
        public void Stop()
        {
            this.DeadAnims.Clear();
            this.ActiveAnims.Clear();
            // Passing null to BeginAnimation removes the Left animation, so the block no longer
            // holds an animated position when it leaves the canvas.
            foreach (TextBlock tb in this.ActiveBlocks)            
            {
                tb.BeginAnimation(Canvas.LeftProperty, null);
                this.CanvasMain.Children.Remove(tb);
            }
            this.ActiveBlocks.Clear();
            foreach (TextBlock tb in this.DeadBlocks)
            {
                tb.BeginAnimation(Canvas.LeftProperty, null);
                this.CanvasMain.Children.Remove(tb);
            }
            this.DeadBlocks.Clear();
            
            this.dispatcherTimer.Stop();
            this.dispatcherTimer.Tick -= dispatcherTimer_Tick;
            this.watcher.EnableRaisingEvents = false;
            this.watcher.Changed -= Watcher_Changed;
            this.Loaded -= Marquee_Loaded;
            this.Closed -= Marquee_Closed;
            this.SizeChanged -= Marquee_SizeChanged;
        }
        /// <summary>
        /// Path of a configuration file that replaces the local settings. CheckWatcher follows this
        /// path, and an empty value turns the watcher off.
        /// </summary>
        public string NetPath
        {
            get;
            set;
        }
        /// <summary>
        /// When true, consecutive blocks are separated by Speed pixels. When false, they are
        /// separated by a full canvas width or height, so one item leaves before the next one
        /// appears.
        /// </summary>
        public bool ContinuousStream
        {
            get;
            set;
        }
        /// <summary>
        /// Sets both pace and spacing. Every animation lasts distance × 200 / Speed milliseconds,
        /// which is Speed pixels per 200 ms, so 100 gives 500 pixels per second. In continuous mode
        /// it is also the gap in pixels between blocks.
        /// </summary>
        public int Speed
        {
            get;
            set;
        }
        /// <summary>
        /// Solid background color. When the setting is missing, the current value is kept.
        /// </summary>
        public System.Windows.Media.Color BackColor
        {
            get;
            set;
        }
        public string BackImage
        {
            get;
            set;
        }
        /// <summary>
        /// Writes only R, G and B. Alpha is dropped, so reading the string back gives an opaque
        /// color.
        /// </summary>
        public static string ConvertColor2String(System.Windows.Media.Color clr)
        {
            return string.Format("{0},{1},{2}", clr.R, clr.G, clr.B);
        }
        /// <summary>
        /// Parses "R,G,B" or "R,G,B,A". A component that is not a byte becomes 0, and a missing or
        /// non-integer fourth part gives alpha 255. Fewer than three parts, or a null string, throw
        /// inside the try and return defaultValue. Example: "255,0,0,128" is half-transparent red,
        /// and "255,x,0" is opaque red.
        /// </summary>
        public static System.Windows.Media.Color ConvertString2Color(string str, System.Windows.Media.Color defaultValue)
        {
            try
            {
                var arr = str.Split(',');
                byte r = 0, g = 0, b = 0;
                Byte.TryParse(arr[0], out r);
                Byte.TryParse(arr[1], out g);
                Byte.TryParse(arr[2], out b);
                int a = 255;
                if (arr.Length <= 3 || !Int32.TryParse(arr[3], out a)) a = 255;
                return System.Windows.Media.Color.FromArgb((byte)a, r, g, b);
            }
            catch { }
            return defaultValue;
        }
        
        /// <summary>
        /// A missing key, or text that is not an integer, returns defaultValue.
        /// </summary>
        public static int ReadInt(System.Configuration.Configuration cfg, string field, int defaultValue)
        {
            int tmp;
            if (cfg.AppSettings.Settings[field] != null && Int32.TryParse(cfg.AppSettings.Settings[field].Value, out tmp))
                return tmp;
            return defaultValue;
        }
        /// <summary>
        /// Accepts true and false in any letter case; anything else returns defaultValue.
        /// </summary>
        public static bool ReadBool(System.Configuration.Configuration cfg, string field, bool defaultValue)
        {
            bool tmp;
            if (cfg.AppSettings.Settings[field] != null && bool.TryParse(cfg.AppSettings.Settings[field].Value, out tmp))
                return tmp;
            return defaultValue;
        }
        /// <summary>
        /// Enum.TryParse here is case-sensitive. It also accepts numeric text, even a number that
        /// has no named member.
        /// </summary>
        public static T ReadEnum<T>(System.Configuration.Configuration cfg, string field, T defaultValue) where T : struct
        {
            T tmp = defaultValue;
            if (cfg.AppSettings.Settings[field] != null && Enum.TryParse(cfg.AppSettings.Settings[field].Value, out tmp))
                return tmp;
            return defaultValue;
        }
        /// <summary>
        /// Returns the stored value as it is, including an empty string; only a missing key gives
        /// defaultValue.
        /// </summary>
        public static string ReadStr(System.Configuration.Configuration cfg, string field, string defaultValue)
        {
            if (cfg.AppSettings.Settings[field] != null)
                return cfg.AppSettings.Settings[field].Value;
            return defaultValue;
        }
        /// <summary>
        /// A value that is present but malformed falls back to the same default through
        /// ConvertString2Color.
        /// </summary>
        public static System.Windows.Media.Color ReadColor(System.Configuration.Configuration cfg, string field, System.Windows.Media.Color defaultValue)
        {
            if (cfg.AppSettings.Settings[field] != null)
                return ConvertString2Color(cfg.AppSettings.Settings[field].Value, defaultValue);
            return defaultValue;
        }
        /// <summary>
        /// Tests only whether the key exists; its value may be empty.
        /// </summary>
        public bool HasConfig(System.Configuration.Configuration cfg, string field)
        {
            return (cfg.AppSettings.Settings[field] != null);
        }

        /// <summary>
        /// Plain load: if there is a NetworkPath setting, the load is redirected to that file.
        /// </summary>
        public void LoadConfiguration(System.Configuration.Configuration cfg, string mediaRootFolder)
        {
            this.LoadConfiguration(cfg, mediaRootFolder, false);
        }

        /// <summary>
        /// networkReload is true when the settings come from the NetworkPath file itself; this
        /// stops ReloadConfig from being called again and looping. That file keeps the current NetPath
        /// unless it names one itself, so the watcher stays on it.
        /// </summary>
        public void LoadConfiguration(System.Configuration.Configuration cfg, string mediaRootFolder, bool networkReload)
        {            
            this.NetPath = ReadStr(cfg, "NetworkPath", networkReload ? this.NetPath : "");
            // When the local settings name a network file, none of them are applied. ReloadConfig
            // opens that file and calls back here with networkReload true.
            if (networkReload == false && !string.IsNullOrEmpty(this.NetPath))
            {
                ReloadConfig(this.NetPath);
                return;
            }
            // WPF lets AllowsTransparency change only before the window is shown, so it is set on
            // the first load only.
            if (this.FirstTime) this.AllowsTransparency = true;
            // The previous Speed is kept for the gap arithmetic that orders leftover blocks below.
            double last = this.Speed;
            this.Speed = ReadInt(cfg, "Speed", 100);

            this.BackColor = ReadColor(cfg, "BackColor", this.BackColor);
            // The brush has to be created and assigned on the window's thread. When this runs on
            // another thread, the work is sent there with a blocking Invoke.
            if (!this.Dispatcher.CheckAccess())
                this.Dispatcher.Invoke(new Func<Brush>(() =>
                {
                    var brush = new SolidColorBrush(this.BackColor);
                    var t = (Brush)brush;
                    this.Background = brush;
                    return t;
                })); 
            else
            this.Background = new SolidColorBrush(this.BackColor);
            // A missing BackImage becomes null, which makes Start skip the background image.
            this.BackImage = ReadStr(cfg, "BackImage", null);
            this.ContinuousStream = ReadBool(cfg, "ContinuousStream", false);
            this.MediaRootFolder = mediaRootFolder;
            // Global formatting defaults. Each Rss or Text entry can override any of them with a
            // key made of its prefix and the field name, such as Text0Bold.
            int textSize = ReadInt(cfg, "TextSize", 20);
            string textFont = ReadStr(cfg, "TextFont", "Arial");
            System.Windows.Media.Color textColor = ReadColor(cfg, "TextColor", System.Windows.Media.Color.FromRgb(0, 0, 0));
            bool bold = ReadBool(cfg, "Bold", false);
            bool italics = ReadBool(cfg, "Italics", false);
            bool underline = ReadBool(cfg, "Underline", false);
            int blinkSpeed = ReadInt(cfg, "BlinkSpeed", 5);
            bool blink = ReadBool(cfg, "Blinking", false);
            bool leftToRight = ReadBool(cfg, "LeftToRight", false);
            // aggregate text blocks
            List<Output> textBlockedGroups = new List<Output>();
            // Blocks still on screen from the entries between StartIndex and EndIndex are gathered
            // into one Aggregate entry, so they finish their run after the list is rebuilt. The
            // loop does nothing when the list is already empty, as it is after ReloadConfig has
            // cleared it.
            Output aggregate = new Output(OutputType.Aggregate, "");
            for(int i = this.StartIndex; i <= this.EndIndex && this.OutputList.Count > 0; ++i)
            {
                // The index is taken modulo the count, the same way Refresh takes it.
                Output item = this.OutputList[i % this.OutputList.Count];
                if (!textBlockedGroups.Contains(item))
                {
                    aggregate.ImageControls.AddRange(item.ImageControls);
                    // tbTmp is the last block gathered so far. tbLast is this entry's newest
                    // block, looking past its trailing null when one is present.
                    var tbTmp = aggregate.TextControls.LastOrDefault();
                    var tbLast = item.TextControls.LastOrDefault();
                    if (tbLast == null && item.TextControls.Count > 1) tbLast = item.TextControls[item.TextControls.Count - 2];
                    if (tbTmp == null) aggregate.TextControls.AddRange(item.TextControls.Where(x => x != null));
                    else if (tbLast != null)
                    {
                        // For scrolling entries, the remaining distance of each block is worked
                        // out in the same form Refresh uses for its fill offset, with the old
                        // Speed as the gap in continuous mode. If this entry's block reaches
                        // further than the last gathered one, its blocks go to the end of the
                        // aggregate; otherwise they are inserted at the front.
                        if (item.Direction == TickerFlowDirection.LeftToRight || item.Direction == TickerFlowDirection.RightToLeft)
                        {
                            double leftV = item.Direction == TickerFlowDirection.LeftToRight ? this.ContinuousStream ? -Canvas.GetLeft(tbTmp) + last : -Canvas.GetLeft(tbTmp) + this.CanvasMain.ActualWidth : this.ContinuousStream ? Canvas.GetLeft(tbTmp) + tbTmp.ActualWidth + last : Canvas.GetLeft(tbTmp) + tbTmp.ActualWidth + this.CanvasMain.ActualWidth;
                            if ((item.Direction == TickerFlowDirection.LeftToRight ? this.ContinuousStream ? -Canvas.GetLeft(tbLast) + last : -Canvas.GetLeft(tbLast) + this.CanvasMain.ActualWidth : this.ContinuousStream ? Canvas.GetLeft(tbLast) + tbLast.ActualWidth + last : Canvas.GetLeft(tbLast) + tbLast.ActualWidth + this.CanvasMain.ActualWidth) > leftV)
                            {
                                aggregate.TextControls.AddRange(item.TextControls.Where(x => x != null));
                            }
                            else
                            {
                                aggregate.TextControls.InsertRange(0, item.TextControls.Where(x => x != null));
                            }
                        }
                        else if (item.Direction == TickerFlowDirection.TopDown || item.Direction == TickerFlowDirection.BottomUp)
                        {
                            // Vertical entries make the same comparison using Top and height in
                            // place of Left and width.
                            double topV = item.Direction == TickerFlowDirection.TopDown ? this.ContinuousStream ? -Canvas.GetTop(tbTmp) + last : -Canvas.GetTop(tbTmp) + this.CanvasMain.ActualHeight : this.ContinuousStream ? Canvas.GetTop(tbTmp) + tbTmp.ActualHeight + last : Canvas.GetTop(tbTmp) + tbTmp.ActualHeight + this.CanvasMain.ActualHeight;
                            if ((item.Direction == TickerFlowDirection.TopDown ? this.ContinuousStream ? -Canvas.GetTop(tbLast) + last : -Canvas.GetTop(tbLast) + this.CanvasMain.ActualHeight : this.ContinuousStream ? Canvas.GetTop(tbLast) + tbLast.ActualHeight + last : Canvas.GetTop(tbLast) + tbLast.ActualHeight + this.CanvasMain.ActualHeight) > topV)
                            {
                                aggregate.TextControls.AddRange(item.TextControls.Where(x => x != null));
                            }
                            else
                            {
                                aggregate.TextControls.InsertRange(0, item.TextControls.Where(x => x != null));
                            }
                        }
                        else if(item.Direction == TickerFlowDirection.TypeFromCenter || item.Direction == TickerFlowDirection.TypeFromLeft || item.Direction == TickerFlowDirection.TypeFromRight)
                        {                            
                            // Typing entries compare how much of each block's ExpandableWidth run
                            // is left, instead of a position.
                            double widthV = this.ContinuousStream ? -tbTmp.ExpandableWidth + last : -tbTmp.ExpandableWidth + this.CanvasMain.ActualWidth;
                            if ((this.ContinuousStream ? - tbLast.ExpandableWidth + last : -tbLast.ExpandableWidth + this.CanvasMain.ActualWidth) > widthV)
                            {
                                aggregate.TextControls.AddRange(item.TextControls.Where(x => x != null));
                            }
                            else
                            {
                                aggregate.TextControls.InsertRange(0, item.TextControls.Where(x => x != null));
                            }
                        }
                    }
                }
            }
            // Both indexes restart at 0, because the rebuilt list begins with the aggregate when
            // there is one.
            this.StartIndex = this.EndIndex = 0;
            this.ClearOutput(); //Clear all buffers
            // The aggregate gets the same trailing null as other entries. This lets Refresh notice
            // when its last block has finished and remove the aggregate from the list.
            if (aggregate.TextControls.Count > 0)
            {
                aggregate.TextControls.Add(null);
                this.OutputList.Add(aggregate);
            }
            //rss type
            {
                // Rss entries are read from the keys Rss0 up to RssCount minus one. Any missing
                // key in that range is skipped, and every Rss entry comes before every Text entry
                // in the list.
                int rssCount = ReadInt(cfg, "RssCount", 0);
                for (int i = 0; i < rssCount; ++i)
                {
                    string prefix = "Rss" + i.ToString();
                    if(this.HasConfig(cfg, prefix))
                    {
                        Output output = new Output(OutputType.Rss, cfg.AppSettings.Settings[prefix].Value);
                        output.Bold = ReadBool(cfg, prefix + "Bold", bold);
                        output.Italics = ReadBool(cfg, prefix + "Italics", italics);
                        output.Underline = ReadBool(cfg, prefix + "Underline", underline);
                        output.TextFont = ReadStr(cfg, prefix + "TextFont", textFont);
                        output.TextSize = ReadInt(cfg, prefix + "TextSize", textSize);
                        output.TextColor = ReadColor(cfg, prefix + "TextColor", textColor);
                        output.BlinkSpeed = ReadInt(cfg, prefix + "BlinkSpeed", blinkSpeed);
                        output.Blinking = ReadBool(cfg, prefix + "Blinking", blink);
                        // An explicit Direction name takes priority. Otherwise the boolean
                        // LeftToRight setting chooses between the two horizontal directions.
                        if (this.HasConfig(cfg, prefix + "Direction"))
                        {
                            output.Direction = ReadEnum(cfg, prefix + "Direction", TickerFlowDirection.RightToLeft);
                        }
                        else
                        {
                            output.Direction = ReadBool(cfg, prefix + "LeftToRight", leftToRight) ? TickerFlowDirection.LeftToRight : TickerFlowDirection.RightToLeft;
                        }
                        // The icon is read for Rss entries too, but only Text entries turn it into
                        // an image in Construct.
                        output.IconData = ReadStr(cfg, prefix + "Icon", "");
                        output.DecodeHTML = ReadBool(cfg, prefix + "DecodeHTML", false);
                        // ShowTitle defaults to true and ShowDescription to false, so a feed shows
                        // only titles unless configured otherwise.
                        output.ShowTitle = ReadBool(cfg, prefix + "ShowTitle", true);
                        output.ShowDescription = ReadBool(cfg, prefix + "ShowDescription", false);
                        this.OutputList.Add(output);
                    }
                }
            }
            //text block type
            {
                // Text entries follow the same scheme under the Text prefix, with Value as the
                // text that is shown.
                int textCount = ReadInt(cfg, "TextCount", 0);
                for (int i = 0; i < textCount; ++i)
                {
                    string prefix = "Text" + i.ToString();
                    if (this.HasConfig(cfg, prefix))
                    {
                        Output output = new Output(OutputType.Text, cfg.AppSettings.Settings[prefix].Value);
                        output.Bold = ReadBool(cfg, prefix + "Bold", bold);
                        output.Italics = ReadBool(cfg, prefix + "Italics", italics);
                        output.Underline = ReadBool(cfg, prefix + "Underline", underline);
                        output.TextFont = ReadStr(cfg, prefix + "TextFont", textFont);
                        output.TextSize = ReadInt(cfg, prefix + "TextSize", textSize);
                        output.TextColor = ReadColor(cfg, prefix + "TextColor", textColor);
                        output.BlinkSpeed = ReadInt(cfg, prefix + "BlinkSpeed", blinkSpeed);
                        output.Blinking = ReadBool(cfg, prefix + "Blinking", blink);
                        if (this.HasConfig(cfg, prefix + "Direction"))
                        {
                            output.Direction = ReadEnum(cfg, prefix + "Direction", TickerFlowDirection.RightToLeft);
                        }
                        else
                        {
                            output.Direction = ReadBool(cfg, prefix + "LeftToRight", leftToRight) ? TickerFlowDirection.LeftToRight : TickerFlowDirection.RightToLeft;
                        }
                        // When this runs on another thread, the icon is decoded on the window's
                        // thread, so the BitmapImage belongs to the thread that later displays it.
                        if (!this.Dispatcher.CheckAccess()) this.Dispatcher.Invoke(new Func<string>(() => output.IconData = ReadStr(cfg, prefix + "Icon", ""))); else output.IconData = ReadStr(cfg, prefix + "Icon", "");
                        this.OutputList.Add(output);
                    }
                }
            }            
        }
        
        /// <summary>
        /// FileSystemWatcher raises its events on a worker thread, so the reload is run
        /// synchronously on the window's thread. One save can raise several Changed events, and
        /// each of them causes a full reload.
        /// </summary>
        void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess()) this.Dispatcher.Invoke(new ReloadConfigHandler(ReloadConfig), e.FullPath); else ReloadConfig(e.FullPath);            
        }
        /// <summary>
        /// The timer's only job is to keep the watcher in step with NetPath.
        /// </summary>
        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            this.CheckWatcher();
        }
        private delegate void ReloadConfigHandler(string path);
        /// <summary>
        /// Applies the settings in the file at path; a missing file does nothing. After the first
        /// load it stops the ticker and empties the list, then loads and restarts. On the first
        /// load, starting is left to the Loaded event. If loading throws after a stop, Start is
        /// tried again so the ticker keeps running with whatever was loaded, and any error from
        /// that retry is ignored.
        /// </summary>
        void ReloadConfig(string path)
        {
            bool stopped = false;
            try
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    stopped = !this.FirstTime;
                    if (!this.FirstTime)
                    {
                        this.Stop();                        
                        this.ClearOutput();                        
                    }
                    // OpenMappedExeConfiguration reads any file as if it were an application
                    // config, which exposes its appSettings section.
                    System.Configuration.Configuration configFile = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(new System.Configuration.ExeConfigurationFileMap { ExeConfigFilename = path }, System.Configuration.ConfigurationUserLevel.None);
                    this.LoadConfiguration(configFile, this.MediaRootFolder, true);
 
                    if (!this.FirstTime)
                    {
                        this.Start();                        
                    }
                    // This line is reached only after a successful load, so a load that fails the
                    // first time leaves FirstTime true.
                    this.FirstTime = false;
                }
            }
            catch (Exception)
            {
                if (stopped)
                {
                    try { this.Start(); } catch (Exception) { }
                }
            }
        }
        /// <summary>
        /// Turns the watcher off when NetPath becomes empty, and on when a path is set. Setting
        /// Path throws for a directory that does not exist; that error is ignored, so the attempt
        /// repeats on every tick until it succeeds. If NetPath changes while the watcher is already
        /// on, it keeps watching the old file.
        /// </summary>
        void CheckWatcher()
        {
            if (this.watcher.EnableRaisingEvents)
            {
                if(String.IsNullOrEmpty(this.NetPath))
                    this.watcher.EnableRaisingEvents = false;
            }
            else if (!string.IsNullOrEmpty(this.NetPath))
            {
                try
                {
                    this.watcher.Path = System.IO.Path.GetDirectoryName(this.NetPath);
                    this.watcher.Filter = System.IO.Path.GetFileName(this.NetPath);
                    this.watcher.EnableRaisingEvents = true;
                }
                catch (System.Exception) { }
            }
        }

                /// <summary>
                /// Runs from Start and after each completed text animation. First it walks the
                /// entries on screen: it removes images that have left the canvas and text blocks
                /// whose animation completed, and moves StartIndex past entries whose trailing null
                /// it reaches. Then it builds further entries behind the newest block until
                /// EndIndex is more than two past StartIndex and the queued content reaches beyond
                /// five canvas widths and five canvas heights.
                /// </summary>
                private async void Refresh()
        {
            // A call from another thread is run again on the window's thread with a blocking
            // Invoke.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(Refresh));
                return;
            }
            // With no entries there is nothing to remove or build, and the modulo below would
            // divide by zero.
            if (this.OutputList.Count == 0) return;

            bool flag = false;
            // Holds the distance of the newest block seen; after the loop it is the offset at
            // which the next entry is built.
            double left = 0;
            for (int i = this.StartIndex; i <= this.EndIndex; ++i)
            {
                var output = this.OutputList[i % this.OutputList.Count];

                // Images are removed only from the front, and only once they are fully off the
                // canvas. For example, a left-to-right image goes when its left edge reaches the
                // canvas width. The first image still visible stops the scan.
                while (output.ImageControls.Count > 0)
                {
                    double offset = 0;
                    var box = output.ImageControls.FirstOrDefault();

                    if (output.Direction == TickerFlowDirection.LeftToRight)
                    {
                        left = -Canvas.GetLeft(box);
                        offset -= this.CanvasMain.ActualWidth;
                    }
                    else if (output.Direction == TickerFlowDirection.RightToLeft)
                    {
                        left = Canvas.GetLeft(box) - this.CanvasMain.ActualWidth + box.ActualWidth;
                        offset -= this.CanvasMain.ActualWidth;
                    }
                    else if (output.Direction == TickerFlowDirection.TopDown)
                    {
                        left = -Canvas.GetTop(box);
                        offset -= this.CanvasMain.ActualHeight;
                    }
                    else if (output.Direction == TickerFlowDirection.BottomUp)
                    {
                        left = Canvas.GetTop(box) - this.CanvasMain.ActualHeight + box.ActualHeight;
                        offset -= this.CanvasMain.ActualHeight;
                    }
                    else
                        continue;
                    
                    if (left <= offset)
                    {
                        this.CanvasMain.Children.Remove(box);
                        output.ImageControls.RemoveAt(0);
                    }
                    else
                    {
                        break;
                    }
                }
            
            
                while (output.TextControls.Count > 0)
                {
                    var tb = output.TextControls.FirstOrDefault();
                    // The trailing null marks the end of this entry. StartIndex moves past it, and
                    // flag records that an entry finished, which the aggregate check below needs.
                    if(tb == null)
                    {
                        ++this.StartIndex;
                        output.TextControls.RemoveAt(0);
                        flag = true;
                        break;
                    }
                    // Each text block carries its animation in Tag, where ConstructTextBlock puts
                    // it.
                    var anim = tb.Tag as EnhancedDoubleAnimation;
                    

                    if (output.Direction == TickerFlowDirection.LeftToRight)
                    {                                                
                        if (this.ContinuousStream)
                        {
                            left = -Canvas.GetLeft(tb) + this.Speed;
                        }
                        else
                        {
                            left = -Canvas.GetLeft(tb) + this.CanvasMain.ActualWidth;
                        }
                    }
                    else if (output.Direction == TickerFlowDirection.RightToLeft)
                    {                       
                        if (this.ContinuousStream)
                        {
                            left = Canvas.GetLeft(tb) - this.CanvasMain.ActualWidth + tb.ActualWidth + this.Speed;
                        }
                        else
                        {
                            left = Canvas.GetLeft(tb) + tb.ActualWidth;
                        }
                    }
                    else if (output.Direction == TickerFlowDirection.TopDown)
                    {                        
                        if (this.ContinuousStream)
                        {
                            left = -Canvas.GetTop(tb) + this.Speed;
                        }
                        else
                        {
                            left = -Canvas.GetTop(tb) + this.CanvasMain.ActualHeight;
                        }
                    }
                    else if (output.Direction == TickerFlowDirection.BottomUp)
                    {
                        if (this.ContinuousStream)
                        {
                            left = Canvas.GetTop(tb) - this.CanvasMain.ActualHeight + tb.ActualHeight + this.Speed;
                        }
                        else
                        {
                            left = Canvas.GetTop(tb) + tb.ActualHeight;
                        }
                    }
                    else if (output.Direction == TickerFlowDirection.TypeFromLeft || output.Direction == TickerFlowDirection.TypeFromCenter || output.Direction == TickerFlowDirection.TypeFromRight)
                    {
                        // Typing blocks are measured first. Their distance is how much of the
                        // ExpandableWidth run is still left.
                        tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                        left = -tb.ExpandableWidth + tb.WidthLimit;
                    }
                    else
                        continue;

                    // A block is removed only after its animation has finished, and only from the
                    // front. A later block that finishes first therefore waits for the blocks
                    // ahead of it.
                    if (anim.IsCompleted)
                    {
                        this.ActiveAnims.Remove(anim);
                        tb.BeginAnimation(Canvas.LeftProperty, null);
                        this.ActiveBlocks.Remove(tb);
                        this.CanvasMain.Children.Remove(tb);
                        output.TextControls.RemoveAt(0);
                    }
                    else
                    {
                        break;
                    }
                }

                // When the aggregate, which LoadConfiguration places at index 0, has run out, it
                // is dropped. Both indexes move down by one modulo the old count, so they still
                // name the same entries. Example: with count 3, StartIndex 1 and EndIndex 2 become
                // 0 and 1, which after the removal are the same two entries. Refresh then starts
                // over on the shorter list.
                if (flag && output.Type == OutputType.Aggregate && output.TextControls.Count == 0)//remove aggregate textblock               
                {
                    this.StartIndex += this.OutputList.Count - 1;
                    this.StartIndex %= this.OutputList.Count;
                    this.EndIndex += this.OutputList.Count - 1;
                    this.EndIndex %= this.OutputList.Count;
                    this.OutputList.Remove(output);
                    // If the modulo left EndIndex below StartIndex, one list length is added so
                    // that the window still runs forward from StartIndex.
                    if (this.EndIndex < this.StartIndex) this.EndIndex += this.OutputList.Count;
                    this.Refresh();
                    return;
                }
                // When the trailing null is still present, the second-to-last control is this
                // entry's newest block, and its remaining distance becomes left, the offset for
                // the next entry. For right-to-left without continuous stream that distance is the
                // block's right edge, so the next entry starts one canvas width to the right of
                // it.
                if (output.TextControls.Count > 1 && output.TextControls[output.TextControls.Count - 2] != null)
                {
                    var tb = output.TextControls[output.TextControls.Count - 2];
                    if (output.Direction == TickerFlowDirection.LeftToRight)
                    {                        
                        if (this.ContinuousStream)
                        {
                            left = -Canvas.GetLeft(tb) + this.Speed;
                        }
                        else
                        {
                            left = -Canvas.GetLeft(tb) + this.CanvasMain.ActualWidth;
                        }
                    }
                    else if (output.Direction == TickerFlowDirection.RightToLeft)
                    {                      
                        if (this.ContinuousStream)
                        {
                            left = Canvas.GetLeft(tb) - this.CanvasMain.ActualWidth + tb.ActualWidth + this.Speed;
                        }
                        else
                        {
                            left = Canvas.GetLeft(tb) + tb.ActualWidth;
                        }
                    }
                    else if (output.Direction == TickerFlowDirection.TopDown)
                    {                       
                        if (this.ContinuousStream)
                        {
                            left = -Canvas.GetTop(tb) + this.Speed;
                        }
                        else
                        {
                            left = -Canvas.GetTop(tb) + this.CanvasMain.ActualHeight;
                        }
                    }
                    else if (output.Direction == TickerFlowDirection.BottomUp)
                    {                        
                        if (this.ContinuousStream)
                        {
                            left = Canvas.GetTop(tb) - this.CanvasMain.ActualHeight + tb.ActualHeight + this.Speed;
                        }
                        else
                        {
                            left = Canvas.GetTop(tb) + tb.ActualHeight;
                        }
                    }
                    else if (output.Direction == TickerFlowDirection.TypeFromLeft || output.Direction == TickerFlowDirection.TypeFromCenter || output.Direction == TickerFlowDirection.TypeFromRight)
                    {                      
                        left = -tb.ExpandableWidth + tb.WidthLimit;
                    }
                }
            }
            // The two size tests are joined by or, so the larger canvas dimension decides. With an
            // 800×100 canvas, entries are added while left is at most 4000.
            while (this.OutputList.Count > 0 && (this.StartIndex + 2 >= this.EndIndex || left <= this.CanvasMain.ActualWidth * 5 || left <= this.CanvasMain.ActualHeight * 5))
            {
                ++this.EndIndex;
                var output = this.OutputList[this.EndIndex % this.OutputList.Count];
                // Construct returns the offset just past the content it built, and that offset is
                // where the next entry starts.
                left = await this.Construct(output, left);
                // After an Rss entry, EndIndex also jumps by a whole list length. Modulo the count
                // it still names the same entry, but its distance from StartIndex grows by the
                // count.
                if (output.Type == OutputType.Rss) this.EndIndex += this.OutputList.Count;
            }

            int inc = this.OutputList.Count * 20; //avoid int32 overflow when stays too long
            // Subtracting a multiple of the count from both indexes keeps every index on the same
            // entry. Example: a count of 3 gives 60, so StartIndex 61 and EndIndex 64 become 1 and
            // 4.
            if (this.StartIndex > inc && this.EndIndex > inc)
            {
                this.StartIndex -= inc;
                this.EndIndex -= inc;
            }
        }
        
        /// <summary>
        /// Drops every entry together with its images, and setting IconData to null clears each
        /// icon. Text blocks are left on the canvas here; Stop is what removes them.
        /// </summary>
        private void ClearOutput()
        {
            foreach(var output in this.OutputList)
            {
                output.IconData = null;
                foreach(var img in output.ImageControls)
                {
                    if (img != null)
                        this.CanvasMain.Children.Remove(img);
                }
            }
            this.OutputList.Clear();
        }
        
        /// <summary>
        /// Takes a block from the pool, styles it from the entry, places it offset pixels beyond
        /// the edge where the entry comes in, and starts its animation. Scrolling blocks travel
        /// from just outside the canvas to just past the far edge; typing blocks animate
        /// ExpandableWidth instead. Because speed is fixed, a larger offset means a longer run
        /// before the block appears. The returned block carries its animation in Tag.
        /// </summary>
        public EnhancedTextBlock ConstructTextBlock(string text, Output output, double offset)
        {
            // When the pool is empty a new block is added, so there is always one to take.
            if(this.DeadBlocks.Count == 0)
            {
                this.DeadBlocks.Add(new EnhancedTextBlock());
            }
            var tb = this.DeadBlocks.First();
            
            this.DeadBlocks.RemoveAt(0);
            this.ActiveBlocks.Add(tb);
            tb.TextAlignment = System.Windows.TextAlignment.Center;
            tb.Text = text;
            tb.FontStyle = output.Italics ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal;
            tb.FontWeight = output.Bold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
            if (output.Underline) tb.TextDecorations.Add(System.Windows.TextDecorations.Underline);
            // Example: TextSize 20 with a 1920-pixel canvas and PlaylistWidth 960 gives a font
            // size of 40.
            if (this.PlaylistWidth == 0) tb.FontSize = output.TextSize; else tb.FontSize = output.TextSize * this.CanvasMain.ActualWidth / this.PlaylistWidth;
            if (!this.Fonts.ContainsKey(output.TextFont)) this.Fonts.Add(output.TextFont, new System.Windows.Media.FontFamily(output.TextFont));
            tb.FontFamily = this.Fonts[output.TextFont];

            if (output.Blinking && output.BlinkSpeed != 0)
            {
                // Each blinking block gets its own brush because the opacity animation runs on the
                // brush. On a shared brush, every block of that color would blink.
                var scb = new SolidColorBrush(output.TextColor);
                DoubleAnimationUsingKeyFrames dani = new DoubleAnimationUsingKeyFrames();
                // One blink cycle lasts 5 / BlinkSpeed seconds; the default of 5 gives 1 s,
                // visible for the first half and hidden for the second. A BlinkSpeed of zero shows
                // the text steadily without blinking.
                dani.Duration = new Duration(TimeSpan.FromSeconds(5.0 / output.BlinkSpeed));
                dani.KeyFrames.Add(new DiscreteDoubleKeyFrame(1.0, KeyTime.FromPercent(0.0)));
                dani.KeyFrames.Add(new DiscreteDoubleKeyFrame(0.0, KeyTime.FromPercent(0.5)));
                dani.RepeatBehavior = RepeatBehavior.Forever;
                tb.Foreground = scb;
                scb.BeginAnimation(Brush.OpacityProperty, dani);
            }
            else
            {
                // Non-blinking blocks share one brush per color from the cache.
                if (!this.Brushes.ContainsKey(output.TextColor)) this.Brushes[output.TextColor] = new SolidColorBrush(output.TextColor);
                tb.Foreground = this.Brushes[output.TextColor];
            }
            this.CanvasMain.Children.Add(tb);
            // Horizontal scrolling: left-to-right starts offset pixels left of the left edge, and
            // right-to-left starts offset pixels right of the right edge. The margin uses the
            // measured height to centre the block vertically.
            if (output.Direction == TickerFlowDirection.LeftToRight || output.Direction == TickerFlowDirection.RightToLeft)
            {
                if (output.Direction == TickerFlowDirection.LeftToRight)
                {
                    Canvas.SetLeft(tb, - offset - tb.ActualWidth);
                }
                else if (output.Direction == TickerFlowDirection.RightToLeft)
                {
                    Canvas.SetLeft(tb, offset + this.CanvasMain.ActualWidth);
                }
                Canvas.SetTop(tb, 0);            

                tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity)); 
                tb.Arrange(new Rect(tb.DesiredSize)); 
                tb.Margin = new Thickness(0, (this.CanvasMain.ActualHeight - tb.ActualHeight) / 2, 0, 0);
            }
            else if (output.Direction == TickerFlowDirection.TopDown || output.Direction == TickerFlowDirection.BottomUp)
            {
                // Vertical scrolling mirrors this on Top, and the margin centres the block
                // horizontally.
                Canvas.SetLeft(tb, 0);
                if (output.Direction == TickerFlowDirection.TopDown)
                {
                    Canvas.SetTop(tb, - offset - tb.ActualHeight);
                }
                else if (output.Direction == TickerFlowDirection.BottomUp)
                {
                    Canvas.SetTop(tb, offset + this.CanvasMain.ActualHeight);
                }
                tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                tb.Arrange(new Rect(tb.DesiredSize)); 
                tb.Margin = new Thickness((this.CanvasMain.ActualWidth - tb.ActualWidth) / 2, 0, 0, 0);
            }
            else if (output.Direction == TickerFlowDirection.TypeFromCenter || output.Direction == TickerFlowDirection.TypeFromLeft || output.Direction == TickerFlowDirection.TypeFromRight)
            {
                // The three typing directions differ only in alignment, which
                // OnExpandableWidthChanged reads to decide whether the text grows from its start
                // or from its end.
                if(output.Direction == TickerFlowDirection.TypeFromCenter) tb.TextAlignment = System.Windows.TextAlignment.Center;
                else if (output.Direction == TickerFlowDirection.TypeFromLeft) tb.TextAlignment = System.Windows.TextAlignment.Left;
                else if (output.Direction == TickerFlowDirection.TypeFromRight) tb.TextAlignment = System.Windows.TextAlignment.Right;
                // The order below is what EnhancedTextBlock needs. OriginalText and the fonts come
                // before CanvasWidth, which measures with them, and CanvasWidth comes before
                // ExpandableWidth, whose change handler reads the section list.
                tb.OriginalText = text;                                
                tb.Width = this.CanvasMain.ActualWidth;
                tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                tb.Arrange(new Rect(tb.DesiredSize));
                tb.Margin = new Thickness(0, (this.CanvasMain.ActualHeight - tb.ActualHeight) / 2, 0, 0);
                // Width was set to the canvas width, so the arranged width is the canvas width,
                // and the whole text is in play once ExpandableWidth reaches it.
                tb.OriginalActualWidth = tb.ActualWidth;
                // The complete text then stays visible for the gap (Speed or one canvas width)
                // before it is blanked. Example: an 800-pixel canvas in continuous mode with Speed
                // 100 gives WidthLimit 900.
                tb.WidthLimit = tb.ActualWidth + (this.ContinuousStream ? this.Speed : this.CanvasMain.ActualWidth);
                tb.CanvasWidth = this.CanvasMain.ActualWidth;
                // Starting at minus offset keeps the block blank until the animation climbs past
                // zero.
                tb.ExpandableWidth = -offset;                               
            }

            EnhancedDoubleAnimation newAnim;
            // Animations come from a pool that works the same way as the block pool.
            if (this.DeadAnims.Count == 0)
            {
                newAnim = new EnhancedDoubleAnimation();
                this.DeadAnims.Add(newAnim);
                // The Completed handler is attached only once, when the animation is created. It
                // marks the animation as done and calls Refresh, and this is what keeps the ticker
                // moving.
                newAnim.Completed += (sender, e) => { newAnim.IsCompleted = true; this.Refresh(); };
            }
            EnhancedDoubleAnimation anim = this.DeadAnims.First();
            this.ActiveAnims.Add(anim);            
            this.DeadAnims.RemoveAt(0);            
            if (output.Direction == TickerFlowDirection.LeftToRight || output.Direction == TickerFlowDirection.RightToLeft)
            {
                if (output.Direction == TickerFlowDirection.LeftToRight)
                {
                    anim.From = -offset - tb.ActualWidth;
                    anim.To = this.CanvasMain.ActualWidth;
                }
                else
                {
                    anim.From = offset + this.CanvasMain.ActualWidth;
                    anim.To = -tb.ActualWidth;
                }
                // A RepeatBehavior of 1.0 runs the animation once, so Completed fires when the
                // block reaches the far side.
                anim.RepeatBehavior = new RepeatBehavior(1.0);
                tb.Tag = anim;
                // The run covers the canvas, the block and the offset. Example: canvas 800, block
                // 200, offset 300 and Speed 100 give 1300 × 200 / 100 = 2600 ms.
                double distance = this.CanvasMain.ActualWidth + tb.ActualWidth + offset;
                if (distance > 0)
                {
                    anim.Duration = new Duration(TimeSpan.FromMilliseconds(distance * 200 / this.Speed));
                    tb.BeginAnimation(Canvas.LeftProperty, anim);
                }
            }
            else if (output.Direction == TickerFlowDirection.TopDown || output.Direction == TickerFlowDirection.BottomUp)
            {
                if (output.Direction == TickerFlowDirection.TopDown)
                {
                    anim.From = -offset - tb.ActualHeight;
                    anim.To = this.CanvasMain.ActualHeight;
                }
                else
                {
                    anim.From = offset + this.CanvasMain.ActualHeight;
                    anim.To = -tb.ActualHeight;
                }
                anim.RepeatBehavior = new RepeatBehavior(1.0);
                tb.Tag = anim;
                // Vertical runs use the canvas and block heights in the same formula.
                double distance = this.CanvasMain.ActualHeight + tb.ActualHeight + offset;
                if (distance > 0)
                {
                    anim.Duration = new Duration(TimeSpan.FromMilliseconds(distance * 200 / this.Speed));
                    tb.BeginAnimation(Canvas.TopProperty, anim);
                }
            }
            else if (output.Direction == TickerFlowDirection.TypeFromCenter || output.Direction == TickerFlowDirection.TypeFromLeft || output.Direction == TickerFlowDirection.TypeFromRight)
            {
                // Typing runs from minus offset to WidthLimit at the same rate as scrolling, so
                // the offset becomes a wait before typing starts. Example: offset 300, WidthLimit
                // 900 and Speed 100 give 2400 ms, of which the first 600 ms are blank.
                anim.From = -offset;
                anim.To = tb.WidthLimit;
                anim.RepeatBehavior = new RepeatBehavior(1.0);
                tb.Tag = anim;
                double distance = tb.WidthLimit + offset;
                if (distance > 0)
                {
                    anim.Duration = new Duration(TimeSpan.FromMilliseconds(distance * 200 / this.Speed));
                    tb.BeginAnimation(EnhancedTextBlock.ExpandableWidthProperty, anim);
                }
            }

            return tb;
        }
        
        /// <summary>
        /// Builds the controls for one entry, starting offset pixels beyond the entry edge, and
        /// returns the offset just past them, trailing gap included, so successive calls lay
        /// entries end to end. Each call appends blocks and a trailing null to TextControls. Rss
        /// entries fetch their feed again on every call, so each pass through the list shows
        /// current items.
        /// </summary>
        private async Task<double> Construct(Output output, double offset)
        {
            if (output.Type == OutputType.Text)
            {
                // A Text entry with an icon gets an image in front of its text, sized to fit
                // inside the canvas while keeping its aspect ratio. Example: a 400×200 image on an
                // 800×100 canvas is too tall, and 400 × 100 / 200 = 200 fits the width, so it is
                // shown at 200×100.
                if (!string.IsNullOrEmpty(output.IconData))
                {
                    var image = output.Icon;
                    var imageControl = new System.Windows.Controls.Image();                    
                    if (this.PlaylistWidth != 0) imageControl.Width = imageControl.Width * this.CanvasMain.ActualWidth / this.PlaylistWidth;
                    if (this.PlaylistHeight != 0) imageControl.Height = imageControl.Height * this.CanvasMain.ActualHeight / this.PlaylistHeight;

                    if (image.Height > this.CanvasMain.ActualHeight)
                    {
                        if (image.Width * this.CanvasMain.ActualHeight / image.Height > this.CanvasMain.ActualWidth)
                        {
                            imageControl.Width = this.CanvasMain.ActualWidth;
                            imageControl.Height = image.Height * this.CanvasMain.ActualWidth / image.Width;
                        }
                        else
                        {
                            imageControl.Width = image.Width * this.CanvasMain.ActualHeight / image.Height;
                            imageControl.Height = this.CanvasMain.ActualHeight;
                        }
                    }
                    else if (image.Width > this.CanvasMain.ActualWidth)
                    {
                        imageControl.Width = this.CanvasMain.ActualWidth;
                        imageControl.Height = image.Height * this.CanvasMain.ActualWidth / image.Width; 
                    }
                    else
                    {
                        imageControl.Width = image.Width;
                        imageControl.Height = image.Height;
                    }                    
                    imageControl.Stretch = Stretch.Fill;
                    imageControl.Source = image;
                    // Images are shown only for the scrolling directions. Typing entries skip the
                    // image, and the offset is not advanced for it.
                    if (output.Direction == TickerFlowDirection.LeftToRight || output.Direction == TickerFlowDirection.RightToLeft || output.Direction == TickerFlowDirection.TopDown || output.Direction == TickerFlowDirection.BottomUp)
                        this.CanvasMain.Children.Add(imageControl);
                    if (output.Direction == TickerFlowDirection.LeftToRight || output.Direction == TickerFlowDirection.RightToLeft)
                    {
                        // Image animations get no Completed handler; Refresh removes images by
                        // their position instead.
                        EnhancedDoubleAnimation anim = new EnhancedDoubleAnimation();
                        if (output.Direction == TickerFlowDirection.LeftToRight)
                        {
                            anim.From = -offset - imageControl.Width;
                            anim.To = this.CanvasMain.ActualWidth;
                            Canvas.SetLeft(imageControl, -offset - imageControl.Width);
                            Canvas.SetTop(imageControl, (this.CanvasMain.ActualHeight - imageControl.Height) / 2);
                        }
                        else if (output.Direction == TickerFlowDirection.RightToLeft)
                        {
                            anim.From = offset + this.CanvasMain.ActualWidth;
                            anim.To = -imageControl.Width;
                            Canvas.SetLeft(imageControl, offset + this.CanvasMain.ActualWidth);
                            Canvas.SetTop(imageControl, (this.CanvasMain.ActualHeight - imageControl.Height) / 2);
                        }
                        output.ImageControls.Add(imageControl);
                        anim.RepeatBehavior = new RepeatBehavior(1.0);
                        anim.Duration = new Duration(TimeSpan.FromMilliseconds((this.CanvasMain.ActualWidth + imageControl.Width + offset) * 200 / this.Speed));
                        imageControl.BeginAnimation(Canvas.LeftProperty, anim);

                        // The text that follows starts right behind the image, with no gap between
                        // them.
                        offset += imageControl.Width;
                    }
                    else if (output.Direction == TickerFlowDirection.TopDown || output.Direction == TickerFlowDirection.BottomUp)
                    {
                        EnhancedDoubleAnimation anim = new EnhancedDoubleAnimation();
                        if (output.Direction == TickerFlowDirection.TopDown)
                        {
                            anim.From = -offset - imageControl.Height;
                            anim.To = this.CanvasMain.ActualHeight;
                            Canvas.SetLeft(imageControl, (this.CanvasMain.ActualWidth - imageControl.Width) / 2);
                            Canvas.SetTop(imageControl, -offset - imageControl.Height);
                        }
                        else
                        {
                            anim.From = offset + this.CanvasMain.ActualHeight;
                            anim.To = - imageControl.Height;
                            Canvas.SetLeft(imageControl, (this.CanvasMain.ActualWidth - imageControl.Width) / 2);
                            Canvas.SetTop(imageControl, offset + this.CanvasMain.ActualHeight);
                        }
                        output.ImageControls.Add(imageControl);
                        anim.RepeatBehavior = new RepeatBehavior(1.0);
                        anim.Duration = new Duration(TimeSpan.FromMilliseconds((this.CanvasMain.ActualHeight + imageControl.Height + offset) * 200 / this.Speed));
                        imageControl.BeginAnimation(Canvas.TopProperty, anim);                        

                        offset += imageControl.Height;
                    }
                }
                // One block for Value, then the gap (Speed in continuous mode, otherwise a full
                // canvas width), then the null that ends the entry.
                if (output.Direction == TickerFlowDirection.LeftToRight || output.Direction == TickerFlowDirection.RightToLeft)
                {                                        
                    output.TextControls.Add(this.ConstructTextBlock(output.Value, output, offset));
                    if (this.ContinuousStream)
                    {
                        offset += output.TextControls.LastOrDefault().ActualWidth + this.Speed;
                    }
                    else
                    {
                        offset += output.TextControls.LastOrDefault().ActualWidth + this.CanvasMain.ActualWidth;
                    }                    
                    output.TextControls.Add(null);
                }
                else if (output.Direction == TickerFlowDirection.TopDown || output.Direction == TickerFlowDirection.BottomUp)
                {
                    output.TextControls.Add(this.ConstructTextBlock(output.Value, output, offset));
                    if (this.ContinuousStream)
                    {
                        offset += output.TextControls.LastOrDefault().ActualHeight + this.Speed;
                    }
                    else
                    {
                        offset += output.TextControls.LastOrDefault().ActualHeight + this.CanvasMain.ActualHeight;
                    }
                    output.TextControls.Add(null);
                }
                else if (output.Direction == TickerFlowDirection.TypeFromCenter || output.Direction == TickerFlowDirection.TypeFromLeft || output.Direction == TickerFlowDirection.TypeFromRight)
                {
                    output.TextControls.Add(this.ConstructTextBlock(output.Value, output, offset));                    
                    // WidthLimit already includes the gap, so typing entries follow one another in
                    // time.
                    offset += output.TextControls.LastOrDefault().WidthLimit;                    
                    output.TextControls.Add(null);
                }                
                return offset;
            }
            else if (output.Type == OutputType.Rss)
            {
                // The feed is loaded on every call, and the items are laid out only after the
                // fetch has finished.
                await output.LoadRss();
                if (output.Direction == TickerFlowDirection.LeftToRight || output.Direction == TickerFlowDirection.RightToLeft)
                {  
                    if (output.Feed != null)
                    {
                        foreach (Sloppycode.net.RssItem i in output.Feed.Items)
                        {
                            // Each item shows its title, a space and its description, depending on
                            // which of them are enabled.
                            string str = output.ShowTitle ? WebUtility.HtmlDecode(i.Title) : "";
                            str += (string.IsNullOrEmpty(str) ? "" : " ") + (output.ShowDescription ? WebUtility.HtmlDecode(i.Description) : "");
                            var tb = this.ConstructTextBlock(str, output, offset);
                            if (this.ContinuousStream)
                            {
                                offset += tb.ActualWidth + this.Speed;
                            }
                            else
                            {
                                offset += tb.ActualWidth + this.CanvasMain.ActualWidth;
                            }
                            output.TextControls.Add(tb);
                        }
                    }
                    else
                    {
                        // When the feed could not be loaded, the offset still moves on by one
                        // canvas width and the entry gets only its trailing null.
                        offset += this.CanvasMain.ActualWidth;                        
                    }              
                    output.TextControls.Add(null);
                }
                else if (output.Direction == TickerFlowDirection.TopDown || output.Direction == TickerFlowDirection.BottomUp)
                {
                    if (output.Feed != null)
                    {
                        foreach (Sloppycode.net.RssItem i in output.Feed.Items)
                        {
                            string str = output.ShowTitle ? WebUtility.HtmlDecode(i.Title) : "";
                            str += (string.IsNullOrEmpty(str) ? "" : " ") + (output.ShowDescription ? WebUtility.HtmlDecode(i.Description) : "");
                            var tb = this.ConstructTextBlock(str, output, offset);
                            if (this.ContinuousStream)
                            {
                                offset += tb.ActualHeight + this.Speed;
                            }
                            else
                            {
                                offset += tb.ActualHeight + this.CanvasMain.ActualHeight;
                            }
                            output.TextControls.Add(tb);
                        }
                    }
                    else
                    {
                        // The vertical case moves on by one canvas height in the same way.
                        offset += this.CanvasMain.ActualHeight;
                    }
                    output.TextControls.Add(null);                    
                }
                else if (output.Direction == TickerFlowDirection.TypeFromCenter || output.Direction == TickerFlowDirection.TypeFromLeft || output.Direction == TickerFlowDirection.TypeFromRight)
                {
                    if (output.Feed != null)
                    {
                        foreach (Sloppycode.net.RssItem i in output.Feed.Items)
                        {
                            string str = output.ShowTitle ? WebUtility.HtmlDecode(i.Title) : "";
                            str += (string.IsNullOrEmpty(str) ? "" : " ") + (output.ShowDescription ? WebUtility.HtmlDecode(i.Description) : "");
                            var tb = this.ConstructTextBlock(str, output, offset);
                            offset += tb.WidthLimit;
                            output.TextControls.Add(tb);
                        }
                    }
                    else
                    {                        
                        // Typing entries with no feed move on by one canvas width.
                        offset += this.CanvasMain.ActualWidth;
                    }
                    output.TextControls.Add(null);
                }
                
                return offset;
            }
            return offset;
        }
        /// <summary>
        /// Writes a window value through the entry point that matches the process bitness and
        /// returns the previous value. A zero result counts as an error only when the last error is
        /// non-zero, because zero can also be a real previous value. An error is thrown as
        /// Win32Exception.
        /// </summary>
        public static new IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            int error = 0;
            IntPtr result = IntPtr.Zero;
            // Win32 SetWindowLong doesn't clear error on success
            SetLastError(0);

            // In a 32-bit process the value is cut to 32 bits for SetWindowLong.
            if (IntPtr.Size == 4)
            {
                // use SetWindowLong
                // ReSharper disable once IdentifierTypo
                Int32 tempResult = Marquee.IntSetWindowLong(hWnd, nIndex, Marquee.IntPtrToInt32(dwNewLong));
                error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                result = new IntPtr(tempResult);
            }
            else
            {
                // use SetWindowLongPtr
                result = IntSetWindowLongPtr(hWnd, nIndex, dwNewLong);
                error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
            }

            if ((IntPtr.Zero.Equals(result)) && (error != 0))
            {
                throw new System.ComponentModel.Win32Exception(error);
            }

            return result;
        }

        /// <summary>
        /// Keeps the low 32 bits of the pointer value; unchecked stops an overflow exception for
        /// values outside the int range.
        /// </summary>
        private static int IntPtrToInt32(IntPtr intPtr)
        {
            return unchecked((int)intPtr.ToInt64());
        }
    
    }
}
