/*
 * Pairs a playlist file name with a display group ID.
 */
namespace EmsCommandLib.EMS.Request;

public class ReadPlaylistRequest
{
    public string PlaylistFile { get; set; }
    public int DisplayGroupID { get; set; }
}
