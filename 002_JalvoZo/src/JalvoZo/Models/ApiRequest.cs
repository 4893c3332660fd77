/*
 * Request envelopes carrying a device ID and access token, with a generic subclass that adds a
 * typed payload.
 */
namespace JalvoZo.Models
{
    public class ApiRequest
    {
        public int MobileDeviceID { get; set; }
        public string AccessToken { get; set; }
    }

    public class ApiRequest<T> : ApiRequest
    {
        public T Data { get; set; }

        public ApiRequest() { }
        public ApiRequest(T data)
        {
            this.Data = data;
        }
    }
}
