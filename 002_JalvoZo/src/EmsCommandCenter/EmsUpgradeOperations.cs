/*
 * Brings the application's SQL Server schema up to date by reading a stored version number and
 * running each pending script, in order, from a list whose length is the latest version.
 * SelectRecord reads that number and treats a missing Upgrade table as version 0. UpgradeDatabase
 * compares that number with the list. When SqlOperations.IsLocal is false, nothing is run, and the
 * call succeeds only if the two versions match exactly. Otherwise each pending script and its
 * version update commit together in one transaction per script, so a failure stops the loop with
 * every earlier step already kept.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using JalvoZo.Models;

namespace EmsCommandCenter
{
    /// <summary>
    /// For upgrading EMS database.
    /// </summary>
    public class EmsUpgradeOperations
    {
        /// <summary>
        /// Copies the version column of one result row onto the record. The row is either the first
        /// row the query returned or a detached blank row from NewRow when the query returned none.
        /// In the blank-row case the record gets whatever NewRow puts in the DbVersion column, not
        /// a value read from the database, so the result then depends on how GetInt32 treats that
        /// value.
        /// </summary>
        private static void ReadRecord(EmsUpgrade record, DataRow dr)
        {
            // The column name has to match the alias in SELECT_UPGRADE. Both branches of that
            // query return the value under the name DbVersion, so this lookup uses the same column
            // whether or not the Upgrade table exists.
            record.DbVersion = dr["DbVersion"].GetInt32();
        }

        /// <summary>
        /// Returns the stored version as a new EmsUpgrade. There are three cases: with no Upgrade
        /// table the query yields one row holding 0; with a one-row table it yields that row's
        /// DbVersion; with an existing but empty table it yields no rows, and the record is filled
        /// from a blank row instead. When the table holds several rows, only the first is read.
        /// </summary>
        public static async Task<EmsUpgrade> SelectRecord()
        {
            // A fresh DataSet is made on every call. The code below reads Tables[0] without
            // checking, so the fill has to leave at least one table in the set, or the table
            // indexer throws before any version is read.
            var ds = new DataSet();
            // The query runs through the shared SqlOperations helper, not the dedicated connection
            // that UpgradeDatabase opens later for each script. The text is the fixed
            // SELECT_UPGRADE query with no parameters, so nothing from the caller reaches the SQL.
            await SqlOperations.ReaderFill(ds, SELECT_UPGRADE);
            // The record is created before the loop, so the row path and the empty-result path
            // fill and return the same kind of fresh object, and each caller gets its own
            // instance.
            var record = new EmsUpgrade();
            // The loop only serves to take the first row, since its body returns on the first pass
            // and later rows are never looked at. For example, an Upgrade table that somehow held
            // two rows with 12 and 30 would produce a record with 12, and the upgrade loop would
            // then start at entry 12.
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                // Fills DbVersion from the first row. When the Upgrade table is absent, this row
                // comes from the SELECT 0 branch and carries 0, which makes every upgrade entry
                // pending.
                ReadRecord(record, dr);
                // Returning inside the loop means the blank-row fallback below is used only when
                // the result had zero rows, never as a second read after a real row.
                return record;
            }
            // Reached only when the Upgrade table exists but holds no row. NewRow builds a row
            // shaped like the result table but does not add it to Rows, so the DataSet is
            // unchanged and only the record receives a value.
            ReadRecord(record, ds.Tables[0].NewRow());
            // The record returned here goes through the same comparisons in UpgradeDatabase as one
            // built from a real row. No separate flag tells the caller that the table was empty.
            return record;
        }
        /// <summary>
        /// Looks up INFORMATION_SCHEMA for a base table named Upgrade before reading it, because a
        /// database that has never been upgraded has no such table, and a plain SELECT from it
        /// would fail the whole read. Both branches alias the value as DbVersion, so ReadRecord
        /// sees the same column either way. With no table, version 0 makes every entry of
        /// UPGRADE_TEXT pending, starting with entry [0], which creates the Upgrade table itself.
        /// </summary>
        private static string SELECT_UPGRADE =
@"
IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='BASE TABLE' AND TABLE_NAME='Upgrade')
    SELECT 0 AS DbVersion
ELSE
    SELECT DbVersion FROM Upgrade
";
        #region Upgrade script

        /// <summary>
        /// Ordered upgrade scripts, where entry i moves the database from version i to version i+1.
        /// The array length, 47 entries from [0] to [46], is therefore the latest version, and new
        /// steps must be appended at the end. Because this is an expression-bodied property, every
        /// access builds a new array and re-evaluates the concatenations with
        /// GlobalSettings.DtdXmlFileName and AccessOperations.ROOT_ID. Several entries add a NOT
        /// NULL column with a named default and then drop that default, which fills existing rows
        /// while leaving later inserts to supply the value. Entries [22] and [23] hold only SQL
        /// comments.
        /// </summary>
        private static string[] UPGRADE_TEXT => new string[]
        {
            // [0]:Force version 1 for existing installations
@"
CREATE TABLE [dbo].[Upgrade] (
    [DbVersion] [int] NOT NULL
) ON [PRIMARY];
ALTER TABLE dbo.Schedule ADD
	TouchTimeout int NOT NULL CONSTRAINT DF_Schedule_TouchTimeout DEFAULT 0;
ALTER TABLE dbo.Schedule
	DROP CONSTRAINT DF_Schedule_TouchTimeout;",

            // [1]:Version 2
@"
ALTER TABLE dbo.DisplayGroup ADD
	DefaultWidth int NOT NULL CONSTRAINT DF_DisplayGroup_DefaultWidth DEFAULT 1920,
	DefaultHeight int NOT NULL CONSTRAINT DF_DisplayGroup_DefaultHeight DEFAULT 1080,
	DefaultColumns int NOT NULL CONSTRAINT DF_DisplayGroup_DefaultColums DEFAULT 1,
	DefaultRows int NOT NULL CONSTRAINT DF_DisplayGroup_DefaultRows DEFAULT 1;
ALTER TABLE dbo.DisplayGroup
	DROP CONSTRAINT DF_DisplayGroup_DefaultWidth, DF_DisplayGroup_DefaultHeight, DF_DisplayGroup_DefaultColums, DF_DisplayGroup_DefaultRows;
;",

            // [2]:Version 3
@"
ALTER TABLE dbo.Display ADD
	SortOrder int NOT NULL CONSTRAINT DF_Display_SortOrder DEFAULT 0;
ALTER TABLE dbo.Display
	DROP CONSTRAINT DF_Display_SortOrder;
;",

            // [3]:Version 4
@"
CREATE TABLE [dbo].[AccessGroup](
	[AccessGroupID] [int] IDENTITY(1,1) NOT NULL,
	[AccessGroupName] [nvarchar](max) NOT NULL,
	[EmsAccess] [bit] NOT NULL,
	[FbsAccess] [bit] NOT NULL,
	[CfsAccess] [bit] NOT NULL,
	[DtdAccess] [bit] NOT NULL,
	[FasAccess] [bit] NOT NULL,
	[KpjAccess] [bit] NOT NULL,
 CONSTRAINT [PK_AccessGroup] PRIMARY KEY CLUSTERED 
(
	[AccessGroupID] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY];

CREATE TABLE [dbo].[AccessPower](
	[AccessGroupID] [int] NOT NULL,
	[Command] [nvarchar](64) NOT NULL,
	[Flags] [nvarchar](max) NOT NULL,
 CONSTRAINT [PK_AccessPower] PRIMARY KEY CLUSTERED 
(
	[AccessGroupID] ASC,
	[Command] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY];
;",

            // [4]:Version 5 
@"
/****** Object:  Database [FBS]    Script Date: 11/16/2013 11:13:30 ******/
IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='BASE TABLE' AND TABLE_NAME='User')
BEGIN
    DROP TABLE [User];
END;

/*
IF (1 = FULLTEXTSERVICEPROPERTY('IsFullTextInstalled'))
begin
EXEC [FBS].[dbo].[sp_fulltext_database] @action = 'enable';
end;

ALTER DATABASE [FBS] SET ANSI_NULL_DEFAULT OFF;
ALTER DATABASE [FBS] SET ANSI_NULLS OFF;
ALTER DATABASE [FBS] SET ANSI_PADDING OFF;
ALTER DATABASE [FBS] SET ANSI_WARNINGS OFF;
ALTER DATABASE [FBS] SET ARITHABORT OFF;
ALTER DATABASE [FBS] SET AUTO_CLOSE OFF;
ALTER DATABASE [FBS] SET AUTO_CREATE_STATISTICS ON;
ALTER DATABASE [FBS] SET AUTO_SHRINK OFF;
ALTER DATABASE [FBS] SET AUTO_UPDATE_STATISTICS ON;
ALTER DATABASE [FBS] SET CURSOR_CLOSE_ON_COMMIT OFF;
ALTER DATABASE [FBS] SET CURSOR_DEFAULT  GLOBAL;
ALTER DATABASE [FBS] SET CONCAT_NULL_YIELDS_NULL OFF;
ALTER DATABASE [FBS] SET NUMERIC_ROUNDABORT OFF;
ALTER DATABASE [FBS] SET QUOTED_IDENTIFIER OFF;
ALTER DATABASE [FBS] SET RECURSIVE_TRIGGERS OFF;
ALTER DATABASE [FBS] SET  DISABLE_BROKER;
ALTER DATABASE [FBS] SET AUTO_UPDATE_STATISTICS_ASYNC OFF;
ALTER DATABASE [FBS] SET DATE_CORRELATION_OPTIMIZATION OFF;
ALTER DATABASE [FBS] SET TRUSTWORTHY OFF;
ALTER DATABASE [FBS] SET ALLOW_SNAPSHOT_ISOLATION OFF;
ALTER DATABASE [FBS] SET PARAMETERIZATION SIMPLE;
ALTER DATABASE [FBS] SET READ_COMMITTED_SNAPSHOT OFF;
ALTER DATABASE [FBS] SET  READ_WRITE;
ALTER DATABASE [FBS] SET RECOVERY SIMPLE;
ALTER DATABASE [FBS] SET  MULTI_USER;
ALTER DATABASE [FBS] SET PAGE_VERIFY CHECKSUM;
ALTER DATABASE [FBS] SET DB_CHAINING OFF;
*/

/****** Object:  Table [dbo].[User]    Script Date: 11/16/2013 11:13:32 ******/
SET ANSI_NULLS ON;
SET QUOTED_IDENTIFIER ON;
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
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY];

/****** Object:  Table [dbo].[RoomArrangement]    Script Date: 11/16/2013 11:13:32 ******/
SET ANSI_NULLS ON;
SET QUOTED_IDENTIFIER ON;
CREATE TABLE [dbo].[RoomArrangement](
	[RoomArrangementID] [int] IDENTITY(1,1) NOT NULL,
	[Arrangement] [nvarchar](max) NOT NULL,
 CONSTRAINT [PK_RoomArrangement] PRIMARY KEY CLUSTERED 
(
	[RoomArrangementID] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY];

/****** Object:  Table [dbo].[Options]    Script Date: 11/16/2013 11:13:32 ******/
SET ANSI_NULLS ON;
SET QUOTED_IDENTIFIER ON;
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
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY];

/****** Object:  Table [dbo].[Map]    Script Date: 11/16/2013 11:13:32 ******/
SET ANSI_NULLS ON;
SET QUOTED_IDENTIFIER ON;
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
 CONSTRAINT [PK_Map] PRIMARY KEY CLUSTERED 
(
	[MapID] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY];

/****** Object:  Table [dbo].[ImageFile]    Script Date: 11/16/2013 11:13:32 ******/
SET ANSI_NULLS ON;
SET QUOTED_IDENTIFIER ON;
CREATE TABLE [dbo].[ImageFile](
	[ImageID] [int] IDENTITY(1,1) NOT NULL,
	[EventID] [int] NOT NULL,
	[FileName] [nvarchar](max) NOT NULL,
	[Extension] [nvarchar](max) NOT NULL,
 CONSTRAINT [PK_ImageFile] PRIMARY KEY CLUSTERED 
(
	[ImageID] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY];

/****** Object:  Table [dbo].[Facility]    Script Date: 11/16/2013 11:13:32 ******/
SET ANSI_NULLS ON;
SET QUOTED_IDENTIFIER ON;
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
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY];
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Classroom, AVA room, computer room, meeting room, auditorium, lecture theatre' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Facility', @level2type=N'COLUMN',@level2name=N'FacType';
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Image/photo of actual facility' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Facility', @level2type=N'COLUMN',@level2name=N'FacImage';
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Coords of facility within MapImage - X' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Facility', @level2type=N'COLUMN',@level2name=N'MapX';
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Coords of facility within MapImage - Y' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Facility', @level2type=N'COLUMN',@level2name=N'MapY';
/****** Object:  Table [dbo].[ExtraVar]    Script Date: 11/16/2013 11:13:32 ******/
SET ANSI_NULLS ON;
SET QUOTED_IDENTIFIER ON;
CREATE TABLE [dbo].[ExtraVar](
	[VarID] [int] IDENTITY(1,1) NOT NULL,
	[VarType] [nvarchar](max) NOT NULL,
	[ItemID] [int] NOT NULL,
	[VarName] [nvarchar](max) NOT NULL,
	[VarValue] [nvarchar](max) NOT NULL,
 CONSTRAINT [PK_ExtraVar] PRIMARY KEY CLUSTERED 
(
	[VarID] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY];

/****** Object:  Table [dbo].[Event]    Script Date: 11/16/2013 11:13:32 ******/
SET ANSI_NULLS ON;
SET QUOTED_IDENTIFIER ON;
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
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY];
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Last transaction recorded by which user' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Event', @level2type=N'COLUMN',@level2name=N'UserID';
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Number of attendees' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Event', @level2type=N'COLUMN',@level2name=N'Pax';
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'1:Island 2:Classroom 3:U-Shape 4:Meeting 5:Lecture Style' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Event', @level2type=N'COLUMN',@level2name=N'RoomArrangement';
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Bitmap ""MarkerPen|WritingPaper|MaskingTape|FlipChart|DirectionalSignage|Rostrum""' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Event', @level2type=N'COLUMN',@level2name=N'Stationery';
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Bitmap ""LCDProjector|OHP|TV/VCR|Microphones""' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Event', @level2type=N'COLUMN',@level2name=N'AVA';
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Bitmap ""MorningBreak|Lunch|AfternoonBreak|MineralWater""' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Event', @level2type=N'COLUMN',@level2name=N'Refreshment';
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Number of times this event has been moved' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Event', @level2type=N'COLUMN',@level2name=N'Reschedules';
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Normal hours: 8:30am-5:30pm, extended hours: 5:30pm-11:30pm' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Event', @level2type=N'COLUMN',@level2name=N'ExtendedTime';
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Date & time event begins' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Event', @level2type=N'COLUMN',@level2name=N'BeginTime';
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Date & time event ends' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Event', @level2type=N'COLUMN',@level2name=N'EndTime';
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Date when reminder begins' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Event', @level2type=N'COLUMN',@level2name=N'ReminderDate';
EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'Date & time booker called to cancel event' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Event', @level2type=N'COLUMN',@level2name=N'CancelDate';

/****** Object:  Table [dbo].[Email]    Script Date: 11/16/2013 11:13:32 ******/
SET ANSI_NULLS ON;
SET QUOTED_IDENTIFIER ON;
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
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY];

/****** Object:  Table [dbo].[ConfirmationHistory]    Script Date: 11/16/2013 11:13:32 ******/
SET ANSI_NULLS ON;
SET QUOTED_IDENTIFIER ON;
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
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY];

/****** Object:  Table [dbo].[Booker]    Script Date: 11/16/2013 11:13:32 ******/
SET ANSI_NULLS ON;
SET QUOTED_IDENTIFIER ON;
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
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY];

/****** Object:  Default [DF_Options_ReminderInterval]    Script Date: 11/16/2013 11:13:32 ******/
ALTER TABLE [dbo].[Options] ADD  CONSTRAINT [DF_Options_ReminderInterval]  DEFAULT ((0)) FOR [ReminderInterval];
/****** Object:  Default [DF_Options_SmtpPort]    Script Date: 11/16/2013 11:13:32 ******/
ALTER TABLE [dbo].[Options] ADD  CONSTRAINT [DF_Options_SmtpPort]  DEFAULT ((25)) FOR [SmtpPort];
/****** Object:  Default [DF_Facility_FacType]    Script Date: 11/16/2013 11:13:32 ******/
ALTER TABLE [dbo].[Facility] ADD  CONSTRAINT [DF_Facility_FacType]  DEFAULT ((0)) FOR [FacType];
/****** Object:  Default [DF_Event_Pax]    Script Date: 11/16/2013 11:13:32 ******/
ALTER TABLE [dbo].[Event] ADD  CONSTRAINT [DF_Event_Pax]  DEFAULT ((0)) FOR [Pax];
/****** Object:  Default [DF_Event_RoomArrangement]    Script Date: 11/16/2013 11:13:32 ******/
ALTER TABLE [dbo].[Event] ADD  CONSTRAINT [DF_Event_RoomArrangement]  DEFAULT ((1)) FOR [RoomArrangement];
/****** Object:  Default [DF_Event_Reschedules]    Script Date: 11/16/2013 11:13:32 ******/
ALTER TABLE [dbo].[Event] ADD  CONSTRAINT [DF_Event_Reschedules]  DEFAULT ((0)) FOR [Reschedules];
/****** Object:  Default [DF_Event_ExtendedTime]    Script Date: 11/16/2013 11:13:32 ******/
ALTER TABLE [dbo].[Event] ADD  CONSTRAINT [DF_Event_ExtendedTime]  DEFAULT ((0)) FOR [ExtendedTime];
",

            // [5]:Default administrator
@"
IF NOT EXISTS (SELECT * FROM [User])
    INSERT INTO [User] (StaffName, StaffRef, Username, Pwd, AccessGroupID) VALUES ('Default user', '', 'ems', 'ems', 1);
",

            // [6]:Version 6
@"
/****** Object:  Database [CFS]    Script Date: 11/16/2013 13:51:35 ******/
/*
IF (1 = FULLTEXTSERVICEPROPERTY('IsFullTextInstalled'))
begin
EXEC [CFS].[dbo].[sp_fulltext_database] @action = 'enable'
end;
ALTER DATABASE [CFS] SET ANSI_NULL_DEFAULT OFF;
ALTER DATABASE [CFS] SET ANSI_NULLS OFF;
ALTER DATABASE [CFS] SET ANSI_PADDING OFF;
ALTER DATABASE [CFS] SET ANSI_WARNINGS OFF;
ALTER DATABASE [CFS] SET ARITHABORT OFF;
ALTER DATABASE [CFS] SET AUTO_CLOSE OFF;
ALTER DATABASE [CFS] SET AUTO_CREATE_STATISTICS ON;
ALTER DATABASE [CFS] SET AUTO_SHRINK OFF;
ALTER DATABASE [CFS] SET AUTO_UPDATE_STATISTICS ON;
ALTER DATABASE [CFS] SET CURSOR_CLOSE_ON_COMMIT OFF;
ALTER DATABASE [CFS] SET CURSOR_DEFAULT  GLOBAL;
ALTER DATABASE [CFS] SET CONCAT_NULL_YIELDS_NULL OFF;
ALTER DATABASE [CFS] SET NUMERIC_ROUNDABORT OFF;
ALTER DATABASE [CFS] SET QUOTED_IDENTIFIER OFF;
ALTER DATABASE [CFS] SET RECURSIVE_TRIGGERS OFF;
ALTER DATABASE [CFS] SET  DISABLE_BROKER;
ALTER DATABASE [CFS] SET AUTO_UPDATE_STATISTICS_ASYNC OFF;
ALTER DATABASE [CFS] SET DATE_CORRELATION_OPTIMIZATION OFF;
ALTER DATABASE [CFS] SET TRUSTWORTHY OFF;
ALTER DATABASE [CFS] SET ALLOW_SNAPSHOT_ISOLATION OFF;
ALTER DATABASE [CFS] SET PARAMETERIZATION SIMPLE;
ALTER DATABASE [CFS] SET READ_COMMITTED_SNAPSHOT OFF;
ALTER DATABASE [CFS] SET  READ_WRITE;
ALTER DATABASE [CFS] SET RECOVERY SIMPLE;
ALTER DATABASE [CFS] SET  MULTI_USER;
ALTER DATABASE [CFS] SET PAGE_VERIFY CHECKSUM;
ALTER DATABASE [CFS] SET DB_CHAINING OFF;
*/

/****** Object:  Table [dbo].[Slide]    Script Date: 11/16/2013 13:51:37 ******/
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
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
;
/****** Object:  Table [dbo].[Session]    Script Date: 11/16/2013 13:51:37 ******/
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
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
;
/****** Object:  Table [dbo].[Question]    Script Date: 11/16/2013 13:51:37 ******/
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
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
;
/****** Object:  Table [dbo].[Listener]    Script Date: 11/16/2013 13:51:37 ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Listener](
	[BranchID] [int] NOT NULL,
	[ListenerID] [int] IDENTITY(1,1) NOT NULL,
	[UnitName] [nvarchar](max) NOT NULL,
	[DeviceType] [int] NOT NULL,
 CONSTRAINT [PK_Listener] PRIMARY KEY CLUSTERED 
(
	[ListenerID] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
;
/****** Object:  Table [dbo].[Feedback]    Script Date: 11/16/2013 13:51:37 ******/
SET ANSI_NULLS ON
;
SET QUOTED_IDENTIFIER ON
;
CREATE TABLE [dbo].[Feedback](
	[BranchID] [int] NOT NULL,
	[CounterID] [int] NOT NULL,
	[SessionID] [int] NOT NULL,
	[QuestionID] [int] NOT NULL,
	[AnswerID] [int] NULL,
	[AnswerTime] [datetime] NOT NULL,
 CONSTRAINT [PK_Feedback] PRIMARY KEY CLUSTERED 
(
	[SessionID] ASC,
	[QuestionID] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
;
/****** Object:  Table [dbo].[Counter]    Script Date: 11/16/2013 13:51:37 ******/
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
 CONSTRAINT [PK_Counter] PRIMARY KEY CLUSTERED 
(
	[CounterID] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
;
/****** Object:  Table [dbo].[Contact]    Script Date: 11/16/2013 13:51:37 ******/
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
 CONSTRAINT [PK_Contact] PRIMARY KEY CLUSTERED 
(
	[SessionID] ASC,
	[QuestionID] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
;
/****** Object:  Table [dbo].[Branch]    Script Date: 11/16/2013 13:51:37 ******/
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
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
;
/****** Object:  Table [dbo].[Batch]    Script Date: 11/16/2013 13:51:37 ******/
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
 CONSTRAINT [PK_Batch] PRIMARY KEY CLUSTERED 
(
	[BatchID] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
;
/****** Object:  Table [dbo].[Answer]    Script Date: 11/16/2013 13:51:37 ******/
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
 CONSTRAINT [PK_Answer] PRIMARY KEY CLUSTERED 
(
	[AnswerID] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
;
/****** Object:  Default [DF_Question_ValidFrom]    Script Date: 11/16/2013 13:51:37 ******/
ALTER TABLE [dbo].[Question] ADD  CONSTRAINT [DF_Question_ValidFrom]  DEFAULT (getdate()) FOR [ValidFrom]
;
/****** Object:  Default [DF_Answer_ValidFrom]    Script Date: 11/16/2013 13:51:37 ******/
ALTER TABLE [dbo].[Answer] ADD  CONSTRAINT [DF_Answer_ValidFrom]  DEFAULT (getdate()) FOR [ValidFrom]
;",

            // [7]:Version 7
@"
ALTER TABLE dbo.Counter ADD
	TicketNumber nvarchar(max) NULL,
    SessionID int NULL;
",

            // [8]:Version 8
@"
ALTER TABLE dbo.Display ADD
	DefaultPlaylist nvarchar(MAX) NULL;
",

            // [9]:Version 9
@"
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
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY];
ALTER TABLE dbo.Display ADD
    PlayerID int NULL,
	DisplayAddress nvarchar(MAX) NULL,
    LastPing datetime NULL,
    SmsSend int NULL,
    LogInterval int NULL,
    NextLog datetime NULL;
",

            // [10]:Version 10
@"
ALTER TABLE dbo.Display ADD
    DisplayVersion int NULL,
    MonitorVersion int NULL;
",

            // [11]:Version 11
@"
ALTER TABLE dbo.Display DROP COLUMN SmsSend;
ALTER TABLE dbo.Display ADD
    MessageStatus int NULL;
",

            // [12]:Version 12
@"
ALTER TABLE dbo.DisplayGroup ADD
    OverridingPlaylist varchar(max) NULL,
    OverridingInterval int NULL;
",

            // [13]:Version 13
@"
CREATE TABLE dbo.Tmp_Feedback
	(
	BranchID int NOT NULL,
	CounterID int NOT NULL,
	SessionID int NOT NULL,
	QuestionID int NOT NULL,
	AnswerTime datetime NOT NULL,
	AnswerID int NULL,
	AnswerText nvarchar(MAX) NULL
	)  ON [PRIMARY]
	 TEXTIMAGE_ON [PRIMARY];
ALTER TABLE dbo.Tmp_Feedback SET (LOCK_ESCALATION = TABLE);
IF EXISTS(SELECT * FROM dbo.Feedback)
	 EXEC('INSERT INTO dbo.Tmp_Feedback (BranchID, CounterID, SessionID, QuestionID, AnswerTime, AnswerID)
		SELECT BranchID, CounterID, SessionID, QuestionID, AnswerTime, AnswerID FROM dbo.Feedback WITH (HOLDLOCK TABLOCKX)');
DROP TABLE dbo.Feedback;
EXECUTE sp_rename N'dbo.Tmp_Feedback', N'Feedback', 'OBJECT' ;
ALTER TABLE dbo.Feedback ADD CONSTRAINT
	PK_Feedback PRIMARY KEY CLUSTERED 
	(
	SessionID,
	QuestionID
	) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
",

            // [14]:Version 14
@"
ALTER TABLE dbo.Display ADD TeamviewerID nvarchar(20) NULL , TeamviewerPwd nvarchar(20) NULL;
",

            // [15]:Version 15
@"
ALTER TABLE dbo.Schedule ADD ScheduleName nvarchar(max) NULL;
CREATE TABLE dbo.ScheduleDisplay
	(
	ScheduleID int NOT NULL,
	DisplayID int NOT NULL,
	Enabled bit NOT NULL,
	Playlist nvarchar(255) NULL
	)  ON [PRIMARY];
ALTER TABLE dbo.ScheduleDisplay ADD CONSTRAINT
	PK_ScheduleDisplay_1 PRIMARY KEY CLUSTERED 
	(
	ScheduleID,
	DisplayID
	) ON [PRIMARY];
",

            // [16]:Version 16
@"
UPDATE dbo.Schedule SET ScheduleName = Description;
",

            // [17]:Version 17
@"
ALTER TABLE AccessGroup ADD CmsAccess BIT NULL;
",

            // [18]:Version 18
@"
UPDATE AccessGroup SET CmsAccess = 0
",

            // [19]:Version 19
@"
CREATE TABLE [dbo].[Directory](
	[DirectoryID] [int] IDENTITY(1,1) NOT NULL,
	[DirectoryCode] [nvarchar](max) NOT NULL,
	[DirectoryDescription] [nvarchar](max) NOT NULL,
	[FileName] [nvarchar](max) NOT NULL,
 CONSTRAINT [PK_Directory] PRIMARY KEY CLUSTERED 
(
	[DirectoryID] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY];

CREATE TABLE [dbo].[Tenant]
(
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
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY];

CREATE TABLE [dbo].[Amenity]
(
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
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY];

CREATE TABLE [dbo].[AmenityLocation]
(
    [AmenityLocationID] [int] IDENTITY(1,1) NOT NULL,
    [AmenityID] [int] NOT NULL,
    [MapID] [int] NOT NULL,
    [X] [int] NOT NULL,
    [Y] [int] NOT NULL,
    CONSTRAINT [PK_AmenityLocation] PRIMARY KEY CLUSTERED 
(
	[AmenityLocationID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY];

CREATE TABLE [dbo].[Category]
(
    [CategoryID] [int] IDENTITY(1,1) NOT NULL,
    [CategoryName] [nvarchar](max) NOT NULL,
    [ParentID] [int] NULL,
    [Sequence] [int] NOT NULL,
    [DirectoryID] [int] NULL,
    CONSTRAINT [PK_Category] PRIMARY KEY CLUSTERED 
(
	[CategoryID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY];

ALTER TABLE dbo.Map ADD
	DirectoryID int NULL;
ALTER TABLE dbo.Display ADD
	DirectoryID int NULL;
",

            // [20]:Version 20
@"
INSERT INTO [Directory] (DirectoryCode, DirectoryDescription, FileName) VALUES ('DEFAULT', 'Default Directory', '" + GlobalSettings.DtdXmlFileName + @"');
UPDATE dbo.Tenant SET DirectoryID = (SELECT TOP 1 DirectoryID FROM [Directory]);
UPDATE dbo.Amenity SET DirectoryID = (SELECT TOP 1 DirectoryID FROM [Directory]);
UPDATE dbo.Map SET DirectoryID = (SELECT TOP 1 DirectoryID FROM [Directory]);
UPDATE dbo.Category SET DirectoryID = (SELECT TOP 1 DirectoryID FROM [Directory]);
UPDATE dbo.Display SET DirectoryID = (SELECT TOP 1 DirectoryID FROM [Directory]) WHERE DirectoryID IS NOT NULL;
",

            // [21]:Version 21
@"
ALTER TABLE dbo.DisplayGroup ADD
	X int NULL,
	Y int NULL,
	MapID int NULL,
	DirectoryID int NULL;
",

            // [22]:Version 22
@"
-- UPDATE DisplayGroup SET X = Display.X, Y = Display.Y, MapID = Display.MapID, DirectoryID = Display.DirectoryID
-- FROM DisplayGroup INNER JOIN Display ON DisplayGroup.DisplayGroupID = Display.DisplayID;
",

            // [23]:Version 23
@"
-- ALTER TABLE dbo.Display
--     DROP COLUMN MapID, X, Y, DirectoryID
",

            // [24]:Version 24
@"
CREATE TABLE [dbo].[TenantImage](
	[TenantImageID] [int] IDENTITY(1,1) NOT NULL,
	[TenantID] [int] NOT NULL,
	[TenantImageValue] [nvarchar](max) NOT NULL,
 CONSTRAINT [PK_TenantImage] PRIMARY KEY CLUSTERED 
(
	[TenantImageID] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY];
",

            // [25]:Version 25
@"
ALTER TABLE dbo.TenantImage ADD
	Description nvarchar(MAX) NULL
",

            // [26]:Version 26
@"
CREATE TABLE dbo.PlayIndex
	(
	DisplayID int NOT NULL,
	FileDate date NOT NULL,
	LastRetrieved datetime NOT NULL
	)  ON [PRIMARY];
ALTER TABLE dbo.PlayIndex ADD CONSTRAINT
	PK_PlayIndex_1 PRIMARY KEY CLUSTERED 
	(
	DisplayID,
	FileDate
	) ON [PRIMARY];
INSERT INTO AccessPower (AccessGroupID, Command, Flags) VALUES (" + AccessOperations.ROOT_ID.ToString() + @", 'PLAY_LOG', '');
",


            // [27]:Version 27
@"
ALTER TABLE dbo.Directory ADD [FileFormat] NVARCHAR(50) NOT NULL DEFAULT ('JSON_V1');
ALTER TABLE dbo.Tenant ADD 
    [Level] NVARCHAR(100) NULL,
    [Wing] NVARCHAR(100) NULL,
    [Block] NVARCHAR(100) NULL,
    [Building] NVARCHAR(100) NULL;
",

            // [28]:Version 28
@"
UPDATE AccessPower SET Flags = 'V' WHERE Command = 'PUBLISH_MEDIA';
INSERT INTO AccessPower (AccessGroupID, Command, Flags) VALUES (" + AccessOperations.ROOT_ID.ToString() + @", 'APPROVE_PUBLISH', '12345');
",

            // [29]:Version 29
@"
ALTER TABLE dbo.AccessGroup ADD
	MappedRole VARCHAR(MAX);
",

            // [30]:Version 30
@"
INSERT INTO AccessPower (AccessGroupID, Command, Flags) VALUES (" + AccessOperations.ROOT_ID.ToString() + @", 'MANAGE_WORKFLOW', '');
",

            // [31]:Version 31
@"
CREATE TABLE dbo.Approval
	(
	ApprovalID int NOT NULL IDENTITY (1, 1),
	ApprovedByID int NOT NULL,
	ApprovalTime datetime NOT NULL,
	ApprovalLevel int NOT NULL,
    OriginalLevel int NOT NULL,
	FilePath nvarchar(MAX) NOT NULL,
	DisplayGroupID int NOT NULL,
    Rejected bit NOT NULL
	)  ON [PRIMARY];
ALTER TABLE dbo.Approval ADD CONSTRAINT
	PK_Approval_1 PRIMARY KEY CLUSTERED 
	(
	ApprovalID
	) ON [PRIMARY];
",

            // [32]:Version 32
@"
ALTER TABLE dbo.Display ADD
    SmsSend int NULL;
IF COL_LENGTH('dbo.Display', 'DirectoryID') IS NULL
    ALTER TABLE dbo.Display ADD
	DirectoryID int NULL;
",

            // [33]:Version 33
@"
ALTER TABLE dbo.Display ADD
	Region nvarchar(MAX);
;",

            // [34]:Version 34
@"
ALTER TABLE dbo.Display ADD
	PlayerVersion nvarchar(MAX);
;",

            // [35]:Version 35
@"
INSERT INTO AccessPower (AccessGroupID, Command, Flags) VALUES (" + AccessOperations.ROOT_ID.ToString() + @", 'MANAGE_INTEGRATION', '');
",

            // [36]:Version 36
@"
CREATE TABLE [dbo].[DisplayGroupTemp](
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
    [ApprovedDisplayGroupID] [int],
    CONSTRAINT [PK_DisplayGroupTemp] PRIMARY KEY CLUSTERED 
    (
	    [DisplayGroupID] ASC
    ) 
);
CREATE TABLE [dbo].[DisplayTemp](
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
	[SmsSend] [int] NULL,
	[DirectoryID] [int] NULL,
	[Region] [nvarchar](max) NULL,
	[PlayerVersion] [nvarchar](max) NULL,
    [ApprovedDisplayID] [int],
	CONSTRAINT [PK_DisplayTemp] PRIMARY KEY CLUSTERED 
	(
		[DisplayID] ASC
	)
);
CREATE TABLE [dbo].[AccessGroupTemp](
	[AccessGroupID] [int] IDENTITY(1,1) NOT NULL,
	[AccessGroupName] [nvarchar](max) NOT NULL,
	[EmsAccess] [bit] NOT NULL,
	[FbsAccess] [bit] NOT NULL,
	[CfsAccess] [bit] NOT NULL,
	[DtdAccess] [bit] NOT NULL,
	[FasAccess] [bit] NOT NULL,
	[KpjAccess] [bit] NOT NULL,
	[CmsAccess] [bit] NULL,
	[MappedRole] [varchar](max) NULL,
    [ApprovedAccessGroupID] [int],
	CONSTRAINT [PK_AccessGroupTemp] PRIMARY KEY CLUSTERED 
	(
		[AccessGroupID] ASC
	)
);
CREATE TABLE [dbo].[AccessPowerTemp](
	[AccessGroupID] [int] NOT NULL,
	[Command] [nvarchar](64) NOT NULL,
	[Flags] [nvarchar](max) NOT NULL,
	CONSTRAINT [PK_AccessPowerTemp] PRIMARY KEY CLUSTERED 
	(
		[AccessGroupID] ASC,
		[Command] ASC
	)
);
CREATE TABLE [dbo].[UserTemp](
	[UserID] [int] IDENTITY(1,1) NOT NULL,
	[StaffName] [nvarchar](max) NULL,
	[StaffRef] [nvarchar](max) NULL,
	[Username] [nvarchar](max) NULL,
	[Pwd] [nvarchar](max) NULL,
	[LastLogin] [datetime] NULL,
	[Disabled] [bit] NULL,
	[AccessGroupID] [int] NOT NULL,
    [ApprovedUserID] [int],
	CONSTRAINT [PK_UserTemp] PRIMARY KEY CLUSTERED 
	(
		[UserID] ASC
	)
);
",

            // [37]:Version 37
@"
UPDATE AccessPower SET Flags = Flags + 'V' WHERE Command = 'MANAGE_ACCESS';
UPDATE AccessPower SET Flags = Flags + 'V' WHERE Command = 'MANAGE_USER';
UPDATE AccessPower SET Flags = Flags + 'V' WHERE Command = 'MANAGE_DISPLAY_GROUP';

INSERT INTO [AccessGroupTemp] (
	[ApprovedAccessGroupID],
	[AccessGroupName],
	[EmsAccess],
	[FbsAccess],
	[CfsAccess],
	[DtdAccess],
	[FasAccess],
	[KpjAccess],
	[CmsAccess],
	[MappedRole]
) SELECT
	[AccessGroupID],
	[AccessGroupName],
	[EmsAccess],
	[FbsAccess],
	[CfsAccess],
	[DtdAccess],
	[FasAccess],
	[KpjAccess],
	[CmsAccess],
	[MappedRole]
FROM [AccessGroup];

INSERT INTO [AccessPowerTemp] (
	[AccessGroupID],
	[Command],
	[Flags]
) SELECT
	[AccessGroupTemp].[AccessGroupID],
	[AccessPower].[Command],
	[AccessPower].[Flags]
FROM [AccessPower]
JOIN [AccessGroupTemp] ON 
    [AccessPower].[AccessGroupID] = [AccessGroupTemp].[ApprovedAccessGroupID];

INSERT INTO [UserTemp] (
	[ApprovedUserID],
	[StaffName],
	[StaffRef],
	[Username],
	[Pwd],
	[LastLogin],
	[Disabled],
	[AccessGroupID]
) SELECT
    [User].[UserID],
	[User].[StaffName],
	[User].[StaffRef],
	[User].[Username],
	[User].[Pwd],
	[User].[LastLogin],
	[User].[Disabled],
	[AccessGroupTemp].[AccessGroupID]
FROM [User]
JOIN [AccessGroupTemp] ON
    [User].[AccessGroupID] = [AccessGroupTemp].[ApprovedAccessGroupID];

INSERT INTO [DisplayGroupTemp] (
	[ApprovedDisplayGroupID],
	[GroupName],
	[Description],
	[DefaultWidth],
	[DefaultHeight],
	[DefaultColumns],
	[DefaultRows],
	[OverridingPlaylist],
	[OverridingInterval],
	[X],
	[Y],
	[MapID],
	[DirectoryID]
) SELECT
    [DisplayGroupID],
	[GroupName],
	[Description],
	[DefaultWidth],
	[DefaultHeight],
	[DefaultColumns],
	[DefaultRows],
	[OverridingPlaylist],
	[OverridingInterval],
	[X],
	[Y],
	[MapID],
	[DirectoryID]
FROM [DisplayGroup];

INSERT INTO [DisplayTemp] (
	[ApprovedDisplayID],
	[DisplayGroupID],
	[DisplayName],
	[ControlHost],
	[ControlPort],
	[ControlUid],
	[ControlPwd],
	[WebconHost],
	[WebconPort],
	[FtpUid],
	[FtpPwd],
	[FtpPort],
	[SortOrder],
	[DefaultPlaylist],
	[PlayerID],
	[DisplayAddress],
	[LastPing],
	[LogInterval],
	[NextLog],
	[DisplayVersion],
	[MonitorVersion],
	[MessageStatus],
	[TeamviewerID],
	[TeamviewerPwd],
	[SmsSend],
	[DirectoryID],
	[Region],
	[PlayerVersion]
) SELECT
	[Display].[DisplayID],
	[DisplayGroupTemp].[DisplayGroupID],
	[Display].[DisplayName],
	[Display].[ControlHost],
	[Display].[ControlPort],
	[Display].[ControlUid],
	[Display].[ControlPwd],
	[Display].[WebconHost],
	[Display].[WebconPort],
	[Display].[FtpUid],
	[Display].[FtpPwd],
	[Display].[FtpPort],
	[Display].[SortOrder],
	[Display].[DefaultPlaylist],
	[Display].[PlayerID],
	[Display].[DisplayAddress],
	[Display].[LastPing],
	[Display].[LogInterval],
	[Display].[NextLog],
	[Display].[DisplayVersion],
	[Display].[MonitorVersion],
	[Display].[MessageStatus],
	[Display].[TeamviewerID],
	[Display].[TeamviewerPwd],
	[Display].[SmsSend],
	[Display].[DirectoryID],
	[Display].[Region],
	[Display].[PlayerVersion]
FROM [Display]
JOIN [DisplayGroupTemp] ON
    [Display].[DisplayGroupID] = [DisplayGroupTemp].[ApprovedDisplayGroupID];
",

            // [38]:Version 38
@"
CREATE TABLE [dbo].[DisplayGroupDeleted](
	[DisplayGroupID] [int] NOT NULL,
    [ApprovedDisplayGroupID] [int] NOT NULL
);
CREATE TABLE [dbo].[DisplayDeleted](
	[DisplayID] [int] NOT NULL,
    [ApprovedDisplayID] [int] NOT NULL
);
CREATE TABLE [dbo].[AccessGroupDeleted](
	[AccessGroupID] [int] NOT NULL,
    [ApprovedAccessGroupID] [int] NOT NULL
);
",

            // [39]:Version 39
@"
UPDATE AccessPower SET Flags = Flags + 'O' WHERE Command = 'MANAGE_ACCESS';
UPDATE AccessPowerTemp SET Flags = Flags + 'O' WHERE Command = 'MANAGE_ACCESS';
",

            // [40]:Version 40
@"
ALTER TABLE AccessGroup ADD ExtendedQueueEnabled INT NULL;
",

            // [41]:Version 41
@"
UPDATE AccessGroup SET ExtendedQueueEnabled = 0
",

            // [42]:Version 42
@"
ALTER TABLE AccessGroupTemp ADD ExtendedQueueEnabled INT NULL;
",

            // [43]:Version 43
@"
UPDATE AccessGroupTemp SET ExtendedQueueEnabled = 0
",

            // [44]:Version 44
@"
INSERT INTO AccessPower (AccessGroupID, Command, Flags) VALUES (" + AccessOperations.ROOT_ID.ToString() + @", 'MANAGE_VOICE', 'AED');
",

            // [45]:Version 45
@"
INSERT INTO AccessPower (AccessGroupID, Command, Flags) VALUES (" + AccessOperations.ROOT_ID.ToString() + @", 'PUBLISH_UPDATE', '');
",

            // [46]:Version 46
@"
IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='BASE TABLE' AND TABLE_NAME='BuyTransaction')
BEGIN
	IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='BASE TABLE' AND TABLE_NAME='__EFMigrationsHistory')
		DROP TABLE __EFMigrationsHistory;
	IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='BASE TABLE' AND TABLE_NAME='AspNetRoleClaims')
		DROP TABLE AspNetRoleClaims;
	IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='BASE TABLE' AND TABLE_NAME='AspNetUserClaims')
		DROP TABLE AspNetUserClaims;
	IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='BASE TABLE' AND TABLE_NAME='AspNetUserLogins')
		DROP TABLE AspNetUserLogins;
	IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='BASE TABLE' AND TABLE_NAME='AspNetRoleClaims')
		DROP TABLE AspNetUserClaims;
	IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='BASE TABLE' AND TABLE_NAME='AspNetUserRoles')
		DROP TABLE AspNetUserRoles;
	IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='BASE TABLE' AND TABLE_NAME='AspNetUserTokens')
		DROP TABLE AspNetUserTokens;
	IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='BASE TABLE' AND TABLE_NAME='AspNetUsers')
		DROP TABLE AspNetUsers;
	IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='BASE TABLE' AND TABLE_NAME='AspNetRoles')
		DROP TABLE AspNetRoles;
END
"
        };

        #endregion Upgrade script

        private static string UPDATE_VERSION =
@"
IF NOT EXISTS (SELECT * FROM Upgrade)
    INSERT INTO Upgrade (DbVersion)
        VALUES (@Version)
ELSE
    UPDATE Upgrade SET DbVersion = @Version";

        // return true for success
        public static async Task<bool> UpgradeDatabase()
        {
            // get current database version
            var emsOpt = await EmsUpgradeOperations.SelectRecord();

            // only upgrade if local
            if (!SqlOperations.IsLocal)
            {
                // if server not on latest version
                if (emsOpt.DbVersion != UPGRADE_TEXT.Length)
                {
                    // Logs both numbers so a mismatch in either direction is visible. For example,
                    // an app with 47 entries against a server at version 45 logs 47 and 45 and
                    // refuses. A server at 48 is refused the same way, because the test above is
                    // inequality, not less-than.
                    Logger.WriteLog("Upgrade", string.Format("App version {0} cannot connect to Server version {1}", UPGRADE_TEXT.Length, emsOpt.DbVersion));
                    // No script runs on this path, so a non-local database is never altered by
                    // this method. The false result tells the caller that the app and the database
                    // are on different versions.
                    return false;
                }

                // Reached only when the stored version equals the array length exactly, for
                // example 47 and 47. The remote database is then used as it is, without any script
                // run against it and without opening the dedicated connection used below.
                return true;
            }

            // loop every version til latest
            for (var i = 0; i < UPGRADE_TEXT.Length; i++)
            {
                // Skips entries already applied, since entry i is pending only when the stored
                // version is at most i. For example, DbVersion 45 skips i = 0 to 44 and runs
                // entries 45 and 46, finishing at 47, while DbVersion 0 runs all 47. emsOpt is not
                // re-read inside the loop. This still works because i + 1 only grows, so once one
                // entry is pending, every later entry is pending too.
                if (emsOpt.DbVersion < i + 1)
                {
                    // connect internally
                    using (var cn = new SqlConnection(EmsAppData.GetDbConnString()))
                    {
                        // Each pending entry gets its own connection from
                        // EmsAppData.GetDbConnString, and the using block closes it after that
                        // entry whether it commits or throws. Open is synchronous and sits outside
                        // the try, so a connection failure is not logged here. It leaves the
                        // method as an exception instead of a false result.
                        cn.Open();

                        // set up transactional operation
                        try
                        {
                            // The script and the version write share this transaction, so the
                            // stored version never moves past a script that failed. If anything
                            // throws before Commit, disposing the uncommitted transaction at the
                            // end of the using block rolls back the script's changes. The catch
                            // then logs the error and returns false.
                            using (var trans = cn.BeginTransaction())
                            {
                                // The whole entry is sent as one batch, with no splitting on GO.
                                // SQL Server compiles a batch before running it, so a statement
                                // reading a column added earlier in the same batch would fail to
                                // compile. Putting the add and the fill in separate entries, as
                                // [15] and [16], [17] and [18], [40] and [41], and [42] and [43]
                                // do, lets each fill compile against a schema the earlier entry
                                // already committed.
                                var cm = new SqlCommand(UPGRADE_TEXT[i], cn);
                                // Attaching the transaction is required. SqlClient refuses to run
                                // a command on a connection with a pending local transaction
                                // unless the command carries that transaction, so leaving this out
                                // would make every entry fail at ExecuteNonQuery.
                                cm.Transaction = trans;
                                // Runs the entry without setting a command timeout here, so
                                // SqlCommand's default applies even to large copies such as [37].
                                // That entry copies access groups, powers, users, display groups
                                // and displays into the Temp tables, using inner joins on the new
                                // group IDs. A user or display whose group finds no match gets no
                                // Temp copy.
                                cm.ExecuteNonQuery();

                                // create default superadmin for users table 
                                if (i == 3)
                                {
                                    // After entry [3] has created AccessGroup and AccessPower,
                                    // CreateSuper receives this same command, which still carries
                                    // the open transaction. Anything it runs through that command
                                    // commits or rolls back together with entry [3]. The test uses
                                    // the index itself, so moving entries would attach this call
                                    // to a different script. Later entries insert AccessPower rows
                                    // for AccessOperations.ROOT_ID, keyed by AccessGroupID and
                                    // Command.
                                    AccessOperations.CreateSuper(cm);
                                }

                                // show default user for ems table
                                else if (i == 5)
                                {
                                    // Entry [5] inserts a default login in access group 1 only
                                    // when the User table is empty, but this message is logged
                                    // whenever entry [5] runs, whether or not a row was inserted.
                                    // On a run starting from version 4 or lower, entry [4] has
                                    // just dropped and recreated User, so the table is empty and
                                    // the insert happens.
                                    Logger.WriteLog("Upgrade", "If no user already exists, the following default user is created:-\nUser: ems\nPassword: ems");
                                }

                                // update new version
                                cm.CommandText = UPDATE_VERSION;
                                // The command is reused for the version write, so whatever
                                // parameters remain on it are cleared first, leaving @Version as
                                // the only one sent with UPDATE_VERSION. Reassigning CommandText
                                // alone would not drop them.
                                cm.Parameters.Clear();
                                // Writes the version this entry reaches, not the index: i = 0
                                // stores 1 and i = 46 stores 47. This matches the i + 1 comparison
                                // at the top of the loop and the length check used for non-local
                                // databases.
                                cm.Parameters.AddWithValue("@Version", i + 1);
                                // Runs UPDATE_VERSION inside the same transaction as the script.
                                // For entry [0], this inserts the first Upgrade row, because that
                                // script has just created the table empty.
                                cm.ExecuteNonQuery();

                                // The database holds the new version only after this commit.
                                // Entries committed earlier stay committed even if a later entry
                                // fails, so the next call to UpgradeDatabase resumes from the
                                // first uncommitted entry instead of starting over.
                                trans.Commit();
                            }
                        }
                        catch (Exception e)
                        {
                            // The log tag carries the entry index, so a tag of Upgrade_13 points
                            // at UPGRADE_TEXT[13], the entry that would have moved the database to
                            // version 14.
                            Logger.WriteLog("Upgrade_" + i.ToString(), e);
                            // Stops at the first failing entry, and later entries are not
                            // attempted in this call. The stored version stays at i, so the failed
                            // entry is pending again the next time this method runs.
                            return false;
                        }
                    }
                }
            }
            // Reached when every entry was either already applied or committed in this call,
            // leaving the stored version equal to the array length. A local database whose stored
            // version is already at or above that length runs nothing and also returns true here.
            return true;
        }
    }
}
