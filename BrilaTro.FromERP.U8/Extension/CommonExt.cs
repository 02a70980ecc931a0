/*
 * Converts a DateTime to Unix epoch milliseconds, returned as a long.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BrilaTro.FromERP.U8.Extension
{
    public static class CommonExt
    {
        /// <summary>
        /// DateTimeToMSTimestamp
        /// </summary>
        public static long ToMillisecondsTimeStamp(this DateTime dateTime)
        {
            // The value is converted to UTC first, with Local and Unspecified values treated as
            // local time. Integer division truncates, so 1970-01-01 00:00:01.5 UTC gives 1500.
            return (dateTime.ToUniversalTime().Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerMillisecond;
        }

    }
}
