/*
 * Carries the username and password submitted for login.
 */
namespace EmsCommandLib.EMS.Request;

public class LoginRequest
{
    public string Username { get; set; }
    public string Password { get; set; }
}
