/*
 * Returned after login: the application and user IDs, the user's names, the active company, the
 * role, the access group and a list of companies.
 */
using EmsCommandCenter;
using System.Collections.Generic;
using JalvoZo.Models;

namespace EmsCommandLib.EMS.Response;

public class LoginResponse
{
    public int ApplicationUserID { get; set; }
    public int UserID { get; set; }
    public string UserName { get; set; }
    public string FullName { get; set; }
    public int ActiveCompanyID { get; set; }
    public string RoleID { get; set; }
    public AccessGroup AccessGroup { get; set; }
    public List<CompanyBase> Companies { get; set; }
}
