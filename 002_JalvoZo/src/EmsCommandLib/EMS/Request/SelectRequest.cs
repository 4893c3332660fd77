/*
 * Carries a single ID for a select call.
 */
namespace EmsCommandLib.EMS.Request;

public class SelectRequest
{
    public int ID { get; set; }
}
