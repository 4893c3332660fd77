/*
 * Returns a server version number and a session ID.
 */
namespace EmsCommandLib.EMS.Response;

public class TestResponse
{
    public int ServerVersion { get; set; }
    public string SessionID { get; set; }
}
