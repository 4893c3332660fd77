/*
 * Result envelope pairing an error code with a message. The constructors take the message from the
 * code's description, tag a bare message as CUSTOM_ERROR, or take both values explicitly.
 */
namespace JalvoZo.Models
{
    public class ApiResponse
    {
        public ErrorCodes Code { get; set; }
        public string Message { get; set; }

        public ApiResponse()
        {
        }

        public ApiResponse(ErrorCodes code)
        {
            Code = code;
            Message = ErrorCodesHelper.GetDescription(code);
        }

        public ApiResponse(string message)
        {
            Code = ErrorCodes.CUSTOM_ERROR;
            Message = message;
        }

        public ApiResponse(ErrorCodes code, string message)
        {
            Code = code;
            Message = message;
        }
    }
}
