using System;

namespace JalvoZo
{
    /// <summary>
    /// Builds query-string values for URLs; a null input yields an empty string rather than
    /// throwing.
    /// </summary>
    public static class QueryStringEscape
    {
        public static string Escape(string input)
        {
            // EscapeUriString leaves '#' and the query delimiters '&', '=' and '+' untouched, so
            // they are encoded by hand to keep a value from starting a fragment or splitting the
            // query. '/' stays, as the server's routes take paths.
            return Uri.EscapeUriString(input ?? "")
                      .Replace("#", "%23").Replace("&", "%26").Replace("=", "%3D").Replace("+", "%2B");
        }
    }
}
