/*
 * Carries the ID of the company to select.
 */
namespace EmsCommandLib.EMS.Request;

public class SelectCompanyRequest
{
    public int CompanyID { get; set; }
}
