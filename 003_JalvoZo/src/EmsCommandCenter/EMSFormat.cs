/*
 * Defines the layout and default contents of EMS project data. Each schema builder returns an
 * empty DataTable whose columns depend on a format version. CreateNewEmsFile joins four of these
 * tables into a DataSet with one file-information row, one screen row, and empty frame and
 * play-item tables. The Generate methods return the starter text for each kind of new media item:
 * some as appSettings XML, some as plain text, and the web-page kinds as XML-serialized
 * LiveTvContent. DecodeLiveTvFile and EncodeLiveTvFile convert that XML back and forth.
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
        /// Composite-format templates for naming new items; the caller fills {0} through
        /// string.Format. The two queue display templates differ only by extension, and the two
        /// .url2 templates differ only by prefix, so an extension alone does not tell every kind
        /// apart.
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
        public static string NewTvLiveFileName = "_{0}.url2";
        public static string NewYoutubeFileName = "Youtube{0}.url2";
        public static string NewUwpxFilename = "App{0}.uwpx";
        public static string NewEx3Filename = "App{0}.ex3";

        /// <summary>
        /// Default version for CreateNewEmsFile. The schema builders add columns only at versions
        /// 2, 3 and 4, so version 5 yields the same columns as version 4.
        /// </summary>
        public const int CURRENT_VERSION = 5;

        /// <summary>
        /// Builds the empty file-information table. Only versions 2 and up get a Version column, so
        /// code reading version 1 data must not expect it.
        /// </summary>
        public static DataTable GetEMSFileSchema(int version)
        {
            DataTable tblEMSFile = new DataTable("EMSFile");
            if (version >= 2) tblEMSFile.Columns.Add("Version", Type.GetType("System.Int32"));
            tblEMSFile.Columns.Add("FileName", Type.GetType("System.String"));
            tblEMSFile.Columns.Add("DisplayName", Type.GetType("System.String"));
            tblEMSFile.Columns.Add("OriginalName", Type.GetType("System.String"));
            tblEMSFile.Columns.Add("Author", Type.GetType("System.String"));
            tblEMSFile.Columns.Add("DateCreated", Type.GetType("System.DateTime"));
            tblEMSFile.Columns.Add("Comments", Type.GetType("System.String"));
            tblEMSFile.Columns.Add("ContentType", Type.GetType("System.String"));

            return tblEMSFile;
        }

        /// <summary>
        /// Builds the screen-settings table: wide and resizable flags, a pixel size, and a
        /// background color split into separate red, green and blue integers. Unlike the other
        /// builders, it takes no version.
        /// </summary>
        public static DataTable GetEScreenSchema()
        {
            DataTable tblEScreen = new DataTable("EScreen")
            {
                Columns =
                {
                    {"Wide", Type.GetType("System.Boolean")},
                    {"Resizable", Type.GetType("System.Boolean")},
                    {"Width", Type.GetType("System.Int32")},
                    {"Height", Type.GetType("System.Int32")},
                    {"BackColorR", Type.GetType("System.Int32")},
                    {"BackColorG", Type.GetType("System.Int32")},
                    {"BackColorB", Type.GetType("System.Int32")}
                }
            };

            return tblEScreen;
        }

        /// <summary>
        /// Builds the frame table. PlayItem rows carry a FrameID column matching this one, but no
        /// DataRelation ties the tables here, so the link rests only on matching values. Frame
        /// Delay is an integer, while PlayItem Delay is a double.
        /// </summary>
        public static DataTable GetEFrameSchema()
        {
            DataTable tblEFrame = new DataTable("EFrame")
            {
                Columns =
                {
                    {"FrameID", Type.GetType("System.Int32")},
                    {"Name", Type.GetType("System.String")},
                    {"Left", Type.GetType("System.Int32")},
                    {"Top", Type.GetType("System.Int32")},
                    {"Width", Type.GetType("System.Int32")},
                    {"Height", Type.GetType("System.Int32")},
                    {"Delay", Type.GetType("System.Int32")},
                    {"Shuffle", Type.GetType("System.Boolean")},
                    {"Active", Type.GetType("System.Boolean")},
                    {"Repeat", Type.GetType("System.Int32")},
                    {"Color", Type.GetType("System.Int32")},
                    {"UseFrameColor", Type.GetType("System.Boolean")},
                    {"Priority", Type.GetType("System.Int32")},
                    {"Opacity", Type.GetType("System.Double")},
                    {"InsertOverridingPlaylist", Type.GetType("System.Boolean")},
                    {"PermanentMute", Type.GetType("System.Boolean")},
                }
            };

            return tblEFrame;
        }

        /// <summary>
        /// Builds the play-item table, adding Sync and SyncID from version 2, TrackAnalytic from
        /// version 3 and Scale from version 4.
        /// </summary>
        public static DataTable GetPlayItemSchema(int version)
        {
            DataTable tblPlayItem = new DataTable("PlayItem");
            tblPlayItem.Columns.Add("PlayItemID", Type.GetType("System.Int32"));
            tblPlayItem.Columns.Add("FrameID", Type.GetType("System.Int32"));
            tblPlayItem.Columns.Add("FileName", Type.GetType("System.String"));
            tblPlayItem.Columns.Add("Delay", Type.GetType("System.Double"));
            tblPlayItem.Columns.Add("InfinitePlay", Type.GetType("System.Boolean"));
            tblPlayItem.Columns.Add("VoiceOnly", Type.GetType("System.Boolean"));
            // Sync and SyncID go in before Order, so later column positions shift with the
            // version: counting from zero, Order is at index 6 in version 1 and at index 8 from
            // version 2 on. Code that reads columns by position must allow for this.
            if (version >= 2)
            {
                tblPlayItem.Columns.Add("Sync", Type.GetType("System.Boolean"));
                tblPlayItem.Columns.Add("SyncID", Type.GetType("System.String")).AllowDBNull = true;
            }
            tblPlayItem.Columns.Add("Order", Type.GetType("System.Int32"));
            tblPlayItem.Columns.Add("ValidFrom", typeof(DateTime)).AllowDBNull = true;
            tblPlayItem.Columns.Add("ValidTill", typeof(DateTime)).AllowDBNull = true;
            tblPlayItem.Columns.Add("VoiceName", Type.GetType("System.String")).AllowDBNull = true;
            if (version >= 3)
            {
                tblPlayItem.Columns.Add("TrackAnalytic", Type.GetType("System.Boolean"));
            }
            if (version >= 4)
            {
                tblPlayItem.Columns.Add("Scale", Type.GetType("System.Int32"));
            }
            return tblPlayItem;
        }

        /// <summary>
        /// Creates a blank project for the given version. The EMSFile row uses the file name as its
        /// file, display and original name, the screen row gets defaults, and the frame and
        /// play-item tables start empty. A version below 2 produces data with no Version column and
        /// no PlayItem sync columns.
        /// </summary>
        public static DataSet CreateNewEmsFile(string strFilename, string strAuthor, int version = CURRENT_VERSION)
        {
            DataTable tblEMSFile = GetEMSFileSchema(version);
            DataRow drEMSFile = tblEMSFile.NewRow();
            // The value is written only when the column exists, because assigning to a missing
            // column through the row indexer throws.
            if (version >= 2) drEMSFile["Version"] = version;
            drEMSFile["FileName"] = strFilename;
            drEMSFile["DisplayName"] = strFilename;
            drEMSFile["OriginalName"] = strFilename;
            drEMSFile["Author"] = strAuthor;
            // Local time, not UTC.
            drEMSFile["DateCreated"] = DateTime.Now;
            drEMSFile["Comments"] = "";
            drEMSFile["ContentType"] = "";
            tblEMSFile.Rows.Add(drEMSFile);

            // The default screen is 1024 by 768, neither wide nor resizable, with a black
            // background because all three color parts are 0.
            DataTable tblEScreen = GetEScreenSchema();
            DataRow drEScreen = tblEScreen.NewRow();
            drEScreen["Wide"] = false;
            drEScreen["Resizable"] = false;
            drEScreen["Width"] = 1024;
            drEScreen["Height"] = 768;
            drEScreen["BackColorR"] = 0;
            drEScreen["BackColorG"] = 0;
            drEScreen["BackColorB"] = 0;
            tblEScreen.Rows.Add(drEScreen);

            DataTable tblEFrame = GetEFrameSchema();
            DataTable tblPlayItem = GetPlayItemSchema(version);

            // Tables are added in the order file information, screen, frame, play item, so
            // index-based access to Tables follows that order.
            return new DataSet("EMSApp")
            {
                Tables = { tblEMSFile, tblEScreen, tblEFrame, tblPlayItem }
            };
        }

        /// <summary>
        /// Plain text in an INI-like layout with comment lines, an [EMS_TV] section and deviceindex
        /// and devicename keys, not XML.
        /// </summary>
        public static string GenerateNewTvFile()
        {
            return "// EMS TV INPUT\r\n// Device selection below\r\n\r\n[EMS_TV]\r\ndeviceindex = 1\r\ndevicename = \"VideoMate U880/ U900 Capture\"";
        }

        /// <summary>
        /// appSettings XML for a text display: color as comma-separated red, green and blue values,
        /// then size, font, style flags and speed. Feeds and texts follow as indexed keys, and
        /// RssCount and TextCount match the number of indexed entries after them: 2 feeds and 1
        /// text.
        /// </summary>
        public static string GenerateNewTickerFile()
        {
            return "<?xml version='1.0' encoding='utf-8' ?>\r\n<configuration>\r\n  <appSettings file=''>\r\n    <clear />\r\n    <add key='TextColor' value='255, 255, 255' />\r\n    <add key='TextSize' value='30' />\r\n    <add key='TextFont' value='Arial' />\r\n    <add key='Bold' value='False' />\r\n    <add key='Italics' value='False' />\r\n    <add key='Underline' value='False' />\r\n    <add key='Speed' value='100' />\r\n    <add key='RssCount' value='2' />\r\n    <add key='Rss0' value='http://www.channelnewsasia.com/rss/latest_cna_sg_rss.xml' />\r\n    <add key='Rss1' value='http://thestar.com.my.feedsportal.com/c/33048/f/534599/index.rss' />\r\n    <add key='TextCount' value='1' />\r\n    <add key='Text0' value='Testing 123! Hello World. How are you doing? Can you tell me something.' />\r\n   </appSettings>\r\n</configuration>";
        }

        /// <summary>
        /// appSettings XML holding a camera address, a port and login keys.
        /// </summary>
        public static string GenerateNewCamFile()
        {
            return "<?xml version='1.0' encoding='utf-8' ?>\r\n<configuration>\r\n  <appSettings file=''>\r\n    <clear />\r\n    <add key='URL' value='192.168.1.105' />\r\n    <add key='port' value='554' />\r\n    <add key='user' value='admin' />\r\n    <add key='password' value='admin' />\r\n  </appSettings>\r\n</configuration>";
        }

        public static string GenerateNewTvlcFile()
        {
            // Quotes inside the attribute are escaped as &quot; so the XML stays well formed.
            return "<?xml version='1.0' encoding='utf-8' ?>\r\n<configuration>\r\n  <appSettings file=''>\r\n    <clear />\r\n    <add key='options' value='dshow:// --no-video-deco --no-embedded-video -I dummy --dummy-quiet &quot;--dshow-vdev=AVerMedia BDA Analog Capture Secondary&quot; &quot;--dshow-adev=Line In (VIA High Definition Au&quot; --dshow-size=1920x1080' />\r\n  </appSettings>\r\n</configuration>";
        }

        /// <summary>
        /// appSettings XML with a single application key whose value is left empty.
        /// </summary>
        public static string GenerateNewHauppaugeFile()
        {
            return "<?xml version='1.0' encoding='utf-8' ?>\r\n<configuration>\r\n  <appSettings file=''>\r\n    <clear />\r\n    <add key='application' value='' />\r\n  </appSettings>\r\n</configuration>";
        }

        /// <summary>
        /// appSettings XML with one key each for the video and the audio device name.
        /// </summary>
        public static string GenerateNewTvaFile()
        {
            return "<?xml version='1.0' encoding='utf-8' ?>\r\n<configuration>\r\n  <appSettings file=''>\r\n    <clear />\r\n    <add key='video' value='USB 2.0 1.3M UVC WebCam' />\r\n    <add key='audio' value='Microphone (Realtek High Defini' />\r\n  </appSettings>\r\n</configuration>";
        }

        /// <summary>
        /// The whole file is a single link with no markup.
        /// </summary>
        public static string GenerateNewUrlFile()
        {
            return "https://www.google.com";
        }

        /// <summary>
        /// Settings for a web-page item, stored as XML by XmlSerializer, which needs the implicit
        /// parameterless constructor and public read-write properties. Each property becomes a
        /// child element under a LiveTvContent root. Null strings are left out, and unset
        /// properties come back as false or 0.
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
        /// Reads XML made by EncodeLiveTvFile or the Generate methods back into an object.
        /// Malformed input makes Deserialize throw InvalidOperationException.
        /// </summary>
        public static LiveTvContent DecodeLiveTvFile(string content)
        {
            StringReader reader = new StringReader(content);
            XmlSerializer ser = new XmlSerializer(typeof(LiveTvContent));
            return ser.Deserialize(reader) as LiveTvContent;
        }

        /// <summary>
        /// Serializes the object to a string. Because StringWriter reports UTF-16, the XML
        /// declaration names utf-16 whatever encoding the string is later saved in.
        /// </summary>
        public static string EncodeLiveTvFile(LiveTvContent content)
        {
            StringWriter writer = new StringWriter();
            XmlSerializer ser = new XmlSerializer(typeof(LiveTvContent));
            ser.Serialize(writer, content);
            return writer.ToString();
        }

        /// <summary>
        /// Channels for new live items. None comes first, so it is the default value. The
        /// Description attributes hold each channel's display label; None has neither a label nor a
        /// link.
        /// </summary>
        public enum LiveTvChannel
        {
            None,
            [Description("RTM1")] MY_RTM1,
            [Description("RTM2")] MY_RTM2,
            [Description("Okey")] MY_Okey,
            [Description("Berita")] MY_Berita,
            [Description("Sukan")] MY_Sukan,
            [Description("TV6")] MY_TV6,
            [Description("Parlimen Dewan Rakyat")] MY_ParlimenDewanRakyat,
            [Description("Parlimen Dewan Negara")] MY_ParlimenDewanNegara,
            [Description("TV3")] MY_TV3,
            [Description("TV9")] MY_TV9,
            [Description("NTV7")] MY_NTV7,
            [Description("8TV")] MY_8TV,
            [Description("Drama Sangat TV")] MY_DramaSangatTV,
        }

        /// <summary>
        /// Link for each channel; every member except None has an entry.
        /// </summary>
        public static Dictionary<LiveTvChannel, string> LiveTvChannelLinks = new Dictionary<LiveTvChannel, string>()
        {
            {LiveTvChannel.MY_RTM1, "https://rtm-player.glueapi.io/latest/h/1"},
            {LiveTvChannel.MY_RTM2, "https://rtm-player.glueapi.io/latest/h/2"},
            {LiveTvChannel.MY_Okey, "https://rtm-player.glueapi.io/latest/h/3"},
            {LiveTvChannel.MY_Berita, "https://rtm-player.glueapi.io/latest/h/5"},
            {LiveTvChannel.MY_Sukan, "https://rtm-player.glueapi.io/latest/h/4"},
            {LiveTvChannel.MY_TV6, "https://rtm-player.glueapi.io/latest/h/6"},
            {LiveTvChannel.MY_ParlimenDewanRakyat, "https://rtm-player.glueapi.io/latest/h/7"},
            {LiveTvChannel.MY_ParlimenDewanNegara, "https://rtm-player.glueapi.io/latest/h/8"},
            {LiveTvChannel.MY_TV3, "https://live-xtra-sg1.global.ssl.fastly.net/embed/index.html?vid=11056637&autoplay=1&mute=0"},
            {LiveTvChannel.MY_TV9, "https://live-xtra-sg1.global.ssl.fastly.net/embed/index.html?vid=11056646&autoplay=1&mute=0"},
            {LiveTvChannel.MY_NTV7, "https://live-xtra-sg1.global.ssl.fastly.net/embed/index.html?vid=11056641&autoplay=1&mute=0"},
            {LiveTvChannel.MY_8TV, "https://live-xtra-sg1.global.ssl.fastly.net/embed/index.html?vid=11056645&autoplay=1&mute=0"},
            {LiveTvChannel.MY_DramaSangatTV, "https://live-xtra-sg1.global.ssl.fastly.net/embed/index.html?vid=11056648&autoplay=1&mute=0"}
        };

        /// <summary>
        /// Serializes a LiveTvContent for the chosen channel, filling only Url and Script.
        /// </summary>
        public static string GenerateNewLiveTvFile(LiveTvChannel channel)
        {
            // Throws KeyNotFoundException for a channel with no entry, which includes None.
            string url = LiveTvChannelLinks[channel];

            StringWriter writer = new StringWriter();
            XmlSerializer ser = new XmlSerializer(typeof(LiveTvContent));
            // The script depends on the link's host. Links on the host shared by the first eight
            // channels get a call to the player's play method after 2000 ms; every other link gets
            // an empty Script.
            ser.Serialize(writer, new LiveTvContent
            {
                Url = url,
                Script = url.StartsWith("https://rtm-player.glueapi.io") ? "setTimeout(function() { window.gluePlayer.api.play(); }, 2000);" :
                         url.StartsWith("https://live-xtra-sg1.global.ssl.fastly.net") ? "" : ""
            });
            return writer.ToString();
        }

        /// <summary>
        /// Uses the same format as the live items, with a fixed embed link. Script starts playback
        /// of every video element on the page, and ResumeScript rewinds each one to time 0 without
        /// calling play. PauseScript and InputScript stay null and so are absent from the XML.
        /// </summary>
        public static string GenerateNewYoutubeFile()
        {
            StringWriter writer = new StringWriter();
            XmlSerializer ser = new XmlSerializer(typeof(LiveTvContent));
            ser.Serialize(writer, new LiveTvContent
            {
                Url = "https://www.youtube.com/embed/KGZBx3FQ_Ps?autoplay=1",
                Script = @"var vv = document.getElementsByTagName('video'); for (var i = 0; i < vv.length; i++) { vv[i].play(); }",
                ResumeScript = @"var vv = document.getElementsByTagName('video'); for (var i = 0; i < vv.length; i++) { vv[i].currentTime = 0; }"
            });
            return writer.ToString();
        }

        /// <summary>
        /// A fresh random GUID followed by a fixed suffix, so each call returns a different value.
        /// </summary>
        public static string GenerateNewUwpxFile()
        {
            return Guid.NewGuid().ToString() + "_cfvbge1rrm8ja";
        }

        /// <summary>
        /// The content is a fixed path to an executable.
        /// </summary>
        public static string GenerateNewEx3File()
        {
            return "C:\\Windows\\notepad.exe";
        }
    }
}
