/*
 * Carries an optional company ID, which may be null.
 */
namespace EmsCommandLib.EMS.Request;

public class CompanyRequest
{
    public int? CompanyID { get; set; }
}
