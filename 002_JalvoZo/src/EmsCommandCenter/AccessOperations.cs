/*
 * Manages access groups, each a named set of powers, where a power pairs a command string with a
 * string of single-letter flags. Login loads the user's group into CurrentGroup and lowers the
 * global module switches to what the group allows. It then picks the table set for later group
 * writes: live tables, or the Temp tables when the session is in approval mode. The Select, Add,
 * Edit and Delete methods all build their SQL from that one static sql object, so SetAccess, or
 * the SetAccessGroup call inside Login, must run before them. LoadApprovedAccessGroup matches a
 * group to its AccessGroupTemp copy, then edits that copy or adds a new one.
 */
using EmsCommandCenter.FBS;
using JalvoZo.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Threading.Tasks;

namespace EmsCommandCenter
{
	public class AccessOperations
	{
		/// <summary>
		/// Each command constant is stored as the Command column of an AccessPower row, and its
		/// FLAGS constants are letters expected inside that row's Flags string.
		/// </summary>
		public const string MANAGE_DISPLAY_GROUP  = "MANAGE_DISPLAY_GROUP";
		/// <summary>
		/// The letter "V" is shared by several commands; SPECIAL_FLAGS gives it a different display
		/// name per command, for example "Approve" here and "Edit Others" for MANAGE_EVENT.
		/// </summary>
		public const string MANAGE_DISPLAY_GROUP_FLAGS_APPROVE = "V";

		public const string MANAGE_DISPLAY = "MANAGE_DISPLAY";

		public const string MANAGE_MEDIA = "MANAGE_MEDIA";
		public const string REPORT_MEDIA = "REPORT_MEDIA";
		public const string PLAY_LOG = "PLAY_LOG";

		public const string PREVIEW_DISPLAY = "PREVIEW_DISPLAY";
		public const string PUBLISH_MEDIA = "PUBLISH_MEDIA";
		public const string PUBLISH_MEDIA_FLAGS_APPROVE = "V";

		public const string PUBLISH_UPDATE = "PUBLISH_UPDATE";

		public const string MANAGE_USER = "MANAGE_USER";
		public const string MANAGE_USER_FLAGS_APPROVE = "V";

		public const string MANAGE_ACCESS = "MANAGE_ACCESS";
		public const string MANAGE_ACCESS_FLAGS_APPROVE = "V";
		public const string MANAGE_ACCESS_FLAGS_OVERREACH = "O";

		public const string APPROVE_PUBLISH = "APPROVE_PUBLISH";
		/// <summary>
		/// One digit per approval level, matching the five APPROVE_PUBLISH entries in
		/// SPECIAL_FLAGS, where "5" is shown as "Publish".
		/// </summary>
		public const string APPROVE_PUBLISH_FLAGS_ALL = "12345";

		public const string MANAGE_WORKFLOW = "MANAGE_WORKFLOW";

		public const string MANAGE_INTEGRATION = "MANAGE_INTEGRATION";

		public const string MANAGE_VOICE = "MANAGE_VOICE";

		public const string MANAGE_EVENT = "MANAGE_EVENT";
		public const string MANAGE_EVENT_FLAGS_EDIT_OTHERS = "V";

		public const string MANAGE_FACILITY = "MANAGE_FACILITY";
		public const string MANAGE_BOOKER = "MANAGE_BOOKER";
		public const string REPORT_EVENT = "REPORT_EVENT";

		public const string CONFIG_OPTIONS = "CONFIG_OPTIONS";

		public const string MANAGE_CONTENT = "MANAGE_CONTENT";

		public const string FLAGS_NONE = "";
		/// <summary>
		/// The three standard letters; a flags string can combine them with command-specific
		/// letters, as in "AEV".
		/// </summary>
		public const string FLAGS_STANDARD = "AED";
		public const string FLAGS_ADD = "A";
		public const string FLAGS_EDIT = "E";
		public const string FLAGS_DELETE = "D";

		/// <summary>
		/// Shared by every group read and write in this class; its table names decide whether
		/// statements hit the live or the Temp tables.
		/// </summary>
		static SQL sql = new SQL();

		/// <summary>
		/// true selects the live tables and false selects the Temp tables, so every later statement
		/// built from sql follows this choice.
		/// </summary>
		public static void SetAccess(bool approved)
        {
			sql = approved ? new SQL() : new SQL_Temp(); 
        }

		public static bool ApprovalMode
        {
			get => sql is SQL_Temp;
        }

		/// <summary>
		/// The credentials are passed to SqlOperations and AuditTrail before the query runs, so
		/// those calls happen even when the login then fails. Only a row whose Username and Pwd
		/// both match and whose Disabled column is NULL counts as a match.
		/// </summary>
		public static async Task<bool> Login(string userName,string password)
		{
			SqlOperations.Login(userName, password);
			AuditTrail.Login(userName, password);

			DataSet ds = new DataSet();
			await SqlOperations.Fill(ds, "select * from [User] where Username = @Username and Pwd = @Password AND Disabled IS NULL",
				new SqlParameter("@Username", userName),
				new SqlParameter("@Password", password));

			if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
			{
				DataRow dr = ds.Tables[0].Rows[0];
				EmsAppData.UserID = Convert.ToInt32(dr["UserID"]);
				EmsAppData.UserName = Convert.ToString(dr["Username"]);
				EmsAppData.UserFullName = Convert.ToString(dr["StaffName"]);

				// SetAccessGroup also sets the FbsUserOperations table mode, so the LastLogin
				// write below already follows the mode chosen for this user's group.
				SetAccessGroup(await SelectRecord( SqlExtract.GetInt32(dr["AccessGroupID"])));

				EmsCommandCenter.EMS.Operations.FileOperations.Login(userName, password);
				await FbsUserOperations.EditRecord(new FbsUserEx(dr) { LastLogin = DateTime.Now });
				return true;
			}
			return false;
		}

		/// <summary>
		/// Replaces the group's whole power list with the given rows; a null array leaves the list
		/// empty, which is how the no-power select path is served.
		/// </summary>
		public static void CopyFromDataRow(AccessGroup record, DataRow[] children)
        {
			record.Powers.Clear();
			if (children != null)
			{
				foreach (DataRow dr in children)
				{
					AccessPower ap = new AccessPower();
					ap.Command = SqlExtract.GetString(dr["Command"]);
					ap.Flags = SqlExtract.GetString(dr["Flags"]);
					record.Powers.Add(ap);
				}
			}
        }

		public static async Task<List<AccessGroup>> SelectRecords()
        {
			return await SelectRecords(true);
        }

		/// <summary>
		/// Builds users field by field rather than from the whole row; the "as DateTime?" cast
		/// turns a DBNull LastLogin into null instead of throwing.
		/// </summary>
		public static async Task<List<FbsUserEx>> GetUsers(int accessGroupID)
		{
			DataSet ds = new DataSet();
			await SqlOperations.Fill(ds, "SELECT * FROM [User] WHERE AccessGroupID = @AccessGroupID", new SqlParameter("@AccessGroupID", accessGroupID));
			List<FbsUserEx> userList = new List<FbsUserEx>();
			foreach (DataRow dr in ds.Tables[0].Rows)
			{
				FbsUserEx ag = new FbsUserEx();
				ag.UserID = SqlExtract.GetInt32(dr["UserID"]);
				ag.StaffName = SqlExtract.GetString(dr["StaffName"]);
				ag.StaffRef = SqlExtract.GetString(dr["StaffRef"]);
				ag.Username = SqlExtract.GetString(dr["Username"]);
				ag.Pwd = SqlExtract.GetString(dr["Pwd"]);
				ag.LastLogin = dr["LastLogin"] as DateTime?;
				ag.AccessGroupID = SqlExtract.GetInt32(dr["AccessGroupID"]);
				userList.Add(ag);
			}
			return userList;
		}

		/// <summary>
		/// With includePower the query returns two result sets, groups then powers, and a relation
		/// links them by AccessGroupID. Without it only the first set exists and every group gets
		/// an empty power list.
		/// </summary>
		public static async Task<List<AccessGroup>> SelectRecords(bool includePower)
		{


			DataSet ds = new DataSet();
			await SqlOperations.Fill(ds, includePower ? sql.SELECT_ALL : sql.SELECT_ALL_NO_POWER);
			if (includePower)
			{
				// The final false skips constraint creation, so a power row whose group is absent
				// does not make the relation throw.
				ds.Relations.Add("GROUP_POWER", ds.Tables[0].Columns["AccessGroupID"], ds.Tables[1].Columns["AccessGroupID"], false);
			}
			List<AccessGroup> groupList = new List<AccessGroup>();
			foreach (DataRow dr in ds.Tables[0].Rows)
			{
				AccessGroup ag = new AccessGroup(dr);
				CopyFromDataRow(ag, includePower ? dr.GetChildRows("GROUP_POWER") : null);
				groupList.Add(ag);
			}
			return groupList;
		}

		/// <summary>
		/// Always reads the live AccessGroup and AccessPower tables, whatever the current sql mode,
		/// and returns null when no group has that ID.
		/// </summary>
		public static async Task<AccessGroup> SelectRecord(int accessGroupID)
		{
			DataSet ds = new DataSet();
			await SqlOperations.Fill(ds, "SELECT * FROM [AccessGroup] WHERE AccessGroupID = @AccessGroupID; SELECT * FROM [AccessPower] WHERE AccessGroupID = @AccessGroupID",
				new SqlParameter("@AccessGroupID", accessGroupID)
				);
			ds.Relations.Add("GROUP_POWER", ds.Tables[0].Columns["AccessGroupID"], ds.Tables[1].Columns["AccessGroupID"], false);

			// The loop returns on its first row, so at most one group is built.
			foreach (DataRow dr in ds.Tables[0].Rows)
			{
				AccessGroup agEdit = new AccessGroup(dr);
				CopyFromDataRow(agEdit, dr.GetChildRows("GROUP_POWER"));
				return agEdit;
			}
			return null;
		}

		/// <summary>
		/// The group's access columns take the session's current module switches, not values from
		/// the record. The new identity comes back from SCOPE_IDENTITY and is written into the
		/// record before the powers are inserted, because every power row needs it.
		/// </summary>
		public static async Task<AccessGroup> AddRecord(AccessGroup record)
		{
			record.AccessGroupID = await SqlOperations.GetID(sql.ADD_ACCESS_GROUP,
				new SqlParameter("@AccessGroupName", record.AccessGroupName),
				new SqlParameter("@EmsAccess", EmsAppData.IsEmsEnabled),
				new SqlParameter("@FbsAccess", EmsAppData.IsFbsEnabled),
				new SqlParameter("@CfsAccess", EmsAppData.IsCfsEnabled),
				new SqlParameter("@CmsAccess", EmsAppData.IsCmsEnabled),
				new SqlParameter("@DtdAccess", EmsAppData.IsDtdEnabled),
				new SqlParameter("@FasAccess", EmsAppData.IsFasEnabled),
				new SqlParameter("@KpjAccess", EmsAppData.IsKpjEnabled),
				new SqlParameter("@ExtendedQueueEnabled", EmsAppData.ExtendedQueueEnabled?2727:0),
				new SqlParameter("@MappedRole", string.IsNullOrEmpty( record.MappedRole)? (object)DBNull.Value : record.MappedRole)

				);
			foreach (AccessPower p in record.Powers)
			{
				await SqlOperations.Execute(sql.ADD_ACCESS_POWER,
					new SqlParameter("@AccessGroupID", record.AccessGroupID),
					new SqlParameter("@Command", p.Command),
					new SqlParameter("@Flags", p.Flags));
			}

			AuditTrail.WriteLog("ACCESS", "----");
			AuditTrail.WriteLog("ACCESS", "Add Access Group: {0}", record.AccessGroupID.ToString());
			AuditTrail.WriteLog("ACCESS", "Name: {0}", record.AccessGroupName);
			foreach (AccessPower ap in record.Powers)
			{
				AuditTrail.WriteLog("ACCESS", "Power: {0} // {1}", ap.Command, ap.Flags);
			}
			return record;
		}

		/// <summary>
		/// Returns null for the root group, so callers must expect null. UPDATE_ACCESS_GROUP also
		/// deletes all the group's power rows, and the loop below re-inserts the record's list, so
		/// powers are replaced as a whole rather than merged.
		/// </summary>
		public static async Task<AccessGroup> EditRecord(AccessGroup record)
		{
			if (record.AccessGroupID == ROOT_ID) // cannot edit Superuser
				return null;



			await SqlOperations.Execute(sql.UPDATE_ACCESS_GROUP,
				new SqlParameter("@AccessGroupID", record.AccessGroupID),
				new SqlParameter("@AccessGroupName", record.AccessGroupName),
				new SqlParameter("@MappedRole", string.IsNullOrEmpty( record.MappedRole)? (object)DBNull.Value: record.MappedRole ) // null is bad
				);
			foreach (AccessPower p in record.Powers)
			{
				await SqlOperations.Execute(sql.ADD_ACCESS_POWER,
					   new SqlParameter("@AccessGroupID", record.AccessGroupID),
					   new SqlParameter("@Command", p.Command),
					   new SqlParameter("@Flags", p.Flags));
			}

			AuditTrail.WriteLog("ACCESS", "----");
			AuditTrail.WriteLog("ACCESS", "Edit Access Group: {0}", record.AccessGroupID.ToString());
			AuditTrail.WriteLog("ACCESS", "Name: {0}", record.AccessGroupName);
			foreach (AccessPower ap in record.Powers)
			{
				AuditTrail.WriteLog("ACCESS", "Power: {0} // {1}", ap.Command, ap.Flags);
			}
			return record;
		}

		/// <summary>
		/// Counterpart of EditRecord for the root group only: it swaps the power rows and leaves
		/// the group row, including its name, unchanged. Any other ID returns null.
		/// </summary>
		public static async Task<AccessGroup> LoadRootPower(AccessGroup record)
        {
			if (record.AccessGroupID != ROOT_ID)
				return null;

			await SqlOperations.Execute("DELETE " + sql.POWER_TABLE_NAME + " WHERE AccessGroupID = @AccessGroupID",
				new SqlParameter("@AccessGroupID", record.AccessGroupID));

			foreach (AccessPower p in record.Powers)
			{
				await SqlOperations.Execute(sql.ADD_ACCESS_POWER,
					   new SqlParameter("@AccessGroupID", record.AccessGroupID),
					   new SqlParameter("@Command", p.Command),
					   new SqlParameter("@Flags", p.Flags));
			}

			AuditTrail.WriteLog("ACCESS", "----");
			AuditTrail.WriteLog("ACCESS", "Edit Access Group: {0}", record.AccessGroupID.ToString());
			AuditTrail.WriteLog("ACCESS", "Name: {0}", record.AccessGroupName);
			foreach (AccessPower ap in record.Powers)
			{
				AuditTrail.WriteLog("ACCESS", "Power: {0} // {1}", ap.Command, ap.Flags);
			}
			return record;
		}

		/// <summary>
		/// Returns false without touching the database for the root group. In Temp mode the delete
		/// statement first records the temp group in AccessGroupDeleted when it carries an
		/// ApprovedAccessGroupID.
		/// </summary>
		public static async Task<bool> DeleteRecord(AccessGroup record)
		{
			if (record.AccessGroupID == ROOT_ID) // cannot delete SuperUser
				return false;

			await SqlOperations.Execute(sql.DELETE_ACCESS_GROUP, new SqlParameter("@AccessGroupID", record.AccessGroupID));

			AuditTrail.WriteLog("ACCESS", "----");
			AuditTrail.WriteLog("ACCESS", "Delete Access Group: {0}", record.AccessGroupID.ToString());
			AuditTrail.WriteLog("ACCESS", "Name: {0}", record.AccessGroupName);
			return true;
		}

		/// <summary>
		/// Stays null until SetAccessGroup runs, so HasAccess returns false before login, while
		/// IsEditable and GetPowers expect a loaded group.
		/// </summary>
		static AccessGroup CurrentGroup = null;

		/// <summary>
		/// Each module switch is ANDed with the group's column, so a group can only turn modules
		/// off, never on. Example: IsFbsEnabled true and FbsAccess false gives false, and
		/// IsFbs2Enabled also follows FbsAccess.
		/// </summary>
		public static void SetAccessGroup(AccessGroup ag)
		{
			CurrentGroup = ag;
			EmsAppData.IsEmsEnabled = EmsAppData.IsEmsEnabled && CurrentGroup.EmsAccess;
			EmsAppData.IsFbsEnabled = EmsAppData.IsFbsEnabled && CurrentGroup.FbsAccess;
			EmsAppData.IsFbs2Enabled = EmsAppData.IsFbs2Enabled && CurrentGroup.FbsAccess;
			EmsAppData.IsCfsEnabled = EmsAppData.IsCfsEnabled && CurrentGroup.CfsAccess;
			EmsAppData.IsCmsEnabled = EmsAppData.IsCmsEnabled && CurrentGroup.CmsAccess;
			EmsAppData.IsDtdEnabled = EmsAppData.IsDtdEnabled && CurrentGroup.DtdAccess;
			EmsAppData.IsFasEnabled = EmsAppData.IsFasEnabled && CurrentGroup.FasAccess;
			EmsAppData.IsKpjEnabled = EmsAppData.IsKpjEnabled && CurrentGroup.KpjAccess;
			EmsAppData.ExtendedQueueEnabled = EmsAppData.ExtendedQueueEnabled && CurrentGroup.ExtendedQueueEnabledBool;

			// The live tables are chosen when the group fails the MANAGE_ACCESS check with no
			// flags, or passes it with "V". Any other result puts access-group writes in Temp
			// mode, and user writes follow the same rule for MANAGE_USER.
			SetAccess(!HasAccess(MANAGE_ACCESS,FLAGS_NONE) || HasAccess(MANAGE_ACCESS, MANAGE_ACCESS_FLAGS_APPROVE));
			FbsUserOperations.SetAccess(!HasAccess(MANAGE_USER, FLAGS_NONE) || HasAccess(MANAGE_USER, MANAGE_USER_FLAGS_APPROVE));

			AuditTrail.WriteLog("LOGIN", "----");
			AuditTrail.WriteLog("LOGIN", "UserID: {0}", EmsAppData.UserID.ToString());
			AuditTrail.WriteLog("LOGIN", "User: {0}", EmsAppData.UserFullName);
			AuditTrail.WriteLog("LOGIN", "Access: {0}", CurrentGroup.AccessGroupName);
		}

		public static bool HasAccess(string command, string flags)
		{
			if (CurrentGroup == null)
				return false;
			return CurrentGroup.HasAccess(command, flags);
		}

		public static bool IsEditable(AccessGroup editGroup, bool allowSelf)
        {
			return CurrentGroup.CanEdit(editGroup, allowSelf);
        }

		/// <summary>
		/// Returns a new list, so changes made by the caller do not alter CurrentGroup.Powers.
		/// </summary>
		public static List<AccessPower> GetPowers()
		{
			return new List<AccessPower>(CurrentGroup.Powers);
		}

		/// <summary>
		/// Joins the names of the matched flags with commas and removes the final comma. Example:
		/// command PUBLISH_MEDIA with flags "AEV" gives "Add,Edit,Approve", and APPROVE_PUBLISH
		/// with "135" gives "Level 1 Approval,Level 3 Approval,Publish". When nothing matches, the
		/// raw flags string is returned unchanged.
		/// </summary>
		public static string ConvertFlagsToText(string command, string flags)
		{
			string text = "";
			if (flags.Contains(FLAGS_ADD))
				text += "Add,";

			if (flags.Contains(FLAGS_EDIT))
				text += "Edit,";

			if (flags.Contains(FLAGS_DELETE))
				text += "Delete,";

			foreach (FlagDescriptor s in SPECIAL_FLAGS)
			{
				if (command == s.Command && flags.Contains(s.Flag))
					text += s.FlagName + ",";
			}

			if (text.Length == 0)
				return flags;

			text = text.Remove(text.Length - 1);
			return text;
		}

		public static void AddPower(SqlCommand cmd, string command, string flags)
		{
			cmd.Parameters["@Command"].Value = command;
			cmd.Parameters["@Flags"].Value = flags;
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Runs on the caller's command, and so on its connection and any transaction. The group
		/// row is inserted first. The power rows then use ROOT_ID as their group ID instead of an
		/// ID read back from that insert.
		/// </summary>
		public static void CreateSuper(SqlCommand cmd)
		{
			cmd.CommandText = @"
INSERT INTO [AccessGroup] ([AccessGroupName], [EmsAccess], [FbsAccess], [CfsAccess], [DtdAccess], [FasAccess], [KpjAccess])
VALUES ('SUPER USER', @EmsAccess, @FbsAccess, @CfsAccess, @DtdAccess, @FasAccess, @KpjAccess);";

			cmd.Parameters.AddWithValue("@EmsAccess", EmsAppData.IsEmsEnabled);
			cmd.Parameters.AddWithValue("@FbsAccess", EmsAppData.IsFbsEnabled);
			cmd.Parameters.AddWithValue("@CfsAccess", EmsAppData.IsCfsEnabled);
			cmd.Parameters.AddWithValue("@DtdAccess", EmsAppData.IsDtdEnabled);
			cmd.Parameters.AddWithValue("@FasAccess", EmsAppData.IsFasEnabled);
			cmd.Parameters.AddWithValue("@KpjAccess", EmsAppData.IsKpjEnabled);
			cmd.ExecuteNonQuery();

			cmd.Parameters.Clear();
			cmd.CommandText = "INSERT INTO AccessPower (AccessGroupID, Command, Flags) VALUES (@AccessGroupID, @Command, @Flags)";
			// The parameters are created here with placeholder values, then each AddPower call
			// overwrites them and inserts one row.
			cmd.Parameters.AddWithValue("@AccessGroupID", ROOT_ID);
			cmd.Parameters.AddWithValue("@Command", "" );
			cmd.Parameters.AddWithValue("@Flags", FLAGS_NONE);

			AddPower(cmd, MANAGE_DISPLAY_GROUP, FLAGS_STANDARD);
			AddPower(cmd, MANAGE_DISPLAY, FLAGS_STANDARD);
			AddPower(cmd, MANAGE_MEDIA, FLAGS_STANDARD);
			AddPower(cmd, REPORT_MEDIA, FLAGS_NONE);
			AddPower(cmd, PREVIEW_DISPLAY, FLAGS_NONE);
			AddPower(cmd, PUBLISH_MEDIA, FLAGS_NONE);
			AddPower(cmd, MANAGE_USER, FLAGS_STANDARD);
			AddPower(cmd, MANAGE_ACCESS, FLAGS_STANDARD);
			AddPower(cmd, MANAGE_EVENT, FLAGS_STANDARD);
			AddPower(cmd, MANAGE_FACILITY, FLAGS_STANDARD);
			AddPower(cmd, MANAGE_BOOKER, FLAGS_STANDARD);
			AddPower(cmd, REPORT_EVENT, FLAGS_NONE);
			AddPower(cmd, CONFIG_OPTIONS, FLAGS_EDIT);

			// The content power is granted only when the Fbs2 module is switched on at this point.
			if (EmsAppData.IsFbs2Enabled)
				AddPower(cmd, MANAGE_CONTENT, FLAGS_STANDARD);
		}

		/// <summary>
		/// Used by ConvertFlagsToText to name flags beyond Add, Edit and Delete; an entry applies
		/// only when both the command and the letter match.
		/// </summary>
		public static readonly FlagDescriptor[] SPECIAL_FLAGS = new FlagDescriptor[] 
		{
			new FlagDescriptor { Command = PUBLISH_MEDIA, Flag = PUBLISH_MEDIA_FLAGS_APPROVE , FlagName = "Approve" },
			new FlagDescriptor { Command = MANAGE_DISPLAY_GROUP, Flag = MANAGE_DISPLAY_GROUP_FLAGS_APPROVE, FlagName = "Approve" },
			new FlagDescriptor { Command = MANAGE_ACCESS, Flag = MANAGE_ACCESS_FLAGS_APPROVE, FlagName = "Approve" },
			new FlagDescriptor { Command = MANAGE_ACCESS, Flag = MANAGE_ACCESS_FLAGS_OVERREACH, FlagName = "Overreach" },
			new FlagDescriptor { Command = MANAGE_USER, Flag = MANAGE_USER_FLAGS_APPROVE, FlagName = "Approve" },
			new FlagDescriptor { Command = APPROVE_PUBLISH, Flag = "1", FlagName = "Level 1 Approval" },
			new FlagDescriptor { Command = APPROVE_PUBLISH, Flag = "2", FlagName = "Level 2 Approval" },
			new FlagDescriptor { Command = APPROVE_PUBLISH, Flag = "3", FlagName = "Level 3 Approval" },
			new FlagDescriptor { Command = APPROVE_PUBLISH, Flag = "4", FlagName = "Level 4 Approval" },
			new FlagDescriptor { Command = APPROVE_PUBLISH, Flag = "5", FlagName = "Publish" },
			new FlagDescriptor { Command = MANAGE_EVENT, Flag = MANAGE_EVENT_FLAGS_EDIT_OTHERS, FlagName = "Edit Others" }
		};
		
		/// <summary>
		/// Example: command "MANAGE_MEDIA" gives WorkFolder\Help\MANAGE_MEDIA.txt.
		/// </summary>
		public static string GetHelpFile(string command)
        {
			return Path.Combine(Path.Combine(GlobalSettings.WorkFolder, "Help"), command) + ".txt";
        }

		/// <summary>
		/// Every statement is a property computed on each read from the virtual table names, so a
		/// subclass that overrides only the names redirects every statement, even those it does not
		/// override.
		/// </summary>
		public class SQL
		{
			public virtual string GROUP_TABLE_NAME => "AccessGroup";
			public virtual string POWER_TABLE_NAME => "AccessPower";

			public virtual string SELECT_ALL => "SELECT * FROM " + GROUP_TABLE_NAME + "; SELECT * FROM " + POWER_TABLE_NAME;
			public virtual string SELECT_ALL_NO_POWER => "SELECT * FROM " + GROUP_TABLE_NAME;
			public virtual string SELECT_IDENTITY => "SELECT IDENT_CURRENT('" + GROUP_TABLE_NAME + "')";

			public virtual string ADD_ACCESS_GROUP => 
				"INSERT INTO " + GROUP_TABLE_NAME + " ([AccessGroupName], [EmsAccess], [FbsAccess], [CfsAccess], [CmsAccess], [DtdAccess], [FasAccess], [KpjAccess],[ExtendedQueueEnabled],[MappedRole]) VALUES (@AccessGroupName, @EmsAccess, @FbsAccess, @CfsAccess, @CmsAccess, @DtdAccess, @FasAccess, @KpjAccess,@ExtendedQueueEnabled,@MappedRole); " + "SELECT SCOPE_IDENTITY();";

			/// <summary>
			/// Updates the group row and deletes all of its power rows in one batch; callers
			/// re-insert the powers afterwards.
			/// </summary>
			public virtual string UPDATE_ACCESS_GROUP =>
				"UPDATE " + GROUP_TABLE_NAME + " SET [AccessGroupName] = @AccessGroupName, [MappedRole] = @MappedRole WHERE AccessGroupID = @AccessGroupID; DELETE " + POWER_TABLE_NAME + " WHERE AccessGroupID = @AccessGroupID;";

			public virtual string ADD_ACCESS_POWER => "INSERT INTO " + POWER_TABLE_NAME + " (AccessGroupID, Command, Flags) VALUES (@AccessGroupID, @Command, @Flags)";

			public virtual string DELETE_ACCESS_GROUP => "DELETE " + GROUP_TABLE_NAME + " WHERE AccessGroupID = @AccessGroupID; DELETE " + POWER_TABLE_NAME + " WHERE AccessGroupID = @AccessGroupID;";
		}

		public class SQL_Temp : SQL
		{
			public override string GROUP_TABLE_NAME => "AccessGroupTemp";
			public override string POWER_TABLE_NAME => "AccessPowerTemp";

			/// <summary>
			/// base.DELETE_ACCESS_GROUP still uses the overridden table names, so the appended
			/// deletes act on the Temp tables.
			/// </summary>
			public override string DELETE_ACCESS_GROUP => "insert into AccessGroupDeleted (AccessGroupID, ApprovedAccessGroupID) SELECT AccessGroupID, ApprovedAccessGroupID FROM AccessGroupTemp WHERE AccessGroupID = @AccessGroupID AND ApprovedAccessGroupID IS NOT NULL; " + base.DELETE_ACCESS_GROUP;

		}

		/// <summary>
		/// The ID the root group receives from CreateSuper; EditRecord, DeleteRecord and
		/// LoadRootPower each check it.
		/// </summary>
		public static int ROOT_ID = 1;
		/// <summary>
		/// Always writes to AccessGroupTemp directly, whatever the current sql mode, linking a temp
		/// group to the group ID it corresponds to.
		/// </summary>
		public static async Task SetApprovedAccessGroupID(int oldAccessGroupID,int approvedAccessGroupID)
        {
			await SqlOperations.Execute("UPDATE AccessGroupTemp SET ApprovedAccessGroupID = @ApprovedAccessGroupID WHERE AccessGroupID = @OldAccessGroupID", 
				new SqlParameter("@OldAccessGroupID",oldAccessGroupID),
				new SqlParameter("@ApprovedAccessGroupID", approvedAccessGroupID));

			AuditTrail.WriteLog("ACCESS_GROUP", "----");
			AuditTrail.WriteLog("ACCESS_GROUP", "Approved Access Group: {0},{1}",  oldAccessGroupID, approvedAccessGroupID);
		}

		/// <summary>
		/// Looks for the AccessGroupTemp row linked to this group's ID. If one is found, the record
		/// takes that row's ID and is written over it, with LoadRootPower for the root and
		/// EditRecord for the rest. If none is found, AddRecord creates a group through the current
		/// sql, and the original ID is then linked to the new one.
		/// </summary>
		public static async Task LoadApprovedAccessGroup(AccessGroup grp)
		{
			DataSet ds = new DataSet();
			await SqlOperations.Fill(ds, "SELECT * FROM AccessGroupTemp WHERE ApprovedAccessGroupID = @AccessGroupID",
				new SqlParameter("@AccessGroupID", grp.AccessGroupID)
				);

			if (ds.Tables[0].Rows.Count > 0)
            {
				grp.AccessGroupID = DbConvert.ToInt32(ds.Tables[0].Rows[0]["AccessGroupID"]);
				if (grp.AccessGroupID != ROOT_ID)
					await EditRecord(grp);
				else
					await LoadRootPower(grp);
			}
			else
            {
				// Saved first because AddRecord overwrites grp.AccessGroupID with the new
				// identity.
				int approvedAccessGroupID = grp.AccessGroupID;
				await AddRecord(grp);
				await SetApprovedAccessGroupID(grp.AccessGroupID, approvedAccessGroupID);

			}

		}


	}
}
