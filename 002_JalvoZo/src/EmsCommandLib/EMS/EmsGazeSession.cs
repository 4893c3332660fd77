using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EmsCommandLib.EMS;

/// <summary>
/// One viewer's expression, gender and age over a time span, tied to a viewer record.
/// </summary>
public class EmsGazeSession
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int GazeSessionID { get; set; }

    public int ViewerRecordID { get; set; }

    public EmsViewerRecord ViewerRecord { get; set; }


    /// <summary>
    /// display id is tracked at the gaze level because the gaze files
    /// are date-based, not display based
    /// </summary>
    public int DisplayID { get; set; }
    /// <summary>
    /// Which frame of the display was being looked at.
    /// </summary>
    public int FrameNumber { get; set; }
    public string ExpressionName { get; set; }
    public string Gender { get; set; }
    public int Age { get; set; }

    public int ProjectID { get; set; }
    public Project Project { get; set; }

    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
}
