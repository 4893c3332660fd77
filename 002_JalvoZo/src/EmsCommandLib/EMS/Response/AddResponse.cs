/*
 * Returns the ID of a newly added item.
 */
namespace EmsCommandLib.EMS.Response;

public class AddResponse
{
    public int ID { get; set; }
}
