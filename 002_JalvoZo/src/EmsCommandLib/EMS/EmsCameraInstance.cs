/*
 * Entity for a named camera within a project; the database generates CameraInstanceID, and
 * EmsViewerRecord refers to it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EmsCommandLib.EMS;

public class EmsCameraInstance
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int CameraInstanceID { get; set; }

    public string CameraName { get; set; }

    public int ProjectID { get; set; }
    public Project Project { get; set; }
}
