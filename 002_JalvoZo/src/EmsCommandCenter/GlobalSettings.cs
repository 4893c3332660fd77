/*
 * Holds process-wide configuration in static fields: folder names, the command server base
 * address, and per-module plugin and image settings. LoadSettings fills the main fields from a
 * caller-supplied AppRegistry, optionally awaits EmsUpgradeOperations.SelectRecord, then reads a
 * separate settings file for each module whose EmsAppData flag is on, and finally sets Loaded.
 * Fields keep their initializer values until LoadSettings runs, and a module's fields keep them
 * while that module is disabled. SaveSettings writes back only the two executable folder paths.
 * WebOperations builds its endpoint URLs from CommandServerAddress.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

using TELLERA;

namespace EmsCommandCenter
{
    public class GlobalSettings
    {
        /// <summary>
        /// Fixed folder and subfolder names; unlike the static fields below, these are compile-time
        /// constants and are never read from settings.
        /// </summary>
        public const string STAGING_FOLDER = "Staging";
        public const string SCHEDULE_FOLDER = "Schedule";
        public const string PLAYLIST_FOLDER = "Playlist";
        public const string SPECIFIC_FOLDER = "Specific";
        public const string MEDIA_FOLDER = "Media";
        public const string AUDIO_FOLDER = "Audio";
        public const string PLUGIN_FOLDER = "Plugin";
        public const string TEMP_FOLDER = "Temp";
        public const string EVENTS_SUBFOLDER = "Events";

        /// <summary>
        /// Base URL for server calls; LoadSettings assigns it only when serverLoad is false and a
        /// non-empty CommandServerAddress setting exists, so otherwise it stays null here.
        /// </summary>
        public static string CommandServerAddress = null;
        public static EmsDisplayGroup CurrentDisplayGroup;
        public static string WorkFolder = "";
        public static string ArchiveFolder = "";
        public static string PlayerExecutableFolder = "";
        public static string MonitorExecutableFolder  = "";
        public static string Domain = "";
        public static string MediaConverterExecutable = "";
        public static string MediaConverterParameters = "";
        /// <summary>
        /// Set to true as the last step of LoadSettings, after all enabled module settings are
        /// read; nothing in this class sets it back to false.
        /// </summary>
        public static bool Loaded = false;

        public static string FbsPlaylistPlaceholder = "RoomsDisplay.swf.plugin";

        public static string DtdXmlFileName = "DtdXml.xml";
        public static string DtdPluginSubFolder = "DTD";

        public static string FasPluginSubFolder = "DTD";

        public static string KpjPluginSubFolder = "KPJ";

        public static string CmsPluginSubFolder = "CMS";

        /// <summary>
        /// The FBS image size starts at 400 by 400 and LoadSettings falls back to the same values
        /// when the stored width or height does not parse as an integer.
        /// </summary>
        public static string FbsImageFolder = "";
        public static string FbsContentFolder = "";
        public static int FbsImageWidth = 400;
        public static int FbsImageHeight = 400;

        /// <summary>
        /// CFS defaults; only the image width and height have parse fallbacks in LoadSettings, and
        /// the slide size is not read from settings in this class.
        /// </summary>
        public static string CfsWebFolder = "Cfs";
        public static int CfsImageWidth = 200;
        public static int CfsImageHeight = 300;
        public static int CfsSlideWidth = 715;
        public static int CfsSlideHeight = 392;

        /// <summary>
        /// Opens a fresh AppRegistry on the main settings file, sets only the player and monitor
        /// executable folders, and saves.
        /// </summary>
        public static void SaveSettings()
        {
            AppRegistry registry = new AppRegistry(EmsAppData.GetSettingsFile());
            registry.SetAppSetting("PlayerExecutableFolder", PlayerExecutableFolder);
            registry.SetAppSetting("MonitorExecutableFolder", MonitorExecutableFolder);
            registry.SaveSettings();
        }

        /// <summary>
        /// serverLoad chooses between two paths: false takes the server address from local
        /// settings, true skips that and awaits EmsUpgradeOperations.SelectRecord instead.
        /// </summary>
        public static async Task LoadSettings(AppRegistry registry, bool serverLoad = true)
        {
            WorkFolder = registry.GetAppSetting("WorkFolder");
            ArchiveFolder = registry.GetAppSetting("ArchiveFolder");
            PlayerExecutableFolder = registry.GetAppSetting("PlayerExecutableFolder");
            MonitorExecutableFolder = registry.GetAppSetting("MonitorExecutableFolder");
            AuditTrail.LogFolder = registry.GetAppSetting("AuditFolder");
            // A null or empty audit folder falls back to the relative folder name audit.
            if(string.IsNullOrEmpty(AuditTrail.LogFolder))
            {
                AuditTrail.LogFolder = "audit";
            }
            string commandServerAddress = registry.GetAppSetting("CommandServerAddress");
            if(string.IsNullOrEmpty(commandServerAddress) == false && serverLoad == false)
            {
                CommandServerAddress = commandServerAddress.TrimEnd(new char[] { '/' });
                if (!CommandServerAddress.EndsWith("/api"))
                {
                    CommandServerAddress += "/api";
                }
            }
            
            Domain = registry.GetAppSetting("Domain");
            MediaConverterExecutable = registry.GetAppSetting("MediaConverterExecutable");
            MediaConverterParameters = registry.GetAppSetting("MediaConverterParameters");

            if (serverLoad)
            {
                await EmsUpgradeOperations.SelectRecord();
            }

            if (EmsAppData.IsFbsEnabled)
            {
                AppRegistry registryFbs = new AppRegistry(EmsAppData.GetFbsSettingsFile());
                FbsPlaylistPlaceholder = registryFbs.GetAppSetting("PlaylistPlaceholder");
                FbsImageFolder = registryFbs.GetAppSetting("ImageFolder");
                FbsContentFolder = registryFbs.GetAppSetting("ContentFolder");
                // int.TryParse writes 0 to the out field on failure, so the default has to be
                // restored here; a stored value that parses, even 0, is kept as is.
                if(!int.TryParse(registryFbs.GetAppSetting("ImageWidth"), out FbsImageWidth))
                {
                    FbsImageWidth = 400;
                }
                if (!int.TryParse(registryFbs.GetAppSetting("ImageHeight"), out FbsImageHeight))
                {
                    FbsImageHeight = 400;
                }
            }
            if (EmsAppData.IsDtdEnabled)
            {
                AppRegistry registryDtd = new AppRegistry(EmsAppData.GetDtdSettingsFile());
                DtdXmlFileName = registryDtd.GetAppSetting("XmlFileName");
                DtdPluginSubFolder = registryDtd.GetAppSetting("PluginSubFolder");
            }
            if (EmsAppData.IsFasEnabled)
            {
                AppRegistry registryFas = new AppRegistry(EmsAppData.GetFasSettingsFile());
                FasPluginSubFolder = registryFas.GetAppSetting("PluginSubFolder");
            }
            if (EmsAppData.IsKpjEnabled)
            {
                AppRegistry registryKpj = new AppRegistry(EmsAppData.GetKpjSettingsFile());
                KpjPluginSubFolder = registryKpj.GetAppSetting("PluginSubFolder");
            }
            if (EmsAppData.IsCfsEnabled)
            {
                AppRegistry registryCfs = new AppRegistry(EmsAppData.GetCfsSettingsFile());
                CfsWebFolder = registryCfs.GetAppSetting("WebFolder");
                
                // Same restore-after-failed-parse pattern as the FBS size, with CFS defaults of
                // 200 by 300.
                if(!int.TryParse(registryCfs.GetAppSetting("ImageWidth"), out CfsImageWidth))
                {
                    CfsImageWidth = 200;
                }
                if (!int.TryParse(registryCfs.GetAppSetting("ImageHeight"), out CfsImageHeight))
                {
                    CfsImageHeight = 300;
                }
            }
            Loaded = true;
        }
    }
}
