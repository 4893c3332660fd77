namespace EMSScreen
{
    /// <summary>
    /// Result of a command-server call, compared with ApiResponse.Code (0 is success there too).
    /// </summary>
    public enum ApiResult
    {
        Success = 0
    }
}
