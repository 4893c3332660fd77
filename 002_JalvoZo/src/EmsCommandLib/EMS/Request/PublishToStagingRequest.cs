/*
 * Carries the company ID and user ID for a publish to staging.
 */
namespace EmsCommandLib.EMS.Request;

public class PublishToStagingRequest
{
    public int CompanyID { get; set; }
    public int UserID { get; set; }
}
