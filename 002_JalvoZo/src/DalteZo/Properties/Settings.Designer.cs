namespace DalteZo.Properties {
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.8.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public Settings() {
        }
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("X-position of the Monitor window if ScreenIndex is -1")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("400")]
        public int X {
            get {
                return ((int)(this["X"]));
            }
            set {
                this["X"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("Y-position of the Monitor window if ScreenIndex is -1")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Y {
            get {
                return ((int)(this["Y"]));
            }
            set {
                this["Y"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("Command line parameters to pass to EmsScreen.exe")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Parameters {
            get {
                return ((string)(this["Parameters"]));
            }
            set {
                this["Parameters"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("The port number that Monitor can connect, to send commands to Player. Used with " +
            "CommandServer")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("7070")]
        public int CommandPort {
            get {
                return ((int)(this["CommandPort"]));
            }
            set {
                this["CommandPort"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("The address that Monitor can connect, to send commands to Player. Used with Comman" +
            "dPort")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("127.0.0.1")]
        public string CommandServer {
            get {
                return ((string)(this["CommandServer"]));
            }
            set {
                this["CommandServer"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("The timeout used when Monitor sends commands to Player at CommandServer and Comman" +
            "dPort. Also determines how long Monitor will wait for a reply before restarting" +
            " Player.")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2000")]
        public int CommandTimeout {
            get {
                return ((int)(this["CommandTimeout"]));
            }
            set {
                this["CommandTimeout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("The screen on which to position the Monitor window. If a valid ScreenIndex is prov" +
            "ided, the Monitor window will be positioned automatically within the screen base" +
            "d on Gravity. Use -1 set Monitor window at X and Y position. First ScreenIndex i" +
            "s 0, Second is 1 and so on.")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ScreenIndex {
            get {
                return ((int)(this["ScreenIndex"]));
            }
            set {
                this["ScreenIndex"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("N=North (Top Center), NE = North East (Top Right), NW = North West (Top Left), E " +
            "= East (Middle Right), W = (Middle Left), S = South (Bottom Center), SE = South " +
            "East (Bottom Right), SW = South West (Bottom Left), Z = Middle Center. Only used" +
            " when ScreenIndex is valid.")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SE")]
        public string Gravity {
            get {
                return ((string)(this["Gravity"]));
            }
            set {
                this["Gravity"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("The interval between attempts to ping Player, to identify if Player should be re" +
            "started. In milliseconds. Must be less than PreviewInterval")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000")]
        public int RefreshInterval {
            get {
                return ((int)(this["RefreshInterval"]));
            }
            set {
                this["RefreshInterval"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("True = Enable automatical pulling of files from Staging in Command Center. False " +
            "= Disabled.")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool EnablePull {
            get {
                return ((bool)(this["EnablePull"]));
            }
            set {
                this["EnablePull"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("Pull from -P PullPort PullUser@PullServer:PullPort/PullFolder")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("127.0.0.1")]
        public string PullServer {
            get {
                return ((string)(this["PullServer"]));
            }
            set {
                this["PullServer"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("Pull from -P PullPort PullUser@PullServer:PullPort/PullFolder")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("21")]
        public int PullPort {
            get {
                return ((int)(this["PullPort"]));
            }
            set {
                this["PullPort"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("Pull from -P PullPort PullUser@PullServer:PullPort/PullFolder")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("staging1")]
        public string PullUser {
            get {
                return ((string)(this["PullUser"]));
            }
            set {
                this["PullUser"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("Pull from -P PullPort PullUser@PullServer:PullPort/PullFolder")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("********")]
        public string PullPassword {
            get {
                return ((string)(this["PullPassword"]));
            }
            set {
                this["PullPassword"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("Pull from -P PullPort PullUser@PullServer:PullPort/PullFolder")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PullFolder {
            get {
                return ((string)(this["PullFolder"]));
            }
            set {
                this["PullFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("The interval between attempts to pull from server. In milliseconds.")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int PullInterval {
            get {
                return ((int)(this["PullInterval"]));
            }
            set {
                this["PullInterval"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("The full path to the Staging folder, which will contain all files downloaded from" +
            " PullServer and waiting to be published.")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("C:\\EMS-DEV\\EMS-COMMAND\\WorkFolder\\DISPLAY_GROUP_1\\Staging")]
        public string StagingFolder {
            get {
                return ((string)(this["StagingFolder"]));
            }
            set {
                this["StagingFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("The full path to the Player root folder, which will contain all files Player file" +
            "s, including the Media, Schedule, Playlist and Staging folders.")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("C:\\EMS-DEV\\EMS-COMMAND\\WorkFolder\\DISPLAY_GROUP_1\\Staging")]
        public string LiveFolder {
            get {
                return ((string)(this["LiveFolder"]));
            }
            set {
                this["LiveFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("List of URLs to ping to test for Internet connection.")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
<ArrayOfString xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <string>http://www.google.com</string>
  <string>http://www.amazon.com</string>
</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection PingList {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["PingList"]));
            }
            set {
                this["PingList"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("True = Show taskbar icon. False = No taskbar icon.")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowIcon {
            get {
                return ((bool)(this["ShowIcon"]));
            }
            set {
                this["ShowIcon"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("The interval between attempts to generate preview image (screenshot) of player. In" +
            " milliseconds. Must be more than RefreshInterval. Actual interval is the smalle" +
            "st mutltiple of RefreshInterval.")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public int PreviewInterval {
            get {
                return ((int)(this["PreviewInterval"]));
            }
            set {
                this["PreviewInterval"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("The full path to the screenshot that will be generated for preview.")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("C:\\EMS-DEV\\EMS-PLAYER\\Webcon\\Preview.jpg")]
        public string PreviewFile {
            get {
                return ((string)(this["PreviewFile"]));
            }
            set {
                this["PreviewFile"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("The address of the destination server to upload generated preview image.")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("127.0.0.1")]
        public string PreviewServer {
            get {
                return ((string)(this["PreviewServer"]));
            }
            set {
                this["PreviewServer"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("The port of the destination server to upload generated preview image.")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("21")]
        public int PreviewPort {
            get {
                return ((int)(this["PreviewPort"]));
            }
            set {
                this["PreviewPort"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("The user to login to the destination server to upload generated preview image.")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("staging1")]
        public string PreviewUser {
            get {
                return ((string)(this["PreviewUser"]));
            }
            set {
                this["PreviewUser"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("The password to login to the destination server to upload generated preview image" +
            ".")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("********")]
        public string PreviewPassword {
            get {
                return ((string)(this["PreviewPassword"]));
            }
            set {
                this["PreviewPassword"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("True = Enable auto deployment of new player EXE files from PullServer.")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoUpdate {
            get {
                return ((bool)(this["AutoUpdate"]));
            }
            set {
                this["AutoUpdate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("The full path to a local folder to store downloaded Player EXE files before deplo" +
            "ying.")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("C:\\EMS-DEV\\EMS-COMMAND\\WorkFolder\\DISPLAY_GROUP_1\\Staging")]
        public string TempPath {
            get {
                return ((string)(this["TempPath"]));
            }
            set {
                this["TempPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("Full path to EmsScreen.exe, including the executable file name")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("C:\\EMS-DEV\\EMS-PLAYER\\Player\\EmsScreen.exe")]
        public string Executable {
            get {
                return ((string)(this["Executable"]));
            }
            set {
                this["Executable"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("The HTTP/HTTPS URL of the server that records Monitor and Player status. {0} is r" +
            "eplaced with the Player ID, {1} is replaced with memory usage and {2} is replaced" +
            " with CPU execution time.")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://status-server.example/Ping.ashx?PlayerID={0}&Memory={1}&Time={2}")]
        public string PingUrl {
            get {
                return ((string)(this["PingUrl"]));
            }
            set {
                this["PingUrl"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("The full path to the file that stores the Player ID.")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("C:\\EMS-DEV\\EMS-PLAYER\\Monitor\\bin\\Player.txt")]
        public string PlayerFile {
            get {
                return ((string)(this["PlayerFile"]));
            }
            set {
                this["PlayerFile"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("The HTTP/HTTPS URL of the server that can register for a new Player ID. {0} is re" +
            "placed with the Player ID and {1} is replaced with the player name.")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://status-server.example/Register.ashx?PlayerID={0}&Name={1}")]
        public string SetupUrl {
            get {
                return ((string)(this["SetupUrl"]));
            }
            set {
                this["SetupUrl"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("True = Use playlist named according to player ID. False = Use playlist as provid" +
            "ed by the Schedule.")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PerDisplay {
            get {
                return ((bool)(this["PerDisplay"]));
            }
            set {
                this["PerDisplay"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("True = Start Player if ping to player fails. False = Do NOT start player when pin" +
            "g to player fails.")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutoRestartPlayer {
            get {
                return ((bool)(this["AutoRestartPlayer"]));
            }
            set {
                this["AutoRestartPlayer"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("The type of window to display for Monitor. NORMAL = Normal window, INVISIBLE = H" +
            "idden, MINI = Small icon")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Invisible")]
        public string DisplayMode {
            get {
                return ((string)(this["DisplayMode"]));
            }
            set {
                this["DisplayMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FtpKeepAlive {
            get {
                return ((bool)(this["FtpKeepAlive"]));
            }
            set {
                this["FtpKeepAlive"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("True = No preview generated. False = Screenshot are captured according to PreviewI" +
            "nterval for preview that is uploaded to the preview server.")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DisablePreview {
            get {
                return ((bool)(this["DisablePreview"]));
            }
            set {
                this["DisablePreview"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FtpOverTls")]
        public global::DalteZo.FtpModeType FtpMode {
            get {
                return ((global::DalteZo.FtpModeType)(this["FtpMode"]));
            }
            set {
                this["FtpMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("The interval to wait after starting a player before starting to ping for the play" +
            "er. In milliseconds.")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30000")]
        public int RestartCoolOff {
            get {
                return ((int)(this["RestartCoolOff"]));
            }
            set {
                this["RestartCoolOff"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FtpCertHash {
            get {
                return ((string)(this["FtpCertHash"]));
            }
            set {
                this["FtpCertHash"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ClickToClose {
            get {
                return ((bool)(this["ClickToClose"]));
            }
            set {
                this["ClickToClose"] = value;
            }
        }
    }
}
