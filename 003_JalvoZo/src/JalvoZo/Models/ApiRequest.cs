/*
 * Carries a mobile device ID and an access token for an API call.
 */
namespace JalvoZo.Models
{
    public class ApiRequest
    {
        public int MobileDeviceID { get; set; }
        public string AccessToken { get; set; }
    }   
}
