/*
 * Entity for one frame of a display: its number, width, height, X and Y, its name and its playlist
 * name. The database generates FrameID.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EmsCommandLib.EMS;

public class EmsPlayFrame
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int FrameID { get; set; }
    public int DisplayID { get; set; }
    public int FrameNumber { get; set; }
    public int FrameWidth { get; set; }
    public int FrameHeight { get; set; }
    public int FrameX { get; set; }
    public int FrameY { get; set; }
    public string FrameName { get; set; }
    public string PlaylistName { get; set; }
}
