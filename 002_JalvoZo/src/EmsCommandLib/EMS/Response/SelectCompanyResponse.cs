/*
 * Returns the selected company's ID and name.
 */
namespace EmsCommandLib.EMS.Response;

public class SelectCompanyResponse
{
    public int CompanyID { get; set; }
    public string CompanyName { get; set; }
}
