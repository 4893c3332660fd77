/*
 * Names the file being approved, with an optional company ID.
 */
namespace EmsCommandLib.EMS.Request;

public class ApproveDisplayGroupRequest
{
    public int? CompanyID { get; set; }
    public string ApprovingFileName { get; set; }
}
