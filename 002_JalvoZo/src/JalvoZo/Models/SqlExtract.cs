/*
 * Converts values read from DataRow cells into CLR types. Each typed getter checks only for
 * DBNull.Value, returning the given default or null for it. Otherwise it converts with Convert, or
 * for TimeSpan a direct cast, either of which throws if the value does not fit.
 */
using System;

namespace JalvoZo.Models
{
    public class SqlExtract
    {
        /// <summary>
        /// DBNull and null both become an empty string, which is why callers test IsNullOrEmpty
        /// rather than null.
        /// </summary>
        public static string GetString(Object obj)
        {
            return Convert.ToString(obj);
        }

        public static int GetInt32(Object obj, int defaultValue)
        {
            if (obj == DBNull.Value)
            {
                return defaultValue;
            }

            return Convert.ToInt32(obj);
        }

        /// <summary>
        /// A DBNull cell reads as 0; Convert.ToInt32 rounds fractional values to the nearest even
        /// integer, so 2.5 gives 2.
        /// </summary>
        public static int GetInt32(Object obj)
        {
            return GetInt32(obj, 0);
        }

        public static int? GetInt32Nullable(Object obj)
        {
            if (obj == DBNull.Value)
                return null;
            return Convert.ToInt32(obj);
        }

        public static DateTime GetDateTime(Object obj, DateTime defaultValue)
        {
            if (obj == DBNull.Value)
            {
                return defaultValue;
            }

            return Convert.ToDateTime(obj);
        }

        public static DateTime? GetDateTimeNullable(Object obj)
        {
            if (obj == DBNull.Value)
                return null;
            return Convert.ToDateTime(obj);
        }

        public static TimeSpan GetTimeSpan(Object obj, TimeSpan defaultValue)
        {
            if (obj == DBNull.Value)
            {
                return defaultValue;
            }

            // Unboxes directly, so the cell must already hold a TimeSpan; any other type throws
            // InvalidCastException.
            return (TimeSpan)obj;
        }

        public static bool GetBoolean(Object obj, bool defaultValue)
        {
            if (obj == DBNull.Value)
            {
                return defaultValue;
            }

            return Convert.ToBoolean(obj);
        }

        public static double GetDouble(Object obj, double defaultValue)
        {
            if (obj == DBNull.Value)
            {
                return defaultValue;
            }

            return Convert.ToDouble(obj);
        }

        public static bool IsNull(Object obj)
        {
            return obj == DBNull.Value;
        }
    }
}
