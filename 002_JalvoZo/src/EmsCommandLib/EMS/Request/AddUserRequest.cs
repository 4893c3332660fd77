/*
 * Carries the full name, username, password and PIN for a new user.
 */
namespace EmsCommandLib.EMS.Request;

public class AddUserRequest
{
    public string FullName { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public string Pin { get; set; }
}
