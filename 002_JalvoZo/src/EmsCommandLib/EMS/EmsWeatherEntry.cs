using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EmsCommandLib.EMS;

/// <summary>
/// This entry keeps track of the weather at the beginning of a file play
/// </summary>
public class EmsWeatherEntry
{
    /// <summary>
    /// A single point-in-time weather reading, unlike a session which has a start and an end.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int WeatherEntryID { get; set; }

    public int DisplayID { get; set; }

    public int ProjectID { get; set; }
    public Project Project { get; set; }

    /// <summary>
    /// Taken when a file play begins, so it lines up with the play record StartTime.
    /// </summary>
    public DateTime EntryTime { get; set; }

    public string WeatherName { get; set; }
}
