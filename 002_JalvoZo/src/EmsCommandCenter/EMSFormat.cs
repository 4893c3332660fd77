/*
 * Supplies the templates for new content: file name patterns, version-aware DataTable schemas
 * joined into a new document DataSet, and the default text written into each new content file.
 * Each Generate method returns the starting content for the file kind whose extension appears in
 * the matching name pattern. Live-TV and embedded-video files share one XML shape, LiveTvContent,
 * which is written and read with XmlSerializer. The channel enum and the link table feed the
 * live-TV generator. All members are static, and the only state they keep is the public,
 * reassignable pattern and link fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Xml.Serialization;

namespace EmsCommandCenter
{
    public class EMSFormat
    {
        /// <summary>
        /// Newest schema version, and the default for CreateNewEmsFile. The schema builders add
        /// columns at thresholds 2, 3 and 4, so versions 4 and 5 produce the same tables.
        /// </summary>
        public const int CURRENT_VERSION = 5;

        /// <summary>
        /// Name patterns for new content files; string.Format fills {0}. These are mutable static
        /// fields, so reassigning one changes every later name. Each extension marks a content type
        /// that matches one of the Generate methods below.
        /// </summary>
        public static string NewTvFilename = "VIDEO{0}.TV";
        public static string NewTickerFilename = "Message Display {0}.ticker";
        public static string NewCamFilename = "Camera Capture {0}.cam";
        public static string NewTvlcFilename = "Live Video Stream {0}.tvlc";
        public static string NewHauppaugeFilename = "Video Capture {0}.hauppauge";
        public static string NewTvaFilename = "Live Video Stream {0}.tva";
        public static string NewUrlFilename = "Web Address {0}.url";
        public static string NewClockFilename = "Clock{0}.epclock";
        public static string NewDirectoryDisplayFilename = "Directory Display {0}.epdir";
        public static string NewQueueDisplayFilename = "Queue Display{0}.epqueue";
        public static string NewQueueDisplayExFilename = "Queue Display{0}.epqx";
        public static string NewGridFilename = "Grid{0}.epgrid";
        /// <summary>
        /// The live-TV pattern and the next pattern both end in .url2, and both generators write
        /// LiveTvContent XML, so only the prefix ("_" or "Youtube") tells the two kinds apart.
        /// </summary>
        public static string NewTvLiveFileName = "_{0}.url2";
        public static string NewYoutubeFileName = "Youtube{0}.url2";
        public static string NewUwpxFilename = "App{0}.uwpx";
        public static string NewEx3Filename = "App{0}.ex3";


        /// <summary>
        /// Builds the empty header table. From version 2 a leading Version column is added, so
        /// column positions shift by one between version 1 and later versions. CreateNewEmsFile
        /// fills exactly one row.
        /// </summary>
        public static DataTable GetEMSFileSchema(int version)
        {
            DataTable table = new DataTable("EMSFile");
            if (version >= 2)
            {
                table.Columns.Add("Version", System.Type.GetType("System.Int32"));
            }
            table.Columns.Add("FileName", System.Type.GetType("System.String"));
            table.Columns.Add("DisplayName", System.Type.GetType("System.String"));
            table.Columns.Add("OriginalName", System.Type.GetType("System.String"));
            table.Columns.Add("Author", System.Type.GetType("System.String"));
            table.Columns.Add("DateCreated", System.Type.GetType("System.DateTime"));
            table.Columns.Add("Comments", System.Type.GetType("System.String"));
            table.Columns.Add("ContentType", System.Type.GetType("System.String"));
            return table;
        }

        /// <summary>
        /// Screen settings table. The background colour is split into three Int32 channel columns
        /// rather than one colour value.
        /// </summary>
        public static DataTable GetEScreenSchema()
        {
            DataTable table = new DataTable("EScreen");
            table.Columns.Add("Wide", System.Type.GetType("System.Boolean"));
            table.Columns.Add("Resizable", System.Type.GetType("System.Boolean"));
            table.Columns.Add("Width", System.Type.GetType("System.Int32"));
            table.Columns.Add("Height", System.Type.GetType("System.Int32"));
            table.Columns.Add("BackColorR", System.Type.GetType("System.Int32"));
            table.Columns.Add("BackColorG", System.Type.GetType("System.Int32"));
            table.Columns.Add("BackColorB", System.Type.GetType("System.Int32"));
            return table;
        }

        /// <summary>
        /// Frame layout table holding position, size and playback options for each frame. FrameID
        /// is the value that PlayItem rows carry to name their frame; no DataRelation ties the two
        /// tables here.
        /// </summary>
        public static DataTable GetEFrameSchema()
        {
            DataTable table = new DataTable("EFrame");
            table.Columns.Add("FrameID", System.Type.GetType("System.Int32"));
            table.Columns.Add("Name", System.Type.GetType("System.String"));
            table.Columns.Add("Left", System.Type.GetType("System.Int32"));
            table.Columns.Add("Top", System.Type.GetType("System.Int32"));
            table.Columns.Add("Width", System.Type.GetType("System.Int32"));
            table.Columns.Add("Height", System.Type.GetType("System.Int32"));
            table.Columns.Add("Delay", System.Type.GetType("System.Int32"));
            table.Columns.Add("Shuffle", System.Type.GetType("System.Boolean"));
            table.Columns.Add("Active", System.Type.GetType("System.Boolean"));
            table.Columns.Add("Repeat", System.Type.GetType("System.Int32"));
            table.Columns.Add("Color", System.Type.GetType("System.Int32"));
            table.Columns.Add("UseFrameColor", System.Type.GetType("System.Boolean"));
            table.Columns.Add("Priority", System.Type.GetType("System.Int32"));
            table.Columns.Add("Opacity", System.Type.GetType("System.Double"));
            table.Columns.Add("InsertOverridingPlaylist", System.Type.GetType("System.Boolean"));
            table.Columns.Add("PermanentMute", System.Type.GetType("System.Boolean"));
            return table;
        }

        /// <summary>
        /// Builds the playlist table, with columns that depend on version: 2 adds Sync and SyncID
        /// before Order, 3 adds TrackAnalytic, and 4 adds Scale. For example, version 3 yields
        /// Sync, SyncID and TrackAnalytic but no Scale. Delay is a Double here, while the frame
        /// table's Delay is Int32.
        /// </summary>
        public static DataTable GetPlayItemSchema(int version)
        {
            DataTable table = new DataTable("PlayItem");
            table.Columns.Add("PlayItemID", System.Type.GetType("System.Int32"));
            table.Columns.Add("FrameID", System.Type.GetType("System.Int32"));
            table.Columns.Add("FileName", System.Type.GetType("System.String"));
            table.Columns.Add("Delay", System.Type.GetType("System.Double"));
            table.Columns.Add("InfinitePlay", System.Type.GetType("System.Boolean"));
            table.Columns.Add("VoiceOnly", System.Type.GetType("System.Boolean"));
            if (version >= 2)
            {
                table.Columns.Add("Sync", System.Type.GetType("System.Boolean"));
                table.Columns.Add("SyncID", System.Type.GetType("System.String")).AllowDBNull = true;
            }
            table.Columns.Add("Order", System.Type.GetType("System.Int32"));
            table.Columns.Add("ValidFrom", typeof(DateTime)).AllowDBNull = true;
            table.Columns.Add("ValidTill", typeof(DateTime)).AllowDBNull = true;
            table.Columns.Add("VoiceName", System.Type.GetType("System.String")).AllowDBNull = true;
            if (version >= 3)
            {
                table.Columns.Add("TrackAnalytic", System.Type.GetType("System.Boolean"));
            }
            if (version >= 4)
            {
                table.Columns.Add("Scale", System.Type.GetType("System.Int32"));
            }
            return table;
        }

        /// <summary>
        /// Assembles a new document as the DataSet "EMSApp", holding four tables in a fixed order:
        /// header, screen, frames and play items. Only the header and screen tables get a row;
        /// frames and play items start empty. The same version goes to both version-dependent
        /// builders, so the header and play-item columns agree.
        /// </summary>
        public static DataSet CreateNewEmsFile(string strFilename, string strAuthor, int version = CURRENT_VERSION)
        {
            DataTable table1 = GetEMSFileSchema(version);
            DataRow row1 = table1.NewRow();
            // The Version column exists only from version 2. Writing it for version 1 would make
            // the row indexer throw ArgumentException for an unknown column.
            if (version >= 2)
            {
                row1["Version"] = version;
            }
            // The given name fills FileName, DisplayName and OriginalName alike. Comments and
            // ContentType start as empty strings rather than DBNull.
            row1["FileName"] = strFilename;
            row1["DisplayName"] = strFilename;
            row1["OriginalName"] = strFilename;
            row1["Author"] = strAuthor;
            row1["DateCreated"] = DateTime.Now;
            row1["Comments"] = "";
            row1["ContentType"] = "";
            table1.Rows.Add(row1);

            DataTable tableScreen = GetEScreenSchema();
            DataRow rowScreen = tableScreen.NewRow();
            // Default screen: 1024 by 768, not wide, not resizable, black background. The byte
            // channels of Color.Black are stored into the Int32 columns.
            rowScreen["Wide"] = false;
            rowScreen["Resizable"] = false;
            rowScreen["Width"] = 1024;
            rowScreen["Height"] = 768;
            rowScreen["BackColorR"] = System.Drawing.Color.Black.R;
            rowScreen["BackColorG"] = System.Drawing.Color.Black.G;
            rowScreen["BackColorB"] = System.Drawing.Color.Black.B;
            tableScreen.Rows.Add(rowScreen);

            DataTable table2 = GetEFrameSchema();
            DataTable table3 = GetPlayItemSchema(version);

            // Tables are added in this order, so Tables[0] is the header and Tables[3] the play
            // items.
            DataSet set = new DataSet("EMSApp");
            set.Tables.Add(table1);
            set.Tables.Add(tableScreen);
            set.Tables.Add(table2);
            set.Tables.Add(table3);

            return set;
        }

        /// <summary>
        /// Returns INI-style text: two comment lines, an [EMS_TV] section, and
        /// deviceindex/devicename keys with the name in double quotes. Lines end in CRLF, and the
        /// text has no final line break.
        /// </summary>
        public static string GenerateNewTvFile()
        {
            string s =
                "// EMS TV INPUT\r\n" +
                "// Device selection below\r\n\r\n" +
                "[EMS_TV]\r\n" +
                "deviceindex = " +
                1 + "\r\n" +
                "devicename = \"" + "VideoMate U880/ U900 Capture" + "\"";
            return s;
        }

        /// <summary>
        /// Returns an appSettings-style XML config for a text display, using single-quoted
        /// attributes. The count keys match the indexed entries that follow: RssCount 2 with Rss0
        /// and Rss1, and TextCount 1 with Text0. TextColor holds comma-separated red, green and
        /// blue values.
        /// </summary>
        public static string GenerateNewTickerFile()
        {
            string defaultTickerConfig =
                "<?xml version='1.0' encoding='utf-8' ?>\r\n" +
                "<configuration>\r\n" +
                "  <appSettings file=''>\r\n" +
                "    <clear />\r\n" +
                "    <add key='TextColor' value='255, 255, 255' />\r\n" +
                "    <add key='TextSize' value='30' />\r\n" +
                "    <add key='TextFont' value='Arial' />\r\n" +
                "    <add key='Bold' value='False' />\r\n" +
                "    <add key='Italics' value='False' />\r\n" +
                "    <add key='Underline' value='False' />\r\n" +
                "    <add key='Speed' value='100' />\r\n" +
                "    <add key='RssCount' value='2' />\r\n" +
                "    <add key='Rss0' value='http://www.channelnewsasia.com/rss/latest_cna_sg_rss.xml' />\r\n" +
                "    <add key='Rss1' value='http://thestar.com.my.feedsportal.com/c/33048/f/534599/index.rss' />\r\n" +
                "    <add key='TextCount' value='1' />\r\n" +
                "    <add key='Text0' value='Testing 123! Hello World. How are you doing? Can you tell me something.' />\r\n" +
               "   </appSettings>\r\n" +
               "</configuration>";
            return defaultTickerConfig;
        }

        /// <summary>
        /// Returns an appSettings XML config with URL, port, user and password keys for a camera
        /// connection.
        /// </summary>
        public static string GenerateNewCamFile()
        {
            string defaultCamConfig =
                "<?xml version='1.0' encoding='utf-8' ?>\r\n" +
                "<configuration>\r\n" +
                "  <appSettings file=''>\r\n" +
                "    <clear />\r\n" +
                "    <add key='URL' value='192.168.1.105' />\r\n" +
                "    <add key='port' value='554' />\r\n" +
                "    <add key='user' value='admin' />\r\n" +
                "    <add key='password' value='admin' />\r\n" +
                "  </appSettings>\r\n" +
               "</configuration>";
            return defaultCamConfig;
        }

        /// <summary>
        /// Returns an appSettings XML config with one options key. That key carries a single
        /// command-line-style string selecting the video and audio capture devices and the frame
        /// size.
        /// </summary>
        public static string GenerateNewTvlcFile()
        {
            // Each &quot; becomes a double quote when the XML is read, so device names containing
            // spaces reach the option string quoted.
            string defaultTvlcConfig =
                "<?xml version='1.0' encoding='utf-8' ?>\r\n" +
                "<configuration>\r\n" +
                "  <appSettings file=''>\r\n" +
                "    <clear />\r\n" +
                "    <add key='options' value='dshow:// --no-video-deco --no-embedded-video -I dummy --dummy-quiet &quot;--dshow-vdev=AVerMedia BDA Analog Capture Secondary&quot; &quot;--dshow-adev=Line In (VIA High Definition Au&quot; --dshow-size=1920x1080' />\r\n" +
                "  </appSettings>\r\n" +
               "</configuration>";
            return defaultTvlcConfig;
        }

        /// <summary>
        /// Returns an appSettings XML config whose only key, application, has an empty value.
        /// </summary>
        public static string GenerateNewHauppaugeFile()
        {
            string defaultHauppaugeConfig =
                "<?xml version='1.0' encoding='utf-8' ?>\r\n" +
                "<configuration>\r\n" +
                "  <appSettings file=''>\r\n" +
                "    <clear />\r\n" +
                "    <add key='application' value='' />\r\n" +
                "  </appSettings>\r\n" +
               "</configuration>";
            return defaultHauppaugeConfig;
        }

        /// <summary>
        /// Returns an appSettings XML config that names the default video and audio capture devices
        /// by their device names.
        /// </summary>
        public static string GenerateNewTvaFile()
        {
            string defaultTvaConfig =
                "<?xml version='1.0' encoding='utf-8' ?>\r\n" +
                "<configuration>\r\n" +
                "  <appSettings file=''>\r\n" +
                "    <clear />\r\n" +
                "    <add key='video' value='USB 2.0 1.3M UVC WebCam' />\r\n" +
                "    <add key='audio' value='Microphone (Realtek High Defini' />\r\n" +
                "  </appSettings>\r\n" +
               "</configuration>";
            return defaultTvaConfig;
        }

        /// <summary>
        /// Unlike the XML-based formats, a .url file holds only the bare address as plain text.
        /// </summary>
        public static string GenerateNewUrlFile()
        {
            string defaultUrlContent = "https://www.google.com";
            return defaultUrlContent;
        }

        /// <summary>
        /// Channels offered for live-TV files, with the display text in Description. None, value 0,
        /// has no Description and no entry in LiveTvChannelLinks.
        /// </summary>
        public enum LiveTvChannel
        {
            None,
            [Description("RTM1")]
            MY_RTM1,
            [Description("RTM2")]
            MY_RTM2,
            [Description("Okey")]
            MY_Okey,
            [Description("Berita")]
            MY_Berita,
            [Description("Sukan")]
            MY_Sukan,
            [Description("TV6")]
            MY_TV6,
            [Description("Parlimen Dewan Rakyat")]
            MY_ParlimenDewanRakyat,
            [Description("Parlimen Dewan Negara")]
            MY_ParlimenDewanNegara,
            [Description("TV3")]
            MY_TV3,
            [Description("TV9")]
            MY_TV9,
            [Description("NTV7")]
            MY_NTV7,
            [Description("8TV")]
            MY_8TV,
            [Description("Drama Sangat TV")]
            MY_DramaSangatTV
        }

        /// <summary>
        /// Maps each channel except None to the page address written into its file. The addresses
        /// fall into two host families. GenerateNewLiveTvFile picks the start script by address
        /// prefix, so a new entry on either host gets that host's script.
        /// </summary>
        public static Dictionary<LiveTvChannel, string> LiveTvChannelLinks = new Dictionary<LiveTvChannel, string>
        {
            { LiveTvChannel.MY_RTM1, "https://rtm-player.glueapi.io/latest/h/1"},
            { LiveTvChannel.MY_RTM2, "https://rtm-player.glueapi.io/latest/h/2"},
            { LiveTvChannel.MY_Okey, "https://rtm-player.glueapi.io/latest/h/3"},
            { LiveTvChannel.MY_Berita, "https://rtm-player.glueapi.io/latest/h/5"},
            { LiveTvChannel.MY_Sukan, "https://rtm-player.glueapi.io/latest/h/4"},
            { LiveTvChannel.MY_TV6, "https://rtm-player.glueapi.io/latest/h/6"},
            { LiveTvChannel.MY_ParlimenDewanRakyat, "https://rtm-player.glueapi.io/latest/h/7"},
            { LiveTvChannel.MY_ParlimenDewanNegara, "https://rtm-player.glueapi.io/latest/h/8"},
            { LiveTvChannel.MY_TV3, "https://live-xtra-sg1.global.ssl.fastly.net/embed/index.html?vid=11056637&autoplay=1&mute=0"},
            { LiveTvChannel.MY_TV9, "https://live-xtra-sg1.global.ssl.fastly.net/embed/index.html?vid=11056646&autoplay=1&mute=0"},
            { LiveTvChannel.MY_NTV7, "https://live-xtra-sg1.global.ssl.fastly.net/embed/index.html?vid=11056641&autoplay=1&mute=0"},
            { LiveTvChannel.MY_8TV, "https://live-xtra-sg1.global.ssl.fastly.net/embed/index.html?vid=11056645&autoplay=1&mute=0"},
            { LiveTvChannel.MY_DramaSangatTV, "https://live-xtra-sg1.global.ssl.fastly.net/embed/index.html?vid=11056648&autoplay=1&mute=0"}
        };

        /// <summary>
        /// Content of .url2 files, serialized by XmlSerializer through its public settable
        /// properties and implicit parameterless constructor. The script properties hold JavaScript
        /// source as text. Properties left unset keep their defaults: null, false or 0.
        /// </summary>
        public class LiveTvContent
        {
            public string Url { get; set; }
            public string Script { get; set; }
            public string PauseScript { get; set; }
            public string ResumeScript { get; set; }
            public string InputScript { get; set; }
            public bool IsPinchZoomEnabled { get; set; }
            public bool IsSwipeNavigationEnabled { get; set; }
            public bool IsZoomControlEnabled { get; set; }
            public double ZoomFactor { get; set; }
        }

        /// <summary>
        /// Parses a .url2 document back into LiveTvContent. Malformed XML makes Deserialize throw
        /// InvalidOperationException.
        /// </summary>
        public static LiveTvContent DecodeLiveTvFile(string content)
        {
            StringReader stringReader = new StringReader(content);
            var serializer = new XmlSerializer(typeof(LiveTvContent));
            return serializer.Deserialize(stringReader) as LiveTvContent;
        }

        /// <summary>
        /// Inverse of DecodeLiveTvFile. Because the output goes to a StringWriter, the XML
        /// declaration names utf-16 encoding. Null string properties are left out of the output.
        /// </summary>
        public static string EncodeLiveTvFile(LiveTvContent content)
        {
            StringWriter stringWriter = new StringWriter();
            var serializer = new XmlSerializer(typeof(LiveTvContent));
            serializer.Serialize(stringWriter, content);
            return (string)stringWriter.ToString();
        }

        /// <summary>
        /// Builds a new .url2 document for a channel. The dictionary indexer throws
        /// KeyNotFoundException for a channel with no link, which includes None. Addresses on the
        /// first host get a script that waits 2000 ms and then calls the page player's play
        /// function. All other addresses get an empty script, and the remaining properties stay at
        /// their defaults.
        /// </summary>
        public static string GenerateNewLiveTvFile(LiveTvChannel channel)
        {
            var url = LiveTvChannelLinks[channel];
            StringWriter stringWriter = new StringWriter();
            var serializer = new XmlSerializer(typeof(LiveTvContent));
            serializer.Serialize(stringWriter, new LiveTvContent
            {
                Url = url,
                Script = url.StartsWith("https://rtm-player.glueapi.io")
                                ? $"setTimeout(function() {{ window.gluePlayer.api.play(); }}, 2000);"
                                : url.StartsWith("https://live-xtra-sg1.global.ssl.fastly.net")
                                    ? $"" 
                                    : $""
            });
            return (string)stringWriter.ToString();
        }

        /// <summary>
        /// Builds a .url2 document for a fixed embedded video page. Script starts every video
        /// element on the page, and ResumeScript rewinds each one to time 0.
        /// </summary>
        public static string GenerateNewYoutubeFile()
        {
            StringWriter stringWriter = new StringWriter();
            var serializer = new XmlSerializer(typeof(LiveTvContent));
            serializer.Serialize(stringWriter, new LiveTvContent
            {
                Url = "https://www.youtube.com/embed/KGZBx3FQ_Ps?autoplay=1",
                Script = "var vv = document.getElementsByTagName('video'); for (var i = 0; i < vv.length; i++) { vv[i].play(); }",
                ResumeScript = "var vv = document.getElementsByTagName('video'); for (var i = 0; i < vv.length; i++) { vv[i].currentTime = 0; }"
            });
            return (string)stringWriter.ToString();
        }

        /// <summary>
        /// Returns a new GUID joined to a fixed suffix, so each call yields different content.
        /// </summary>
        public static string GenerateNewUwpxFile()
        {
            string content = Guid.NewGuid().ToString() + "_cfvbge1rrm8ja";
            return content;
        }

        /// <summary>
        /// Returns a fixed absolute executable path. The doubled backslashes are C# escapes, so the
        /// value itself has single backslashes.
        /// </summary>
        public static string GenerateNewEx3File()
        {
            string content = "C:\\Windows\\notepad.exe";
            return content;
        }
    }
}
