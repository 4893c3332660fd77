/*
 * Models an access group loaded from a data row: seven module access switches, an extended-queue
 * setting, a mapped role and a list of per-command powers whose flags are single characters.
 * HasAccess and CanEdit answer permission questions by matching commands and checking flag
 * characters. Merge folds another group into this one as a union, and the copy constructor (also
 * reached through Copy) duplicates each power so the copy's flags can change independently.
 * FlagDescriptor pairs a command and flag with a display name.
 */
using JalvoZo.Models;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Linq;

namespace EmsCommandCenter
{
  public class AccessGroup
  {
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Key]
    public int AccessGroupID { get; set; }
    public string AccessGroupName { get; set; }

    public bool EmsAccess { get; set; }
    public bool FbsAccess { get; set; }
    public bool CfsAccess { get; set; }
    public bool CmsAccess { get; set; }
    public bool DtdAccess { get; set; }
    public bool FasAccess { get; set; }
    public bool KpjAccess { get; set; }

    public int ExtendedQueueEnabled { get; set; }
    /// <summary>
    /// Only the stored value 2727 reads as true; setting true writes 2727 and setting false writes
    /// 0.
    /// </summary>
    [NotMapped] public bool ExtendedQueueEnabledBool { get { return ExtendedQueueEnabled == 2727; } set { ExtendedQueueEnabled = value ? 2727 : 0; } }
    public string MappedRole { get; set; }

    public List<AccessPower> Powers { get; set; } = new List<AccessPower>();

    public AccessGroup()
    {
    }

    public AccessGroup(DataRow dr)
    {
      // The boolean and integer reads pass false and 0 as the default arguments for their columns.
      AccessGroupID = SqlExtract.GetInt32(dr["AccessGroupID"]);
      AccessGroupName = SqlExtract.GetString(dr["AccessGroupName"]);
      EmsAccess = SqlExtract.GetBoolean(dr["EmsAccess"], false);
      FbsAccess = SqlExtract.GetBoolean(dr["FbsAccess"], false);
      CfsAccess = SqlExtract.GetBoolean(dr["CfsAccess"], false);
      CmsAccess = SqlExtract.GetBoolean(dr["CmsAccess"], false);
      DtdAccess = SqlExtract.GetBoolean(dr["DtdAccess"], false);
      FasAccess = SqlExtract.GetBoolean(dr["FasAccess"], false);
      KpjAccess = SqlExtract.GetBoolean(dr["KpjAccess"], false);
      ExtendedQueueEnabled = SqlExtract.GetInt32(dr["ExtendedQueueEnabled"],0);
      MappedRole = SqlExtract.GetString(dr["MappedRole"]);
    }

    public AccessGroup(AccessGroup value)
    {
      AccessGroupID = value.AccessGroupID;
      AccessGroupName = value.AccessGroupName;
      EmsAccess = value.EmsAccess;
      FbsAccess = value.FbsAccess;
      CfsAccess = value.CfsAccess;
      CmsAccess = value.CmsAccess;
      DtdAccess = value.DtdAccess;
      FasAccess = value.FasAccess;
      KpjAccess = value.KpjAccess;
      ExtendedQueueEnabled = value.ExtendedQueueEnabled;
      MappedRole = value.MappedRole;
      // Each power is rebuilt rather than shared, so a later Merge that appends flags to the copy
      // leaves the source group's powers unchanged.
      foreach (var power in value.Powers)
      {
        var powerCopy = new AccessPower();
        powerCopy.Command = power.Command;
        powerCopy.Flags = power.Flags;
        Powers.Add(powerCopy);
      }
    }

    /// <summary>
    /// The first power whose Command matches decides the result: every character in flags must
    /// appear in its Flags. For example, with Flags "RO", asking for "O" gives true and asking for
    /// "OW" gives false. An empty flags string returns true whenever the command is present.
    /// </summary>
    public bool HasAccess(string command, string flags)
    {
      foreach (var level in Powers)
      {
        if (level.Command == command)
        {
          foreach (var flag in flags)
            if (!level.Flags.Contains(flag))
              return false;
          return true;
        }
      }
      return false;
    }

    public bool CanEdit(AccessGroup editGroup, bool allowSelf)
    {
      // Outside approval mode, editing one's own group is settled by allowSelf alone, before the
      // MANAGE_ACCESS check can grant it.
      if (!AccessOperations.ApprovalMode)
        if (AccessGroupID == editGroup.AccessGroupID)
          return allowSelf;

      if (HasAccess("MANAGE_ACCESS", "O"))
        return true;

      // Otherwise the editor must hold every command and every flag of the target group; a target
      // with no powers is always editable.
      foreach (var editPower in editGroup.Powers)
      {
        var power = Powers.FirstOrDefault(p => p.Command == editPower.Command);
        if (power == null)
          return false;
        foreach (var flag in editPower.Flags)
          if (!power.Flags.Contains(flag))
            return false;
      }

      return true;
    }

    public void Merge(AccessGroup value)
    {
      EmsAccess |= value.EmsAccess;
      FbsAccess |= value.FbsAccess;
      CfsAccess |= value.CfsAccess;
      CmsAccess |= value.CmsAccess;
      DtdAccess |= value.DtdAccess;
      FasAccess |= value.FasAccess;
      KpjAccess |= value.KpjAccess;
      // Integer OR keeps 2727 when either side holds 2727 and the other holds 0, for example 0 |
      // 2727 = 2727.
      ExtendedQueueEnabled |= value.ExtendedQueueEnabled;

      foreach (var otherPower in value.Powers)
      {
        var power = Powers.FirstOrDefault(p => p.Command == otherPower.Command);
        // A copy of the other group's AccessPower is added, so later flag merges into it leave the
        // source group untouched.
        if (power == null)
          Powers.Add(new AccessPower { Command = otherPower.Command, Flags = otherPower.Flags });
        else
          foreach (var flag in otherPower.Flags)
            if (!power.Flags.Contains(flag))
              power.Flags += flag;
      }
    }

    public static AccessGroup Copy(AccessGroup value)
    {
      return new AccessGroup(value);
    }
  }

  public class FlagDescriptor
  {
    public string Command;
    public string Flag;
    public string FlagName;

    /// <summary>
    /// Converting a descriptor to a string shows only FlagName, not Command or Flag.
    /// </summary>
    public override string ToString()
    {
      return FlagName;
    }
  }
}
