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
            // EscapeUriString leaves '#' untouched, so it is encoded by hand to keep it from
            // starting a fragment.
            return Uri.EscapeUriString(input ?? "")
                      .Replace("#", "%23");
        }
    }
}
