/*
 * Entity for one viewer seen by a camera instance on a given file date, with start and end times.
 * Sorting uses only the database-generated ID, not the times.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EmsCommandLib.EMS;

public class EmsViewerRecord : IComparable<EmsViewerRecord>
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int ViewerRecordID { get; set; }

    public int CameraInstanceID { get; set; }
    public virtual EmsCameraInstance CameraInstance { get; set; }

    [Column(TypeName = "date")]
    public DateTime FileDate { get; set; }

    public int ViewerNumber { get; set; }

    public int ProjectID { get; set; }
    public Project Project { get; set; }

    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }

    /// <summary>
    /// Equal IDs return zero. A null other throws NullReferenceException because
    /// other.ViewerRecordID is read directly.
    /// </summary>
    public int CompareTo(EmsViewerRecord other)
    {
        return ViewerRecordID.CompareTo(other.ViewerRecordID);
    }
}
