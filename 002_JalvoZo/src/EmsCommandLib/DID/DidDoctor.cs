/*
 * Extends the DID doctor base with navigations to its category and its project, each keyed by an
 * inherited ID.
 */
using EmsCommandLib.EMS;
using JalvoZo.Models;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace EmsCommandLib.DID;

public class DidDoctor : DidDoctorBase
{
    /// <summary>
    /// Both navigations are ignored in JSON, so a serialized doctor does not loop back through its
    /// category's Doctors list.
    /// </summary>
    [JsonIgnore]
    [ForeignKey(nameof(DidCategoryID))]
    public virtual DidCategory DidCategory { get; set; }

    [JsonIgnore]
    [ForeignKey(nameof(ProjectID))]
    public virtual Project Project { get; set; }
}
