using JalvoZo.Models;

namespace EmsCommandWeb.Data
{
    /// <summary>
    /// The command server's company record, as the models navigate to it (a CompanyBase and so a ThemeData).
    /// </summary>
    public class Company : CompanyBase
    {
    }

    /// <summary>
    /// The command server's user record, as the models navigate to it.
    /// </summary>
    public class ApplicationUser
    {
        public string FullName { get; set; }
    }
}
