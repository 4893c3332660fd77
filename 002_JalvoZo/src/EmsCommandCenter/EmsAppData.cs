/*
 * Holds process-wide settings in static fields and builds the SQL Server connection strings the
 * program uses. Settings files are found by joining StartupPath with fixed file names.
 * GetDbConnString and GetMasterConnString read server, port, database and credentials from such a
 * file through TELLERA.AppRegistry. A stored DPAPI-protected password goes through Decrypt, which
 * reverses Encrypt only on the same computer with the same ENTROPY. CreateDatabase reads the main
 * settings file, connects to master, and runs three SQL batches in a fixed order to create,
 * populate and finalize the database named there. Every field is static, so a value assigned
 * anywhere is seen by every caller in the process.
 */
namespace EmsCommandCenter
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using EmsLicenseBox;
    using JalvoZo.Models;

    /// <summary> Contains hard-coded app settings </summary>
    public static class EmsAppData
    {
        #region Variables

        // Version of server (stored in database per Batch slide)
        public static int ServerVersion;
        /// <summary>
        /// Captured once, when the class is first used, from the process working directory, which
        /// need not be the executable's folder. Every Get...SettingsFile method joins onto the
        /// current value at call time, so reassigning this field redirects all of them. Example:
        /// with a working directory of C:\App, GetFbsSettingsFile returns C:\App\FbsSettings.xml.
        /// </summary>
        public static string StartupPath = Directory.GetCurrentDirectory();
        /// <summary>
        /// Database UserID
        /// </summary>
        public static int UserID = 0;
        /// <summary>
        /// Starts as an empty string rather than null, so string operations on it need no null
        /// check before it is assigned.
        /// </summary>
        public static string UserName = "";
        public static string UserFullName = "";
        /// <summary>
        /// Zero until assigned; nothing in this class reads or validates it.
        /// </summary>
        public static int ActiveCompanyID = 0;
        /// <summary>
        /// The flags from here down are plain mutable switches with starting values only. This
        /// class never reads them, so their effect depends entirely on the callers that test them.
        /// </summary>
        public static bool LegacyPublish = false;
        public static bool NewUiEnabled = true;
        /// <summary>
        /// Of the product switches, only this one and NewUiEnabled start true; every other feature
        /// flag starts false until set.
        /// </summary>
        public static bool IsEmsEnabled = true;
        public static bool IsFbsEnabled = false;
        public static bool IsFbs2Enabled = false;
        public static bool IsCmsEnabled = false;
        public static bool IsDtdEnabled = false;
        public static bool IsCfsEnabled = false;
        public static bool IsFasEnabled = false;
        public static bool IsKpjEnabled = false;
        public static bool ExtendedQueueEnabled = false;
        public static bool EnableMultiPublish = false;
        /// <summary>
        /// Starts false, like the other mode switches around it; nothing in this class changes it.
        /// </summary>
        public static bool ConfigureOnly = false;
        /// <summary>
        /// Read on every GetSettingsFile call rather than cached. Changing it before calling
        /// GetSettingsFile, the parameterless GetDbConnString or CreateDatabase changes which file
        /// all three read. It may be a bare name or a relative path, since Path.Combine joins it
        /// onto StartupPath.
        /// </summary>
        public static string ConfigurationFileName = "EmsCommandSettings.xml";

        /// <summary>
        /// Has no initializer, so it is null until something assigns a list; enumerating it before
        /// then throws NullReferenceException.
        /// </summary>
        public static List<CompanyBase> Companies;

        /// <summary>
        /// Passed, as UTF-8 bytes, as the optional entropy to both ProtectedData.Protect and
        /// Unprotect. Values stored with one entropy cannot be read with another, so changing this
        /// text makes every EncryptedPassword already saved in a settings file fail to decrypt.
        /// </summary>
        private const string ENTROPY = "EMS COMMAND";

        #region Configuration File Keys

        /// <summary>
        /// Names of entries looked up in a settings file through TELLERA.AppRegistry. Renaming any
        /// constant changes which entry is read, so existing files would stop matching.
        /// </summary>
        public const string SERVER_KEY = "Server";
        public const string PORT_KEY = "Port";
        public const string DATABASE_KEY = "Database";
        public const string USER_KEY = "Username";
        /// <summary>
        /// Holds a Base64 DPAPI blob produced by Encrypt. Both connection-string builders check
        /// this key before OLD_PASSWORD_KEY, so when a file has both entries the encrypted one
        /// wins.
        /// </summary>
        public const string PASSWORD_KEY = "EncryptedPassword";
        /// <summary>
        /// Holds a password stored as plain text. It is consulted only when EncryptedPassword is
        /// absent, and its value goes into the connection string unchanged, with no Decrypt call.
        /// </summary>
        public const string OLD_PASSWORD_KEY = "Password";
        /// <summary>
        /// Keys from here down are not read by any method in this class; they only name entries for
        /// other readers of the settings file.
        /// </summary>
        public const string WORK_FOLDER_KEY = "WorkFolder";
        public const string ARCHIVE_FOLDER_KEY = "ArchiveFolder";
        public const string AUDIT_FOLDER_KEY = "AuditFolder";
        public const string PLAYER_EXECUTABLE_FOLDER_KEY = "PlayerExecutableFolder";
        public const string MONITOR_EXECUTABLE_FOLDER_KEY = "MonitorExecutableFolder";
        public const string COMMAND_SERVER_ADDRESS_KEY = "CommandServerAddress";
        public const string DOMAIN_KEY = "Domain";
        public const string MEDIA_CONVERTER_EXECUTABLE = "MediaConverterExecutable";
        public const string MEDIA_CONVERTER_PARAMETERS = "MediaConverterParameters";
        public const string THEME_KEY = "Theme";

        /// <summary>
        /// Standard SQL Server TCP port. The connection-string builders never insert it themselves:
        /// when Port is blank they emit the server name alone, and the client library's own default
        /// applies.
        /// </summary>
        public const int DEFAULT_MSSQL_PORT = 1433;

        #endregion

        #region Widget Plugins

        /// <summary>
        /// Executable file names for widget plugins, kept as bare names with no folder; callers
        /// must combine them with a directory before starting them.
        /// </summary>
        public const string CLOCK_PLUGIN = "ClockPlugin.exe";
        public const string DIRECTORY_DISPLAY_PLUGIN = "DirectoryDisplayPlugin.exe";
        public const string QUEUE_DISPLAY_PLUGIN = "QueueDisplayPlugin.exe";
        public const string GRID_PLUGIN = "GridPlugin.exe";

        #endregion

        #endregion //variables

        #region Paths

        /// <summary>
        /// Configuration file name
        /// </summary>
        /// <returns></returns>
        public static string GetSettingsFile()
        {
            // Recomputed on each call from the current StartupPath and ConfigurationFileName. With
            // the defaults it yields the working directory joined with EmsCommandSettings.xml.
            return Path.Combine(StartupPath, ConfigurationFileName);
        }

        /// <summary>
        /// Unlike GetSettingsFile, this and the following path methods use a fixed file name that
        /// no field can change; only StartupPath moves them.
        /// </summary>
        public static string GetFbsSettingsFile()
        {
            // Example: StartupPath D:\Ems gives D:\Ems\FbsSettings.xml.
            return Path.Combine(StartupPath, "FbsSettings.xml");
        }

        /// <summary>
        /// Same pattern as the other path helpers: StartupPath joined with a constant file name,
        /// and no check that the file exists.
        /// </summary>
        public static string GetDtdSettingsFile()
        {
            // The file may be missing; callers must handle that when they open the path.
            return Path.Combine(StartupPath, "DtdSettings.xml");
        }

        /// <summary>
        /// Follows the same pattern, StartupPath joined with a constant name.
        /// </summary>
        public static string GetCfsSettingsFile()
        {
            // Evaluated at call time, so it tracks later changes to StartupPath.
            return Path.Combine(StartupPath, "CfsSettings.xml");
        }

        /// <summary>
        /// Same pattern: a constant name under StartupPath.
        /// </summary>
        public static string GetFasSettingsFile()
        {
            // No existence check is made here either.
            return Path.Combine(StartupPath, "FasSettings.xml");
        }

        /// <summary>
        /// Last of the fixed-name helpers, built the same way as the others.
        /// </summary>
        public static string GetKpjSettingsFile()
        {
            // Example: StartupPath C:\App gives C:\App\KpjSettings.xml.
            return Path.Combine(StartupPath, "KpjSettings.xml");
        }

        #endregion

        #region Cryptography

        /// <summary> Encrypt plain text using DPAPI. </summary>
        /// <param name="plainText">Plain text to encrypt</param>
        /// <returns>Encrypted string</returns>
        /// <remarks>Make sure to add: using System.Text; using System.Security.Cryptography;</remarks>
        public static string Encrypt(string plainText)
        {
            // return empty if nothing provided
            if (String.IsNullOrEmpty(plainText)) { return ""; }

            // Pipeline: the text becomes UTF-8 bytes, DPAPI protects them with ENTROPY as extra
            // entropy, and the blob becomes Base64 so it can sit in an XML settings value.
            // LocalMachine scope ties the result to this computer, not to the user: any account on
            // the same machine can reverse it with the same entropy, but another machine cannot.
            // Protection adds random salt, so encrypting the same password twice gives different
            // strings, and equality of ciphertexts cannot test equality of passwords.
            return Convert.ToBase64String(
                ProtectedData.Protect(
                    Encoding.UTF8.GetBytes(plainText),
                    Encoding.UTF8.GetBytes(ENTROPY),
                    DataProtectionScope.LocalMachine));
        }

        /// <summary> Using DPAPI to decrypt data. </summary>
        /// <param name="cipherText">Encrypted text</param>
        /// <returns></returns>
        /// <remarks>Make sure to add: using System.Text; using System.Security.Cryptography;</remarks>
        public static string Decrypt(string cipherText)
        {
            // return empty if nothing provided
            if (String.IsNullOrEmpty(cipherText)) { return ""; }

            // Exact reverse of Encrypt: Base64 to bytes, DPAPI unprotect with the same ENTROPY and
            // LocalMachine scope, then UTF-8 to text. Input that is not valid Base64 throws
            // FormatException. A blob made on another computer, or with different entropy, throws
            // CryptographicException; neither is caught here, so the exception reaches the caller
            // of GetDbConnString or GetMasterConnString.
            return Encoding.UTF8.GetString(
               ProtectedData.Unprotect(
                   Convert.FromBase64String(cipherText),
                   Encoding.UTF8.GetBytes(ENTROPY),
                   DataProtectionScope.LocalMachine));
        }

        #endregion

        #region Database Connection String

        /// <summary> String to connect to database </summary>
        /// <returns></returns>
        public static string GetDbConnString(string file)
        {
            // A new AppRegistry is built on each call, so edits to the file are seen by the next
            // call with no caching in this class.
            var registry = new TELLERA.AppRegistry(file);

            // optional port number
            string server = registry.GetAppSetting(EmsAppData.SERVER_KEY);
            // A non-empty Port is appended after a comma, the SQL Server client syntax for an
            // explicit TCP port. Example: Server SRV1 and Port 1500 give SRV1,1500; with Port
            // empty the server name stays SRV1.
            string port = registry.GetAppSetting(EmsAppData.PORT_KEY);
            if (!string.IsNullOrEmpty(port))
                server += "," + port;

            // Three mutually exclusive cases, tried in order: encrypted password, then plain
            // password, then integrated security. In both password forms User ID comes from the
            // Username key. Values are inserted with string.Format and no escaping, so a semicolon
            // inside a value would be read by the client as the start of another keyword.
            if (registry.ContainsAppSetting(EmsAppData.PASSWORD_KEY))
                return string.Format("Server={0};Database={1};User ID={2};Password={3}",
                    server,
                    registry.GetAppSetting(EmsAppData.DATABASE_KEY),
                    registry.GetAppSetting(EmsAppData.USER_KEY),
                    Decrypt(registry.GetAppSetting(EmsAppData.PASSWORD_KEY)));
            else if (registry.ContainsAppSetting(EmsAppData.OLD_PASSWORD_KEY))
                return string.Format("Server={0};Database={1};User ID={2};Password={3}",
                    server,
                    registry.GetAppSetting(EmsAppData.DATABASE_KEY),
                    registry.GetAppSetting(EmsAppData.USER_KEY),
                    registry.GetAppSetting(EmsAppData.OLD_PASSWORD_KEY));
            // Windows authentication if no password key is present
            else
                return string.Format("Server={0};Database={1};Integrated Security=SSPI",
                    server,
                    registry.GetAppSetting(EmsAppData.DATABASE_KEY));
        }

        /// <summary>
        /// Convenience overload that reads the main settings file at GetSettingsFile, so it follows
        /// StartupPath and ConfigurationFileName as they are when it is called.
        /// </summary>
        public static string GetDbConnString()
        {
            // Example: with the defaults, Server SRV1, Database EMS and no password keys, this
            // returns Server=SRV1;Database=EMS;Integrated Security=SSPI.
            return GetDbConnString(GetSettingsFile());
        }

        /// <summary>
        /// Returns true only after all three batches ran without an exception; any failure is
        /// logged and gives false. No transaction spans the batches, so when a later batch fails,
        /// whatever the earlier ones created stays on the server.
        /// </summary>
        public static bool CreateDatabase()
        {
            // Always reads the main settings file. The database name, server and credentials all
            // come from that one file, read once here.
            var registry = new TELLERA.AppRegistry(GetSettingsFile());
            // The catch below covers failures while building the connection string, opening the
            // connection and running each batch. The AppRegistry constructed above is outside the
            // try, so an exception there reaches the caller instead.
            try
            {
                // The connection targets master because the database to create does not exist yet.
                // The using block disposes the connection on every path, including after an
                // exception.
                using (SqlConnection db = new SqlConnection(GetMasterConnString(registry)))
                {
                    // Kept unescaped for ChangeDatabase, which takes a plain name; the two escaped
                    // copies below serve the two quoting styles inside the SQL text.
                    string oldDatabase = registry.GetAppSetting(EmsAppData.DATABASE_KEY);
                    // Doubling ] lets the name sit inside square-bracket identifiers. Example: a]b
                    // becomes a]]b, so [a]]b] still names a]b. A null name falls back to an empty
                    // string.
                    string bracketedDatabase = (oldDatabase ?? "").Replace("]", "]]");
                    // Doubling single quotes lets the name sit inside the N'...' literal given to
                    // sp_db_vardecimal_storage_format. Example: O'Neil becomes O''Neil.
                    string quotedDatabase = (oldDatabase ?? "").Replace("'", "''");

                    // Opened only after the names are escaped, so a failure in these steps never
                    // leaves a half-used connection.
                    db.Open();
                    // First batch, run in master: creates the database, turns on full-text
                    // indexing only when the server reports it is installed, then sets each
                    // database option. The {0} slots take the bracket-escaped name and the single
                    // {1} slot takes the quote-escaped name.
                    SqlCommand comm = new SqlCommand(
                        String.Format(@"
/****** Object:  Database [{0}]    Script Date: 08-Apr-19 4:15:47 PM ******/
CREATE DATABASE [{0}];
IF (1 = FULLTEXTSERVICEPROPERTY('IsFullTextInstalled'))
begin
    EXEC [{0}].[dbo].[sp_fulltext_database] @action = 'enable'
end
;
ALTER DATABASE [{0}] SET ANSI_NULL_DEFAULT OFF 
;
ALTER DATABASE [{0}] SET ANSI_NULLS OFF 
;
ALTER DATABASE [{0}] SET ANSI_PADDING OFF 
;
ALTER DATABASE [{0}] SET ANSI_WARNINGS OFF 
;
ALTER DATABASE [{0}] SET ARITHABORT OFF 
;
ALTER DATABASE [{0}] SET AUTO_CLOSE OFF 
;
ALTER DATABASE [{0}] SET AUTO_SHRINK OFF 
;
ALTER DATABASE [{0}] SET AUTO_UPDATE_STATISTICS ON 
;
ALTER DATABASE [{0}] SET CURSOR_CLOSE_ON_COMMIT OFF 
;
ALTER DATABASE [{0}] SET CURSOR_DEFAULT  GLOBAL 
;
ALTER DATABASE [{0}] SET CONCAT_NULL_YIELDS_NULL OFF 
;
ALTER DATABASE [{0}] SET NUMERIC_ROUNDABORT OFF 
;
ALTER DATABASE [{0}] SET QUOTED_IDENTIFIER OFF 
;
ALTER DATABASE [{0}] SET RECURSIVE_TRIGGERS OFF 
;
ALTER DATABASE [{0}] SET DISABLE_BROKER 
;
ALTER DATABASE [{0}] SET AUTO_UPDATE_STATISTICS_ASYNC OFF 
;
ALTER DATABASE [{0}] SET DATE_CORRELATION_OPTIMIZATION OFF 
;
ALTER DATABASE [{0}] SET TRUSTWORTHY OFF 
;
ALTER DATABASE [{0}] SET ALLOW_SNAPSHOT_ISOLATION OFF 
;
ALTER DATABASE [{0}] SET PARAMETERIZATION SIMPLE 
;
ALTER DATABASE [{0}] SET READ_COMMITTED_SNAPSHOT OFF 
;
ALTER DATABASE [{0}] SET HONOR_BROKER_PRIORITY OFF 
;
ALTER DATABASE [{0}] SET RECOVERY FULL 
;
ALTER DATABASE [{0}] SET MULTI_USER 
;
ALTER DATABASE [{0}] SET PAGE_VERIFY CHECKSUM  
;
ALTER DATABASE [{0}] SET DB_CHAINING OFF 
;
ALTER DATABASE [{0}] SET FILESTREAM( NON_TRANSACTED_ACCESS = OFF ) 
;
ALTER DATABASE [{0}] SET TARGET_RECOVERY_TIME = 60 SECONDS 
;
ALTER DATABASE [{0}] SET DELAYED_DURABILITY = DISABLED 
;
EXEC sys.sp_db_vardecimal_storage_format N'{1}', N'ON'
;
ALTER DATABASE [{0}] SET QUERY_STORE = OFF
;", bracketedDatabase, quotedDatabase), db);
                    // CREATE DATABASE fails here if a database of that name already exists, so the
                    // method ends in the catch with false and creates no tables.
                    comm.ExecuteNonQuery();

                    // Switches the open session into the new database by its unescaped name. The
                    // next batch's ALTER DATABASE SCOPED CONFIGURATION statements and its
                    // unqualified [dbo] table names act on whichever database is current, so this
                    // step must come first.
                    db.ChangeDatabase(oldDatabase);
                    // Second batch, run inside the new database: scoped settings, then every
                    // table, then seed rows, column defaults and column descriptions. The same
                    // SqlCommand is reused, so it stays bound to the open connection. In this
                    // verbatim string each doubled double quote becomes one double quote in the
                    // SQL text. IDENTITY_INSERT is switched on around each seeded row that gives
                    // an explicit ID, which lets seeded rows point at one another, such as User
                    // and AccessPower rows referring to AccessGroupID 1.
                    comm.CommandText = String.Format(@"
ALTER DATABASE SCOPED CONFIGURATION SET IDENTITY_CACHE = ON;
;
ALTER DATABASE SCOPED CONFIGURATION SET LEGACY_CARDINALITY_ESTIMATION = OFF;
;
ALTER DATABASE SCOPED CONFIGURATION FOR SECONDARY SET LEGACY_CARDINALITY_ESTIMATION = PRIMARY;
;
ALTER DATABASE SCOPED CONFIGURATION SET MAXDOP = 0;
;
ALTER DATABASE SCOPED CONFIGURATION FOR SECONDARY SET MAXDOP = PRIMARY;
;
ALTER DATABASE SCOPED CONFIGURATION SET PARAMETER_SNIFFING = ON;
;
ALTER DATABASE SCOPED CONFIGURATION FOR SECONDARY SET PARAMETER_SNIFFING = PRIMARY;
;
ALTER DATABASE SCOPED CONFIGURATION SET QUERY_OPTIMIZER_HOTFIXES = OFF;
;
ALTER DATABASE SCOPED CONFIGURATION FOR SECONDARY SET QUERY_OPTIMIZER_HOTFIXES = PRIMARY;
;
/****** Object:  Table [dbo].[AccessGroup]    Script Date: 08-Apr-19 4:15:47 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[AccessGroup](
	[AccessGroupID] [int] IDENTITY(1,1) NOT NULL,
	[AccessGroupName] [nvarchar](max) NOT NULL,
	[EmsAccess] [bit] NOT NULL,
	[FbsAccess] [bit] NOT NULL,
	[CfsAccess] [bit] NOT NULL,
	[DtdAccess] [bit] NOT NULL,
	[FasAccess] [bit] NOT NULL,
	[KpjAccess] [bit] NOT NULL,
	[CmsAccess] [bit] NULL,
 CONSTRAINT [PK_AccessGroup] PRIMARY KEY CLUSTERED 
(
	[AccessGroupID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[AccessPower]    Script Date: 08-Apr-19 4:15:48 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[AccessPower](
	[AccessGroupID] [int] NOT NULL,
	[Command] [nvarchar](64) NOT NULL,
	[Flags] [nvarchar](max) NOT NULL,
 CONSTRAINT [PK_AccessPower_1] PRIMARY KEY CLUSTERED 
(
	[AccessGroupID] ASC,
	[Command] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[Amenity]    Script Date: 08-Apr-19 4:15:48 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Amenity](
	[AmenityID] [int] IDENTITY(1,1) NOT NULL,
	[AmenityName] [nvarchar](max) NOT NULL,
	[Sequence] [int] NOT NULL,
	[Image] [nvarchar](max) NULL,
	[Width] [int] NOT NULL,
	[Height] [int] NOT NULL,
	[DirectoryID] [int] NULL,
 CONSTRAINT [PK_Amenity] PRIMARY KEY CLUSTERED 
(
	[AmenityID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[AmenityLocation]    Script Date: 08-Apr-19 4:15:48 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[AmenityLocation](
	[AmenityLocationID] [int] IDENTITY(1,1) NOT NULL,
	[AmenityID] [int] NOT NULL,
	[MapID] [int] NOT NULL,
	[X] [int] NOT NULL,
	[Y] [int] NOT NULL,
 CONSTRAINT [PK_AmenityLocation] PRIMARY KEY CLUSTERED 
(
	[AmenityLocationID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY]
;
/****** Object:  Table [dbo].[Answer]    Script Date: 08-Apr-19 4:15:48 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Answer](
	[QuestionID] [int] NOT NULL,
	[AnswerID] [int] IDENTITY(1,1) NOT NULL,
	[Sequence] [int] NOT NULL,
	[AnswerCode] [nvarchar](max) NOT NULL,
	[AnswerText] [nvarchar](max) NOT NULL,
	[ValidFrom] [datetime] NOT NULL,
	[ValidTill] [datetime] NULL,
	[SkipCount] [int] NOT NULL,
 CONSTRAINT [PK_Answer] PRIMARY KEY CLUSTERED 
(
	[AnswerID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[Batch]    Script Date: 08-Apr-19 4:15:48 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Batch](
	[BatchID] [int] IDENTITY(1,1) NOT NULL,
	[BatchName] [nvarchar](max) NOT NULL,
	[BatchDesc] [nvarchar](max) NOT NULL,
	[ValidFrom] [datetime] NOT NULL,
	[ValidTill] [datetime] NULL,
	[LockToSession] [bit] NOT NULL,
	[AutoNext] [bit] NOT NULL,
	[EnableSlides] [bit] NOT NULL,
	[TimeoutDuration] [int] NOT NULL,
 CONSTRAINT [PK_Batch] PRIMARY KEY CLUSTERED 
(
	[BatchID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[Booker]    Script Date: 08-Apr-19 4:15:48 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Booker](
	[BookerID] [int] IDENTITY(1,1) NOT NULL,
	[BookerName] [nvarchar](max) NULL,
	[Department] [nvarchar](max) NULL,
	[Company] [nvarchar](max) NULL,
	[Tel1] [nvarchar](max) NULL,
	[Tel2] [nvarchar](max) NULL,
	[Mobile] [nvarchar](max) NULL,
	[Fax] [nvarchar](max) NULL,
	[Email] [nvarchar](max) NULL,
	[StaffRef] [nvarchar](max) NULL,
 CONSTRAINT [PK_Booker] PRIMARY KEY CLUSTERED 
(
	[BookerID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[Branch]    Script Date: 08-Apr-19 4:15:48 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Branch](
	[BranchID] [int] IDENTITY(1,1) NOT NULL,
	[BranchCode] [nvarchar](max) NOT NULL,
	[BranchName] [nvarchar](max) NOT NULL,
	[Deleted] [bit] NOT NULL,
	[Address] [nvarchar](max) NOT NULL,
	[Port] [int] NOT NULL,
 CONSTRAINT [PK_Branch] PRIMARY KEY CLUSTERED 
(
	[BranchID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[Category]    Script Date: 08-Apr-19 4:15:48 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Category](
	[CategoryID] [int] IDENTITY(1,1) NOT NULL,
	[CategoryName] [nvarchar](max) NOT NULL,
	[ParentID] [int] NULL,
	[Sequence] [int] NOT NULL,
	[DirectoryID] [int] NULL,
 CONSTRAINT [PK_Category] PRIMARY KEY CLUSTERED 
(
	[CategoryID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[ConfirmationHistory]    Script Date: 08-Apr-19 4:15:48 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[ConfirmationHistory](
	[ConfirmationID] [int] IDENTITY(1,1) NOT NULL,
	[ConfirmationDate] [datetime] NULL,
	[Remarks] [nvarchar](max) NULL,
	[UserID] [int] NULL,
	[EventID] [int] NULL,
	[Status] [int] NULL,
 CONSTRAINT [PK_ConfirmationHistory] PRIMARY KEY CLUSTERED 
(
	[ConfirmationID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[Contact]    Script Date: 08-Apr-19 4:15:48 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Contact](
	[BranchID] [int] NOT NULL,
	[CounterID] [int] NOT NULL,
	[SessionID] [int] NOT NULL,
	[QuestionID] [int] NOT NULL,
	[ContactName] [nvarchar](max) NOT NULL,
	[ContactPhone] [nvarchar](max) NOT NULL,
	[ContactEmail] [nvarchar](max) NOT NULL,
	[AnswerTime] [datetime] NOT NULL,
	[AnswerText] [nvarchar](max) NULL,
 CONSTRAINT [PK_Contact] PRIMARY KEY CLUSTERED 
(
	[SessionID] ASC,
	[QuestionID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[Counter]    Script Date: 08-Apr-19 4:15:48 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Counter](
	[BranchID] [int] NOT NULL,
	[CounterID] [int] IDENTITY(1,1) NOT NULL,
	[CounterCode] [nvarchar](max) NOT NULL,
	[CounterName] [nvarchar](max) NOT NULL,
	[Deleted] [bit] NOT NULL,
	[Address] [nvarchar](max) NOT NULL,
	[Port] [int] NOT NULL,
	[BatchID] [int] NOT NULL,
	[UserID] [int] NULL,
	[TicketNumber] [nvarchar](max) NULL,
	[SessionID] [int] NULL,
	[WelcomeMessage] [nvarchar](max) NULL,
 CONSTRAINT [PK_Counter_1] PRIMARY KEY CLUSTERED 
(
	[CounterID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[Directory]    Script Date: 08-Apr-19 4:15:48 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Directory](
	[DirectoryID] [int] IDENTITY(1,1) NOT NULL,
	[DirectoryCode] [nvarchar](max) NOT NULL,
	[DirectoryDescription] [nvarchar](max) NOT NULL,
	[FileName] [nvarchar](max) NOT NULL,
 CONSTRAINT [PK_Directory] PRIMARY KEY CLUSTERED 
(
	[DirectoryID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[Display]    Script Date: 08-Apr-19 4:15:48 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Display](
	[DisplayID] [int] IDENTITY(1,1) NOT NULL,
	[DisplayGroupID] [int] NULL,
	[DisplayName] [nvarchar](50) NULL,
	[ControlHost] [nvarchar](100) NULL,
	[ControlPort] [int] NULL,
	[ControlUid] [nvarchar](50) NULL,
	[ControlPwd] [nvarchar](100) NULL,
	[WebconHost] [nvarchar](100) NULL,
	[WebconPort] [int] NULL,
	[FtpUid] [nvarchar](50) NULL,
	[FtpPwd] [nvarchar](100) NULL,
	[FtpPort] [int] NULL,
	[SortOrder] [int] NOT NULL,
	[DefaultPlaylist] [nvarchar](max) NULL,
	[PlayerID] [int] NULL,
	[DisplayAddress] [nvarchar](max) NULL,
	[LastPing] [datetime] NULL,
	[LogInterval] [int] NULL,
	[NextLog] [datetime] NULL,
	[DisplayVersion] [int] NULL,
	[MonitorVersion] [int] NULL,
	[MessageStatus] [int] NULL,
	[TeamviewerID] [nvarchar](20) NULL,
	[TeamviewerPwd] [nvarchar](20) NULL,
 CONSTRAINT [PK_Player] PRIMARY KEY CLUSTERED 
(
	[DisplayID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[DisplayGroup]    Script Date: 08-Apr-19 4:15:48 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[DisplayGroup](
	[DisplayGroupID] [int] IDENTITY(1,1) NOT NULL,
	[GroupName] [nvarchar](50) NULL,
	[Description] [ntext] NULL,
	[DefaultWidth] [int] NOT NULL,
	[DefaultHeight] [int] NOT NULL,
	[DefaultColumns] [int] NOT NULL,
	[DefaultRows] [int] NOT NULL,
	[OverridingPlaylist] [varchar](max) NULL,
	[OverridingInterval] [int] NULL,
	[X] [int] NULL,
	[Y] [int] NULL,
	[MapID] [int] NULL,
	[DirectoryID] [int] NULL,
 CONSTRAINT [PK_PlayerGroup] PRIMARY KEY CLUSTERED 
(
	[DisplayGroupID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[Email]    Script Date: 08-Apr-19 4:15:48 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Email](
	[EmailID] [int] IDENTITY(1,1) NOT NULL,
	[EventID] [int] NOT NULL,
	[Sender] [nvarchar](max) NOT NULL,
	[Recepient] [nvarchar](max) NOT NULL,
	[Subject] [nvarchar](max) NOT NULL,
	[Body] [nvarchar](max) NOT NULL,
	[Sent] [datetime] NULL,
 CONSTRAINT [PK_Email] PRIMARY KEY CLUSTERED 
(
	[EmailID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[Event]    Script Date: 08-Apr-19 4:15:48 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Event](
	[EventID] [int] IDENTITY(1,1) NOT NULL,
	[FacilityID] [int] NOT NULL,
	[BookerID] [int] NOT NULL,
	[UserID] [int] NOT NULL,
	[Title] [nvarchar](max) NULL,
	[Description] [nvarchar](max) NULL,
	[Pax] [int] NOT NULL,
	[RoomArrangement] [int] NOT NULL,
	[Stationery] [nvarchar](max) NULL,
	[OtherStationery] [nvarchar](max) NULL,
	[AVA] [nvarchar](max) NULL,
	[OtherAVA] [nvarchar](max) NULL,
	[Refreshment] [nvarchar](max) NULL,
	[OtherRefreshment] [nvarchar](max) NULL,
	[Remarks] [nvarchar](max) NULL,
	[Reschedules] [int] NOT NULL,
	[RCNo] [nvarchar](max) NULL,
	[ACNo] [nvarchar](max) NULL,
	[ExtendedTime] [bit] NOT NULL,
	[BeginTime] [datetime] NULL,
	[EndTime] [datetime] NULL,
	[ReminderDate] [datetime] NULL,
	[CancelDate] [datetime] NULL,
	[CancelReason] [nvarchar](max) NULL,
	[ScheduleID] [int] NULL,
	[SiteFile] [nvarchar](max) NULL,
	[ConfirmationDate] [datetime] NULL,
	[ConfirmationRemarks] [nvarchar](max) NULL,
	[PlaylistFile] [nvarchar](max) NULL,
	[Title2] [nvarchar](max) NULL,
 CONSTRAINT [PK_Event] PRIMARY KEY CLUSTERED 
(
	[EventID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[ExtraVar]    Script Date: 08-Apr-19 4:15:49 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[ExtraVar](
	[VarID] [int] IDENTITY(1,1) NOT NULL,
	[VarType] [nvarchar](max) NOT NULL,
	[ItemID] [int] NOT NULL,
	[VarName] [nvarchar](max) NOT NULL,
	[VarValue] [nvarchar](max) NOT NULL,
 CONSTRAINT [PK_ExtraVar] PRIMARY KEY CLUSTERED 
(
	[VarID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[Facility]    Script Date: 08-Apr-19 4:15:49 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Facility](
	[FacilityID] [int] IDENTITY(1,1) NOT NULL,
	[FacName] [nvarchar](max) NULL,
	[FacType] [int] NOT NULL,
	[Capacity] [int] NOT NULL,
	[Floor] [nvarchar](max) NULL,
	[Wing] [nvarchar](max) NULL,
	[Description] [nvarchar](max) NULL,
	[FacImage] [nvarchar](max) NULL,
	[X] [int] NULL,
	[Y] [int] NULL,
	[Width] [int] NULL,
	[Height] [int] NULL,
	[MapID] [int] NOT NULL,
	[MapX] [int] NOT NULL,
	[MapY] [int] NOT NULL,
	[MiniX] [int] NULL,
	[MiniY] [int] NULL,
	[DisplayID] [int] NULL,
	[Rate] [int] NULL,
	[DisplayGroupID] [int] NULL,
 CONSTRAINT [PK_Facility] PRIMARY KEY CLUSTERED 
(
	[FacilityID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[Feedback]    Script Date: 08-Apr-19 4:15:49 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Feedback](
	[BranchID] [int] NOT NULL,
	[CounterID] [int] NOT NULL,
	[SessionID] [int] NOT NULL,
	[QuestionID] [int] NOT NULL,
	[AnswerTime] [datetime] NOT NULL,
	[AnswerID] [int] NULL,
	[AnswerText] [nvarchar](max) NULL,
 CONSTRAINT [PK_Feedback] PRIMARY KEY CLUSTERED 
(
	[SessionID] ASC,
	[QuestionID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[ImageFile]    Script Date: 08-Apr-19 4:15:49 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[ImageFile](
	[ImageID] [int] IDENTITY(1,1) NOT NULL,
	[EventID] [int] NOT NULL,
	[FileName] [nvarchar](max) NOT NULL,
	[Extension] [nvarchar](max) NOT NULL,
 CONSTRAINT [PK_ImageFile] PRIMARY KEY CLUSTERED 
(
	[ImageID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[Language]    Script Date: 08-Apr-19 4:15:49 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Language](
	[LanguageID] [int] IDENTITY(1,1) NOT NULL,
	[LanguageCode] [nvarchar](max) NOT NULL,
	[LanguageName] [nvarchar](max) NOT NULL,
 CONSTRAINT [PK_Language] PRIMARY KEY CLUSTERED 
(
	[LanguageID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[Listener]    Script Date: 08-Apr-19 4:15:49 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Listener](
	[BranchID] [int] NOT NULL,
	[ListenerID] [int] IDENTITY(1,1) NOT NULL,
	[UnitName] [nvarchar](max) NOT NULL,
	[DeviceType] [int] NOT NULL,
 CONSTRAINT [PK_Table_1] PRIMARY KEY CLUSTERED 
(
	[ListenerID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[Map]    Script Date: 08-Apr-19 4:15:49 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Map](
	[MapID] [int] IDENTITY(1,1) NOT NULL,
	[MapName] [nvarchar](max) NULL,
	[Sequence] [int] NULL,
	[MapImage] [nvarchar](max) NULL,
	[MiniImage] [nvarchar](max) NULL,
	[X] [int] NULL,
	[Y] [int] NULL,
	[Width] [int] NULL,
	[Height] [int] NULL,
	[MiniX] [int] NULL,
	[MiniY] [int] NULL,
	[MiniWidth] [int] NULL,
	[MiniHeight] [int] NULL,
	[DirectoryID] [int] NULL,
 CONSTRAINT [PK_Map] PRIMARY KEY CLUSTERED 
(
	[MapID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[Options]    Script Date: 08-Apr-19 4:15:49 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Options](
	[OptionID] [int] IDENTITY(1,1) NOT NULL,
	[DbVersion] [int] NOT NULL,
	[DefaultBegin] [datetime] NOT NULL,
	[DefaultEnd] [datetime] NOT NULL,
	[ExpiryInterval] [int] NOT NULL,
	[ReminderInterval] [int] NULL,
	[SmtpServer] [nvarchar](max) NULL,
	[SmtpPort] [int] NULL,
	[SmtpFrom] [nvarchar](max) NULL,
	[SmtpUser] [nvarchar](max) NULL,
	[SmtpPassword] [nvarchar](max) NULL,
	[ReminderTemplate] [nvarchar](max) NULL,
	[ExpiryTemplate] [nvarchar](max) NULL,
	[ConfirmationTemplate] [nvarchar](max) NULL,
	[DefaultConfirm] [bit] NOT NULL,
 CONSTRAINT [PK_Options] PRIMARY KEY CLUSTERED 
(
	[OptionID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[Ping]    Script Date: 08-Apr-19 4:15:49 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Ping](
	[PingID] [int] IDENTITY(1,1) NOT NULL,
	[DisplayID] [int] NOT NULL,
	[PingTime] [datetime] NOT NULL,
	[MemoryUsage] [bigint] NOT NULL,
	[ProcessorTime] [bigint] NOT NULL,
	[DisplayAddress] [nvarchar](max) NOT NULL,
 CONSTRAINT [PK_Ping] PRIMARY KEY CLUSTERED 
(
	[PingID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[Question]    Script Date: 08-Apr-19 4:15:49 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Question](
	[BatchID] [int] NOT NULL,
	[QuestionID] [int] IDENTITY(1,1) NOT NULL,
	[Sequence] [int] NOT NULL,
	[QuestionType] [int] NOT NULL,
	[QuestionCode] [nvarchar](max) NOT NULL,
	[QuestionText] [nvarchar](max) NOT NULL,
	[ValidFrom] [datetime] NOT NULL,
	[ValidTill] [datetime] NULL,
 CONSTRAINT [PK_Question] PRIMARY KEY CLUSTERED 
(
	[QuestionID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[RoomArrangement]    Script Date: 08-Apr-19 4:15:49 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[RoomArrangement](
	[RoomArrangementID] [int] IDENTITY(1,1) NOT NULL,
	[Arrangement] [nvarchar](max) NOT NULL,
 CONSTRAINT [PK_RoomArrangement] PRIMARY KEY CLUSTERED 
(
	[RoomArrangementID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[Schedule]    Script Date: 08-Apr-19 4:15:49 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Schedule](
	[ScheduleID] [int] IDENTITY(1,1) NOT NULL,
	[DisplayGroupID] [int] NULL,
	[PlayList] [nvarchar](255) NULL,
	[Enabled] [bit] NULL,
	[Priority] [int] NULL,
	[Description] [ntext] NULL,
	[StartDate] [datetime] NULL,
	[StopDate] [datetime] NULL,
	[StartTime] [datetime] NULL,
	[StopTime] [datetime] NULL,
	[Recurrence] [int] NULL,
	[RecurSkip] [int] NULL,
	[RecurDayOfWeek] [int] NULL,
	[RecurDayOfMonth] [int] NULL,
	[RecurOrder] [int] NULL,
	[RecurMonth] [int] NULL,
	[UserID] [int] NULL,
	[TouchTimeout] [int] NOT NULL,
	[ScheduleName] [nvarchar](max) NULL,
 CONSTRAINT [PK_Schedule] PRIMARY KEY CLUSTERED 
(
	[ScheduleID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[ScheduleDisplay]    Script Date: 08-Apr-19 4:15:49 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[ScheduleDisplay](
	[ScheduleID] [int] NOT NULL,
	[DisplayID] [int] NOT NULL,
	[Enabled] [bit] NOT NULL,
	[Playlist] [nvarchar](255) NULL,
 CONSTRAINT [PK_ScheduleDisplay_1] PRIMARY KEY CLUSTERED 
(
	[ScheduleID] ASC,
	[DisplayID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY]
;
/****** Object:  Table [dbo].[Session]    Script Date: 08-Apr-19 4:15:49 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Session](
	[BranchID] [int] NOT NULL,
	[CounterID] [int] NOT NULL,
	[SessionID] [int] IDENTITY(1,1) NOT NULL,
	[StartTime] [datetime] NOT NULL,
	[TicketNumber] [nvarchar](max) NOT NULL,
	[BatchID] [int] NOT NULL,
	[CustomerName] [nvarchar](max) NULL,
	[CustomerPhone] [nvarchar](max) NULL,
	[CustomerEmail] [nvarchar](max) NULL,
	[UserID] [int] NULL,
 CONSTRAINT [PK_Session] PRIMARY KEY CLUSTERED 
(
	[SessionID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[Slide]    Script Date: 08-Apr-19 4:15:49 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Slide](
	[BranchID] [int] NOT NULL,
	[SlideID] [int] IDENTITY(1,1) NOT NULL,
	[SlideName] [nvarchar](max) NOT NULL,
	[SlideExtension] [nvarchar](max) NOT NULL,
 CONSTRAINT [PK_Slide] PRIMARY KEY CLUSTERED 
(
	[SlideID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[Tenant]    Script Date: 08-Apr-19 4:15:49 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Tenant](
	[TenantID] [int] IDENTITY(1,1) NOT NULL,
	[TenantName] [nvarchar](max) NOT NULL,
	[LocationNumber] [nvarchar](max) NOT NULL,
	[Description] [nvarchar](max) NOT NULL,
	[Image] [nvarchar](max) NULL,
	[ImageX] [int] NOT NULL,
	[ImageY] [int] NOT NULL,
	[ImageWidth] [int] NOT NULL,
	[ImageHeight] [int] NOT NULL,
	[X] [int] NOT NULL,
	[Y] [int] NOT NULL,
	[MapID] [int] NOT NULL,
	[Keywords] [nvarchar](max) NOT NULL,
	[CategoryID] [int] NULL,
	[DirectoryID] [int] NULL,
 CONSTRAINT [PK_Tenant] PRIMARY KEY CLUSTERED 
(
	[TenantID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[TenantImage]    Script Date: 08-Apr-19 4:15:49 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[TenantImage](
	[TenantImageID] [int] IDENTITY(1,1) NOT NULL,
	[TenantID] [int] NOT NULL,
	[TenantImageValue] [nvarchar](max) NOT NULL,
	[Description] [nvarchar](max) NULL,
 CONSTRAINT [PK_TenantImage] PRIMARY KEY CLUSTERED 
(
	[TenantImageID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[TranslatedAnswer]    Script Date: 08-Apr-19 4:15:49 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[TranslatedAnswer](
	[TranslatedAnswerID] [int] IDENTITY(1,1) NOT NULL,
	[AnswerID] [int] NOT NULL,
	[Language] [nvarchar](max) NOT NULL,
	[AnswerText] [nvarchar](max) NOT NULL,
 CONSTRAINT [PK_TranslatedAnswer_1] PRIMARY KEY CLUSTERED 
(
	[TranslatedAnswerID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[TranslatedQuestion]    Script Date: 08-Apr-19 4:15:49 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[TranslatedQuestion](
	[TranslatedQuestionID] [int] IDENTITY(1,1) NOT NULL,
	[QuestionID] [int] NOT NULL,
	[Language] [nvarchar](max) NOT NULL,
	[QuestionText] [nvarchar](max) NOT NULL,
 CONSTRAINT [PK_TranslatedQuestion_1] PRIMARY KEY CLUSTERED 
(
	[TranslatedQuestionID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
/****** Object:  Table [dbo].[Upgrade]    Script Date: 08-Apr-19 4:15:50 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Upgrade](
	[DbVersion] [int] NOT NULL
) ON [PRIMARY]
;
/****** Object:  Table [dbo].[User]    Script Date: 08-Apr-19 4:15:50 PM ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[User](
	[UserID] [int] IDENTITY(1,1) NOT NULL,
	[StaffName] [nvarchar](max) NULL,
	[StaffRef] [nvarchar](max) NULL,
	[Username] [nvarchar](max) NULL,
	[Pwd] [nvarchar](max) NULL,
	[LastLogin] [datetime] NULL,
	[Disabled] [bit] NULL,
	[AccessGroupID] [int] NOT NULL,
 CONSTRAINT [PK_User] PRIMARY KEY CLUSTERED 
(
	[UserID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
;
SET IDENTITY_INSERT [dbo].[AccessGroup] ON 
;
INSERT [dbo].[AccessGroup] ([AccessGroupID], [AccessGroupName], [EmsAccess], [FbsAccess], [CfsAccess], [DtdAccess], [FasAccess], [KpjAccess], [CmsAccess]) VALUES (1, N'SUPER USER', 1, 0, 0, 0, 0, 0, 0)
;
SET IDENTITY_INSERT [dbo].[AccessGroup] OFF
;
INSERT [dbo].[AccessPower] ([AccessGroupID], [Command], [Flags]) VALUES (1, N'CONFIG_OPTIONS', N'EM')
;
INSERT [dbo].[AccessPower] ([AccessGroupID], [Command], [Flags]) VALUES (1, N'FORCE_LOGIN', N'')
;
INSERT [dbo].[AccessPower] ([AccessGroupID], [Command], [Flags]) VALUES (1, N'MANAGE_ACCESS', N'AED')
;
INSERT [dbo].[AccessPower] ([AccessGroupID], [Command], [Flags]) VALUES (1, N'MANAGE_BATCH', N'AED')
;
INSERT [dbo].[AccessPower] ([AccessGroupID], [Command], [Flags]) VALUES (1, N'MANAGE_BOOKER', N'AED')
;
INSERT [dbo].[AccessPower] ([AccessGroupID], [Command], [Flags]) VALUES (1, N'MANAGE_CONTENT', N'')
;
INSERT [dbo].[AccessPower] ([AccessGroupID], [Command], [Flags]) VALUES (1, N'MANAGE_COUNTER', N'AED')
;
INSERT [dbo].[AccessPower] ([AccessGroupID], [Command], [Flags]) VALUES (1, N'MANAGE_DISPLAY', N'AED')
;
INSERT [dbo].[AccessPower] ([AccessGroupID], [Command], [Flags]) VALUES (1, N'MANAGE_DISPLAY_GROUP', N'AED')
;
INSERT [dbo].[AccessPower] ([AccessGroupID], [Command], [Flags]) VALUES (1, N'MANAGE_EVENT', N'AED')
;
INSERT [dbo].[AccessPower] ([AccessGroupID], [Command], [Flags]) VALUES (1, N'MANAGE_FACILITY', N'AED')
;
INSERT [dbo].[AccessPower] ([AccessGroupID], [Command], [Flags]) VALUES (1, N'MANAGE_MEDIA', N'AED')
;
INSERT [dbo].[AccessPower] ([AccessGroupID], [Command], [Flags]) VALUES (1, N'MANAGE_QUESTION', N'AED')
;
INSERT [dbo].[AccessPower] ([AccessGroupID], [Command], [Flags]) VALUES (1, N'MANAGE_SLIDE', N'AED')
;
INSERT [dbo].[AccessPower] ([AccessGroupID], [Command], [Flags]) VALUES (1, N'MANAGE_USER', N'AED')
;
INSERT [dbo].[AccessPower] ([AccessGroupID], [Command], [Flags]) VALUES (1, N'PREVIEW_DISPLAY', N'')
;
INSERT [dbo].[AccessPower] ([AccessGroupID], [Command], [Flags]) VALUES (1, N'PUBLISH_MEDIA', N'')
;
INSERT [dbo].[AccessPower] ([AccessGroupID], [Command], [Flags]) VALUES (1, N'REPORT_EVENT', N'')
;
INSERT [dbo].[AccessPower] ([AccessGroupID], [Command], [Flags]) VALUES (1, N'REPORT_MEDIA', N'')
;
INSERT [dbo].[AccessPower] ([AccessGroupID], [Command], [Flags]) VALUES (1, N'VIEW_DASHBOARD', N'')
;
INSERT [dbo].[AccessPower] ([AccessGroupID], [Command], [Flags]) VALUES (1, N'VIEW_REPORT', N'')
;
SET IDENTITY_INSERT [dbo].[Directory] ON 
;
INSERT [dbo].[Directory] ([DirectoryID], [DirectoryCode], [DirectoryDescription], [FileName]) VALUES (1, N'DEFAULT-1', N'Default Directory 1', N'DtdXml.xml')
;
SET IDENTITY_INSERT [dbo].[Directory] OFF
;
SET IDENTITY_INSERT [dbo].[Language] ON 
;
INSERT [dbo].[Language] ([LanguageID], [LanguageCode], [LanguageName]) VALUES (1, N'EN', N'English')
;
SET IDENTITY_INSERT [dbo].[Language] OFF
;
SET IDENTITY_INSERT [dbo].[Options] ON 
;
INSERT [dbo].[Options] ([OptionID], [DbVersion], [DefaultBegin], [DefaultEnd], [ExpiryInterval], [ReminderInterval], [SmtpServer], [SmtpPort], [SmtpFrom], [SmtpUser], [SmtpPassword], [ReminderTemplate], [ExpiryTemplate], [ConfirmationTemplate], [DefaultConfirm]) VALUES (1, 8, CAST(N'2014-09-05T09:00:00.000' AS DateTime), CAST(N'2014-09-05T18:00:00.000' AS DateTime), 0, 0, N'', 0, N'', N'', N'', N'', N'', N'', 1)
;
SET IDENTITY_INSERT [dbo].[Options] OFF
;
INSERT [dbo].[Upgrade] ([DbVersion]) VALUES (26)
;
SET IDENTITY_INSERT [dbo].[User] ON 
;
INSERT [dbo].[User] ([UserID], [StaffName], [StaffRef], [Username], [Pwd], [LastLogin], [Disabled], [AccessGroupID]) VALUES (1, N'Default user', N'', N'ems', N'ems', CAST(N'2016-10-03T09:23:57.820' AS DateTime), NULL, 1)
;
SET IDENTITY_INSERT [dbo].[User] OFF
;
ALTER TABLE [dbo].[Answer] ADD  CONSTRAINT [DF_Answer_ValidFrom]  DEFAULT (getdate()) FOR [ValidFrom]
;
ALTER TABLE [dbo].[Answer] ADD  CONSTRAINT [DF_Answer_SkipCount]  DEFAULT ((0)) FOR [SkipCount]
;
ALTER TABLE [dbo].[Event] ADD  CONSTRAINT [DF_Event_Pax]  DEFAULT ((0)) FOR [Pax]
;
ALTER TABLE [dbo].[Event] ADD  CONSTRAINT [DF_Event_RoomArrangement]  DEFAULT ((1)) FOR [RoomArrangement]
;
ALTER TABLE [dbo].[Event] ADD  CONSTRAINT [DF_Event_Reschedules]  DEFAULT ((0)) FOR [Reschedules]
;
ALTER TABLE [dbo].[Event] ADD  CONSTRAINT [DF_Event_ExtendedTime]  DEFAULT ((0)) FOR [ExtendedTime]
;
ALTER TABLE [dbo].[Facility] ADD  CONSTRAINT [DF_Facility_FacType]  DEFAULT ((0)) FOR [FacType]
;
ALTER TABLE [dbo].[Options] ADD  CONSTRAINT [DF_Options_ReminderInterval]  DEFAULT ((0)) FOR [ReminderInterval]
;
ALTER TABLE [dbo].[Options] ADD  CONSTRAINT [DF_Options_SmtpPort]  DEFAULT ((25)) FOR [SmtpPort]
;
ALTER TABLE [dbo].[Question] ADD  CONSTRAINT [DF_Question_ValidFrom]  DEFAULT (getdate()) FOR [ValidFrom]
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Last transaction recorded by which user' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Event', @level2type=N'COLUMN',@level2name=N'UserID'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Number of attendees' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Event', @level2type=N'COLUMN',@level2name=N'Pax'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'1:Island 2:Classroom 3:U-Shape 4:Meeting 5:Lecture Style' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Event', @level2type=N'COLUMN',@level2name=N'RoomArrangement'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Bitmap ""MarkerPen|WritingPaper|MaskingTape|FlipChart|DirectionalSignage|Rostrum""' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Event', @level2type=N'COLUMN',@level2name=N'Stationery'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Bitmap ""LCDProjector|OHP|TV/VCR|Microphones""' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Event', @level2type=N'COLUMN',@level2name=N'AVA'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Bitmap ""MorningBreak|Lunch|AfternoonBreak|MineralWater""' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Event', @level2type=N'COLUMN',@level2name=N'Refreshment'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Number of times this event has been moved' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Event', @level2type=N'COLUMN',@level2name=N'Reschedules'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Normal hours: 8:30am-5:30pm, extended hours: 5:30pm-11:30pm' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Event', @level2type=N'COLUMN',@level2name=N'ExtendedTime'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Date & time event begins' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Event', @level2type=N'COLUMN',@level2name=N'BeginTime'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Date & time event ends' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Event', @level2type=N'COLUMN',@level2name=N'EndTime'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Date when reminder begins' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Event', @level2type=N'COLUMN',@level2name=N'ReminderDate'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Date & time booker called to cancel event' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Event', @level2type=N'COLUMN',@level2name=N'CancelDate'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Classroom, AVA room, computer room, meeting room, auditorium, lecture theatre' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Facility', @level2type=N'COLUMN',@level2name=N'FacType'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Image/photo of actual facility' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Facility', @level2type=N'COLUMN',@level2name=N'FacImage'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Coords of facility within MapImage - X' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Facility', @level2type=N'COLUMN',@level2name=N'MapX'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Coords of facility within MapImage - Y' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Facility', @level2type=N'COLUMN',@level2name=N'MapY'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Link to playlist file: *.ems' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Schedule', @level2type=N'COLUMN',@level2name=N'PlayList'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Is this record active?' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Schedule', @level2type=N'COLUMN',@level2name=N'Enabled'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'1=idle, 2=medium, 3=high, etc (higher value indicates higher priority)' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Schedule', @level2type=N'COLUMN',@level2name=N'Priority'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'User to type in a simple description' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Schedule', @level2type=N'COLUMN',@level2name=N'Description'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Date this Schedule takes effect' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Schedule', @level2type=N'COLUMN',@level2name=N'StartDate'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Date this Schedule stops taking effect' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Schedule', @level2type=N'COLUMN',@level2name=N'StopDate'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Time to start playing' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Schedule', @level2type=N'COLUMN',@level2name=N'StartTime'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Time to stop playing' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Schedule', @level2type=N'COLUMN',@level2name=N'StopTime'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'0=norecur/onetime, 1=daily, 2=weekly, 3=month, 4=yearly' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Schedule', @level2type=N'COLUMN',@level2name=N'Recurrence'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Every _x_ days' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Schedule', @level2type=N'COLUMN',@level2name=N'RecurSkip'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Bit pattern: sun,mon,tue,...weekday,weekend' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Schedule', @level2type=N'COLUMN',@level2name=N'RecurDayOfWeek'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'xth day of the month' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Schedule', @level2type=N'COLUMN',@level2name=N'RecurDayOfMonth'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'First/second/third/fourth/last of the month' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Schedule', @level2type=N'COLUMN',@level2name=N'RecurOrder'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Jan,Feb,Mac,Apr,...' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Schedule', @level2type=N'COLUMN',@level2name=N'RecurMonth'
;
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'User who created this schedule (optional)' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Schedule', @level2type=N'COLUMN',@level2name=N'UserID'
;
", oldDatabase);
                    // The whole second script goes to the server as one batch. When a statement
                    // fails, the tables created before it remain in the new database, and the
                    // exception skips the final batch.
                    comm.ExecuteNonQuery();

                    // Returns the session to master so the last ALTER DATABASE is issued from
                    // outside the database it changes.
                    db.ChangeDatabase("master");
                    // Third batch: marks the new database read-write, again with the
                    // bracket-escaped name.
                    comm.CommandText = String.Format(@"
ALTER DATABASE [{0}] SET  READ_WRITE 
;
", bracketedDatabase);
                    // After this call every batch has succeeded; the remaining steps only close
                    // the connection and report success.
                    comm.ExecuteNonQuery();

                    // Closes the connection explicitly before returning true; the using block
                    // would also dispose it.
                    db.Close();
                    // True means all three batches ran without an exception; it makes no further
                    // check of the database's contents.
                    return true;
                }
            }
            catch (Exception exc)
            {
                // The exception is logged with the method name and then swallowed, so callers
                // learn of a failure only from the false result.
                Logger.WriteLog("CreateDatabase", exc);
            }
            // Reached only through the catch, since the success path returns inside the using
            // block.
            return false;
        }

        /// <summary>
        /// Builds a connection string for the master database, using the same server and optional
        /// port rules as GetDbConnString. Like that method, it uses integrated security when
        /// neither password key is present.
        /// </summary>
        public static string GetMasterConnString(TELLERA.AppRegistry registry)
        {
            // optional port number
            string server = registry.GetAppSetting(EmsAppData.SERVER_KEY);
            // Port handling matches GetDbConnString: a non-empty value is appended after a comma.
            // Example: SRV1 and 1500 give SRV1,1500.
            string port = registry.GetAppSetting(EmsAppData.PORT_KEY);
            // An empty or missing Port leaves the server name unchanged.
            if (!string.IsNullOrEmpty(port))
                server += "," + port;

            // The Database key is never read here; every branch ends in Database=master, so the
            // connection can be opened before the target database exists. The password precedence
            // and the missing escaping are the same as in GetDbConnString.
            if (registry.ContainsAppSetting(EmsAppData.PASSWORD_KEY))
                return String.Format(
                @"Server={0};User ID={1};Password={2};Database=master",
                   server,
                   registry.GetAppSetting(EmsAppData.USER_KEY),
                   EmsAppData.Decrypt(registry.GetAppSetting(EmsAppData.PASSWORD_KEY))
               );
            else if (registry.ContainsAppSetting(EmsAppData.OLD_PASSWORD_KEY))
                return String.Format(
                @"Server={0};User ID={1};Password={2};Database=master",
                   server,
                   registry.GetAppSetting(EmsAppData.USER_KEY),
                   registry.GetAppSetting(EmsAppData.OLD_PASSWORD_KEY)
               );
            // Windows authentication if no password key is present
            else
                return String.Format(
                @"Server={0};Integrated Security=SSPI;Database=master",
                   server
               );
        }

        #endregion
    }
}
