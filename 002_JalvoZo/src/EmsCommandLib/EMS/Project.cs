using EmsCommandWeb.Data;
using JalvoZo.Models;
using System.ComponentModel.DataAnnotations.Schema;

namespace EmsCommandLib.EMS;

/// <summary>
/// this project represents ONE of the displays in a signage setup at a location
/// </summary>
public class Project : ProjectBase
{
    /// <summary>
    /// Ties the Company navigation to CompanyID inherited from ProjectBase.
    /// </summary>
    [ForeignKey(nameof(CompanyID))]
    public virtual Company Company { get; set; }
}
