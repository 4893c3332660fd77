/*
 * Adds a typed Data payload to the ApiRequest base, supplied through the constructor or set
 * afterwards.
 */
using JalvoZorary.Models;

namespace JalvoZo.Models
{
    public class ApiRequest<T> : ApiRequest
    {
        public T Data { get; set; }

        public ApiRequest()
        {
        }

        public ApiRequest(T data)
        {
            Data = data;
        }
    }
}
