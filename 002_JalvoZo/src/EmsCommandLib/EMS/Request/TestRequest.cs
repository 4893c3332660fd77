/*
 * Carries the challenge string sent with a test call.
 */
namespace EmsCommandLib.EMS.Request;

public class TestRequest
{
    public string Challenge { get; set; }
}
