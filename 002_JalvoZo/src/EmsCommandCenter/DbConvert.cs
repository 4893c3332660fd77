/*
 * Gives SqlExtract's conversions a second calling form: each member passes its value straight to
 * the matching SqlExtract method, so null handling and defaults are whatever SqlExtract does. All
 * members but ToString are extension methods on object. An extension named ToString would never be
 * chosen over object.ToString, so that one is called only as DbConvert.ToString(value).
 */
using System;
using JalvoZo.Models;

namespace EmsCommandCenter
{
    /// <summary>
    /// Database value conversions, called as DbConvert.X(value) or value.X(); SqlExtract does the
    /// converting.
    /// </summary>
    public static class DbConvert
    {
        public static int ToInt32(this object obj) => SqlExtract.GetInt32(obj);
        public static string ToString(object obj) => SqlExtract.GetString(obj);
        public static int? ToNullableInt32(this object obj) => SqlExtract.GetInt32Nullable(obj);
        public static DateTime? ToNullableDateTime(this object obj) => SqlExtract.GetDateTimeNullable(obj);
        public static int GetInt32(this object obj) => SqlExtract.GetInt32(obj);
        public static string GetString(this object obj) => SqlExtract.GetString(obj);
        public static bool GetBoolean(this object obj, bool defaultValue) => SqlExtract.GetBoolean(obj, defaultValue);
        public static double GetDouble(this object obj, double defaultValue) => SqlExtract.GetDouble(obj, defaultValue);
        public static TimeSpan GetTimeSpan(this object obj, TimeSpan defaultValue) => SqlExtract.GetTimeSpan(obj, defaultValue);
    }
}
