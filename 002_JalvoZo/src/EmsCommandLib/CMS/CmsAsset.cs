/*
 * Extends the CMS asset base with a Project navigation property, linked through ProjectID and left
 * out of JSON.
 */
using EmsCommandLib.EMS;
using JalvoZo.Models;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace EmsCommandLib.CMS;

public class CmsAsset : CmsAssetBase
{
    [JsonIgnore]
    [ForeignKey(nameof(ProjectID))]
    public virtual Project Project { get; set; }
}
