/*
 * Turns a DateTime into a Unix-style count of whole seconds since 1970-01-01.
 */
using System;

namespace Act.SDK.Mapping.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Subtraction ignores DateTimeKind, so a local time is counted as if it were UTC.
        /// </summary>
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1);

        /// <summary>
        /// Returns the whole seconds elapsed since 1970-01-01.
        /// </summary>
        public static long UnixTimeFromDateTime(this DateTime date)
        {
            return (long)(date - UnixEpoch).TotalSeconds;
        }
    }
}
