/*
 * Wraps display groups and displays with a comparison status, so old and new versions can be
 * returned together for approval. Each wrapper is built in one of two ways. From a DataRow, it
 * takes the status given and reads an approved ID when that column exists. From an existing
 * object, it is marked Original and has no approved ID. DisplayGroupApprovalResponse collects old
 * and new lists of both wrapper kinds, plus the file object being approved.
 */
using EmsCommandCenter;
using System.Collections.Generic;
using System.Data;

namespace EmsCommandLib.EMS.Response;

public class ComparableDisplayGroup : EmsDisplayGroup
{
    public CompareStatus Status { get; set; }
    public int? ApprovedDisplayGroupID { get; set; }

    public ComparableDisplayGroup()
    {
    }

    public ComparableDisplayGroup(DataRow row, CompareStatus status) : base(row)
    {
        Status = status;

        // Checking for the column first lets one constructor read result sets with or without
        // approval data. Reading a missing column from a DataRow would throw an ArgumentException;
        // here it gives null instead.
        if (row.Table.Columns.Contains("ApprovedDisplayGroupID"))
            ApprovedDisplayGroupID = DbConvert.ToInt32(row["ApprovedDisplayGroupID"]);
        else
            ApprovedDisplayGroupID = null;
    }

    public ComparableDisplayGroup(EmsDisplayGroup edg) : base(edg)
    {
        Status = CompareStatus.Original;
        ApprovedDisplayGroupID = null;
    }
}

public class ComparableDisplay : EmsDisplay
{
    public CompareStatus Status { get; set; }
    public int? ApprovedDisplayID { get; set; }
    public ComparableDisplayGroup ComparedDisplayGroup { get; set; }

    public ComparableDisplay()
    {
    }

    public ComparableDisplay(DataRow row, CompareStatus status) : base(row)
    {
        Status = status;
        if (row.Table.Columns.Contains("ApprovedDisplayID"))
            ApprovedDisplayID = DbConvert.ToInt32(row["ApprovedDisplayID"]);
        else
            ApprovedDisplayID = null;
    }

    /// <summary>
    /// Stores the wrapped group passed in alongside the display, in addition to whatever group data
    /// the base copy holds.
    /// </summary>
    public ComparableDisplay(EmsDisplay display, ComparableDisplayGroup edg) : base(display)
    {
        Status = CompareStatus.Original;
        ApprovedDisplayID = null;
        ComparedDisplayGroup = edg;
    }
}

public class DisplayGroupApprovalResponse
{
    public List<ComparableDisplay> OldDisplays { get; set; }
    public List<ComparableDisplay> NewDisplays { get; set; }

    public List<ComparableDisplayGroup> OldDisplayGroups { get; set; }
    public List<ComparableDisplayGroup> NewDisplayGroups { get; set; }

    public FileDirObject ApprovingFdo { get; set; }
}
