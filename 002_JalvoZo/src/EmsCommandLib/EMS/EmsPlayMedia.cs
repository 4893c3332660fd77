using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EmsCommandLib.EMS;

/// <summary>
/// One row per distinct media name, so many play records can share the same MediaID.
/// </summary>
public class EmsPlayMedia
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int MediaID { get; set; }

    /// <summary>
    /// this should be the file.  If the file is a video, this is previewed in the display window.
    /// If it's an image, it's previewed in the frame.  Image files can act as the playlist.
    /// The playlist will always be first in the list of previews to display, and the file will be second.
    /// </summary>
    public string MediaName { get; set; }
}
