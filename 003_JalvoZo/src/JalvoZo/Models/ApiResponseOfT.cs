/*
 * Extends ApiResponse with a typed Data payload, passing any error code or message to the matching
 * base constructor and storing the payload only when one is given.
 */
using JalvoZorary.Errors;
using JalvoZorary.Models;

namespace JalvoZo.Models
{
    public class ApiResponse<T> : ApiResponse
    {
        public T Data { get; set; }

        public ApiResponse()
        {
        }

        public ApiResponse(T data)
        {
            Data = data;
        }
        /// <summary>
        /// Overloads without a data argument leave Data at default(T), such as null for a reference
        /// type or 0 for int.
        /// </summary>
        public ApiResponse(ErrorCodes code) : base(code) { }

        public ApiResponse(ErrorCodes code, T data) : base(code)
        {
            Data = data;
        }
        public ApiResponse(string message) : base(message) { }

        public ApiResponse(ErrorCodes code, string message) : base(code, message)
        {
        }

        public ApiResponse(ErrorCodes code, string message, T data) : base(code, message)
        {
            Data = data;
        }
    }
}
