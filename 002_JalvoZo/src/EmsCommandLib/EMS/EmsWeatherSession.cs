/*
 * Entity for a span of time on one display, within a project, during which a single weather name
 * applied. It has both start and end times, where EmsWeatherEntry records only one moment.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EmsCommandLib.EMS;

public class EmsWeatherSession
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int WeatherSessionID { get; set; }

    public int DisplayID { get; set; }

    public int ProjectID { get; set; }
    public Project Project { get; set; }

    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }

    public string WeatherName { get; set; }
}
