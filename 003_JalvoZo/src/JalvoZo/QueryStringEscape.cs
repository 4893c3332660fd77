namespace JalvoZo
{
    /// <summary>
    /// Query string escaping that also encodes '#', '&', '=' and '+', which EscapeUriString leaves as is.
    /// </summary>
    public static class QueryStringEscape
    {
        public static string Escape(string input)
        {
            // Null input is treated as empty, giving an empty string.
            return System.Uri.EscapeUriString(input ?? "").Replace("#", "%23").Replace("&", "%26").Replace("=", "%3D").Replace("+", "%2B");
        }
    }
}
