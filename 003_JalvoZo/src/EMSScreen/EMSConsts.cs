/*
 * Builds the player's file-system locations from the folder that holds the running executable, and
 * defines the plain data records for displays, screen settings and text messages. Most folders are
 * resolved one level above that startup folder through a "\.." segment. A parallel Staging tree
 * mirrors the Schedule, Playlist, Media, Audio and Plugin folders. Every method is static and
 * stateless, and each call rebuilds its string from Application.StartupPath.
 */
namespace EMSScreen
{
    using System.Windows.Forms;

	public class EMSConsts
	{
		/// <summary>
		/// Resolved against the startup folder itself by GetScreenDescriptor, not against its
		/// parent like the data folders.
		/// </summary>
		public const string SCREEN_DESCRIPTOR = "ems_screen.xml";
		public const string DATABASE_FILE = "DB\\EmsPlay.mdb";
		public const string LOCAL_DATASCHEMA = "DB\\EmsPlay.xml";
		public const string SCHEDULE_FOLDER = "Schedule\\";
		public const string MEDIA_FOLDER = "Media\\";
        public const string AUDIO_FOLDER = "Audio\\";
		public const string PLAYLIST_FOLDER = "Playlist\\";
		public const string STAGING_FOLDER = "Staging\\";
		public const string PLUGIN_FOLDER = "Plugin\\";
		public const string CODEC_FOLDER = "Codec\\";
		public const string PPT_PREFIX = "ppt";
		public const string PREVIEW_FILE = "..\\Webcon\\preview.jpg";
		public const string REGISTRY_PATH = "SharedLinks";

		public static string GetStagingSchedulePath()
		{
			// Staging paths mirror the live paths under an extra Staging level and keep the
			// trailing backslash, so a file name can be appended directly.
			return Application.StartupPath + "\\..\\Staging\\Schedule\\";
		}

		public static string GetStagingPlaylistPath()
		{
			return Application.StartupPath + "\\..\\Staging\\Playlist\\";
		}

		public static string GetStagingMediaPath()
		{
			return Application.StartupPath + "\\..\\Staging\\Media\\";
		}

        public static string GetStagingAudioPath()
        {
            return Application.StartupPath + "\\..\\Staging\\Audio\\";
        }

        public static string GetStagingPluginPath()
		{
			return Application.StartupPath + "\\..\\Staging\\Plugin\\";
		}

		public static string GetStagingPath()
		{
			return Application.StartupPath + "\\..\\Staging\\";
		}

        // GET BASE PATH WHERE THE SCREEN.EXE IS RUN
        public static string GetBasePath()
        {
            // Unlike the folder getters, this result has no trailing backslash.
            return Application.StartupPath + "\\..";
        }

		public static string GetPluginTempPath(string playerID)
		{
            // The startup path is placed inside the format pattern before formatting, so playerID
            // "001-002-003" yields "<startup>\..\Temp-001-002-003".
            return string.Format(Application.StartupPath + "\\..\\Temp-{0}", playerID);
		}

		public static string GetCodecPath()
		{
			return Application.StartupPath + "\\..\\Codec\\";
		}

		public static string GetScreenDescriptor()
		{
            return System.IO.Path.Combine(Application.StartupPath, EMSConsts.SCREEN_DESCRIPTOR);
		}

		/// <summary>
		/// Takes the parent directory by stripping the last path segment rather than appending
		/// "..", so a startup folder of C:\Ems\Bin gives C:\Ems\DB\EmsPlay.xml.
		/// </summary>
		public static string GetLocalDataSchemaPath()
		{
            // multiple instance in 1 computer
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Application.StartupPath),
                                          EMSConsts.LOCAL_DATASCHEMA);
		}

		public static string GetSchedulePath()
		{
			return Application.StartupPath + "\\..\\Schedule\\";
		}

		public static string GetPlaylistPath()
		{
			return Application.StartupPath + "\\..\\Playlist\\";
		}

		public static string GetPluginPath()
		{
			return Application.StartupPath + "\\..\\Plugin\\";
		}

		public static string GetMediaPath()
		{
			return Application.StartupPath + "\\..\\Media\\";
		}

        public static string GetAudioPath()
        {
            return Application.StartupPath + "\\..\\Audio\\";
        }

        public static string GetPptCacheFolder(string strFile)
		{
			// Prefixes the name with "__" inside the Media folder, so "deck.ppt" gives
			// "<startup>\..\Media\__deck.ppt" with no trailing backslash.
			return GetMediaPath() + "__" + strFile;
		}

		public static string GetRelativePluginPath()
		{
			// This path is relative, so Windows resolves it against the current working directory
			// rather than the startup folder.
			return "..\\Plugin\\";
		}
	}

    public class DisplayInfo
    {
        public int DisplayGroupID {get; set;}
        public int DisplayID {get; set;}
        public int PlayerID {get; set;}
        public string DisplayName {get; set;}

		public string GetPlayerID()
		{
            // Splits the number into three groups of up to three digits each. For example,
            // 12345678 becomes 12, 345 and 678, which formats as "012-345-678". A value of
            // 1000000000 or more widens the first group, so 1234567890 gives "1234-567-890".
            return string.Format("{0:000}-{1:000}-{2:000}", PlayerID / 1000000, ((PlayerID / 1000) % 1000), PlayerID % 1000);
		}

        
    }

    /// <summary>
    /// Window placement, a background colour held as separate R, G and B bytes, TCP and COM
    /// settings, and preload and audio options for one screen, all held as public fields.
    /// </summary>
    public class ScreenDescriptor
    {
		public string ScrName;
		public int WinScrIndex;
		public int Left;
		public int Top;
		public int Width;
		public int Height;
		public byte BackColorR;
		public byte BackColorG;
		public byte BackColorB;
		public string TcpHostname;
		public int TcpPortNo;
		public byte ComPort;
		public bool RestartOnPublish;
		public int LiveCaptureTimerDelay;
		public bool KillViaTakenPort; // true = kill screen that uses the port, false = just quit
		public bool QuitIfPortTaken;  // if port taken, quit also (ignored if KillViaTakenPort = true)
		public string AudioEndPoint;  // audio endpoint to mute & unmute
		public bool AudioMuted;  // should audio be muted
		public bool PreloadRetainIfRepeat;  // does preloading retains if playlist repeat    
		public bool PreloadPostponeConstruct;
		public int PreloadPostponeSize;
		public string CommandServer; // socket server address

		public string ProjectCode; // added to database, for project upload
	}


	public class AlphaMessage
	{
		public int m_MessageID;	 // ID number int 7
		public string m_Message; // Text to be displayed nvarchar 100
		public string m_Color; // #CC1100 nvarchar 10
		public string m_Font; // Arial,14 nvarchar 20
		public string m_Mode; // ‘I’  -ime, ‘R’ -olling, ‘L’ -oop nvarchar 10
		public string m_Special; // ’M’ -ultiple, 'S' -ingle nvarchar 10
		public string m_Position; // ’T’ -op ’B’ -ottom ’S’ -crolling nvarchar 10
	
		/// <summary>
		/// Each property reads and writes its m_ field directly with no checks, so the field and
		/// its property always hold the same value.
		/// </summary>
		public int MessageID { get { return m_MessageID;} set {m_MessageID = value;} }
		public string Message { get { return m_Message;} set {m_Message = value;} }
		public string Color { get { return m_Color;} set {m_Color = value;} }
		public string Font { get { return m_Font;} set {m_Font = value;} }
		public string Mode { get { return m_Mode;} set {m_Mode = value;} }
		public string Special { get { return m_Special;} set {m_Special = value;} }
		public string Position { get { return m_Position;} set {m_Position = value;} }
	}
}
