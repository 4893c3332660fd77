/*
 * Pairs one user ID with one display group ID.
 */
namespace EmsCommandLib.EMS;

public class DisplayGroupAccess
{
    public int UserID { get; set; }
    public int DisplayGroupID { get; set; }
}
