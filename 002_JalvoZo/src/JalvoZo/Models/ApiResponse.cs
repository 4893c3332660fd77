/*
 * Response envelopes pairing an error code with a message; the generic subclass adds a typed
 * payload and passes each code or message constructor through to the base.
 */
namespace JalvoZo.Models
{   
    public class ApiResponse
    {
        public ErrorCodes Code { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Leaves Code at the enum's default value and Message null.
        /// </summary>
        public ApiResponse()
        {
        }
        public ApiResponse(ErrorCodes code)
        {
            this.Code = code;
            this.Message = ErrorCodesHelper.GetDescription(code);
        }
        /// <summary>
        /// A bare message always reports CUSTOM_ERROR as its code.
        /// </summary>
        public ApiResponse(string message)
        {
            this.Code = ErrorCodes.CUSTOM_ERROR;
            this.Message = message;
        }
        public ApiResponse(ErrorCodes code, string message)
        {
            this.Code = code;
            this.Message = message;
        }
    }

    public class ApiResponse<T> : ApiResponse
    {
        public T Data { get; set; }

        public ApiResponse() : base() { }
        /// <summary>
        /// Carries data with Code left at the enum default and Message null.
        /// </summary>
        public ApiResponse(T data) : base()
        {
            this.Data = data;
        }
        public ApiResponse(ErrorCodes code) : base(code) { }
        public ApiResponse(ErrorCodes code, T data) : base(code)
        {
            this.Data = data;
        }
        public ApiResponse(string message) : base(message) { }
        public ApiResponse(ErrorCodes code, string message) : base(code, message) { }
        public ApiResponse(ErrorCodes code, string message, T data) : base(code, message)
        {
            this.Data = data;
        }
    }
}
