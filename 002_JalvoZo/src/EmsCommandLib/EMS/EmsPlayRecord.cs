using EmsCommandCenter;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EmsCommandLib.EMS;

/// <summary>
/// One media play on one frame of one display, with its start and end times.
/// </summary>
public class EmsPlayRecord
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int PlayRecordID { get; set; }

    public int DisplayID { get; set; }
    public virtual EmsDisplay Display { get; set; }


    //trigger index (idx) files
    //they are sent to the clients with the standard SendFile process
    //they are collected with the standard GetAllFiles process
    [Column(TypeName = "date")]
    public DateTime FileDate { get; set; }

    /// <summary>
    /// No foreign key id property sits beside this navigation, so its mapping rests on model
    /// configuration.
    /// </summary>
    public EmsPlayIndex Index { get; set; }

    public int MediaID { get; set; }
    public virtual EmsPlayMedia Media { get; set; }

    public int FrameID { get; set; }
    public virtual EmsPlayFrame Frame { get; set; }

    /// <summary>
    /// Project is not virtual, so it is not lazily loaded and must be included explicitly.
    /// </summary>
    public int ProjectID { get; set; }
    public Project Project { get; set; }

    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }

}
