/*
 * Extends the DID category base with a Project navigation hidden from JSON, plus the category's
 * list of doctors.
 */
using EmsCommandLib.EMS;
using JalvoZo.Models;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace EmsCommandLib.DID;

public class DidCategory : DidCategoryBase
{
    [JsonIgnore]
    [ForeignKey(nameof(ProjectID))]
    public virtual Project Project { get; set; }

    /// <summary>
    /// Starts as an empty list, so a new category can take doctors without a null check.
    /// </summary>
    public List<DidDoctor> Doctors { get; set; } = new();
}
