/*
 * Helpers that turn raw DataRow cell values into typed C# values. Each checks for DBNull.Value and
 * returns a caller-given default or null; any other value goes to Convert, which also maps a C#
 * null to 0, false or DateTime.MinValue.
 */
using System;
using System.ComponentModel.DataAnnotations;

// Define utility methods for SQL Extraction into c# objects

namespace JalvoZo.Models
{
    public class SqlExtract
    {
        /// <summary>
        /// DBNull has no check here: Convert.ToString turns it into an empty string, which callers
        /// test with string.IsNullOrEmpty.
        /// </summary>
        public static string GetString( object obj )
        {
            return Convert.ToString( obj );
        }

        /// <summary>
        /// Strings that are not numbers, or values outside the int range, make Convert.ToInt32
        /// throw.
        /// </summary>
        public static int GetInt32( object obj, int defaultValue )
        {
            if( obj == DBNull.Value )
                return defaultValue;

            return Convert.ToInt32( obj );
        }

        public static int GetInt32( object obj )
        {
            return GetInt32( obj, 0 );
        }

        public static int? GetInt32Nullable( object obj )
        {
            if( obj == DBNull.Value )
                return null;

            return Convert.ToInt32( obj );
        }

        public static DateTime GetDateTime( object obj, DateTime defaultValue )
        {
            if( obj == DBNull.Value )
                return defaultValue;

            return Convert.ToDateTime( obj );
        }

        public static DateTime? GetDateTimeNullable( object obj )
        {
            if( obj == DBNull.Value )
                return null;

            return Convert.ToDateTime( obj );
        }

        /// <summary>
        /// No conversion is done: a value that is not already a TimeSpan throws
        /// InvalidCastException.
        /// </summary>
        public static TimeSpan GetTimeSpan( object obj, TimeSpan defaultValue )
        {
            if( obj == DBNull.Value )
                return defaultValue;

            return ( TimeSpan ) obj;
        }

        public static bool GetBoolean( object obj, bool defaultValue )
        {
            if( obj == DBNull.Value )
                return defaultValue;

            return Convert.ToBoolean( obj );
        }

        public static double GetDouble( object obj, double defaultValue )
        {
            if( obj == DBNull.Value )
                return defaultValue;

            return Convert.ToDouble( obj );
        }

        /// <summary>
        /// Compares by reference, which works because DBNull.Value is the single DBNull instance.
        /// </summary>
        public static bool IsNull( object obj )
        {
            return obj == DBNull.Value;
        }
    }
}
