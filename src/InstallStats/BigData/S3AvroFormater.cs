/*
 * Formats timestamps as yyyy-MM-ddTHH:mm:ssZ using a fixed en-US culture. The trailing Z is
 * literal text, so the result is correct only for UTC input, such as GetUtcNow supplies.
 */
using System;
using System.Globalization;

namespace MelraZo.InstallStats.BigData
{
    /// <summary>
    /// Datetime conversion helpers to comply with Avro constraints.
    /// </summary>
    public static class S3AvroFormater
    {
        private static readonly CultureInfo CultureInfo = new CultureInfo("en-US");

        public static string FormatDate(DateTime date)
        {
            return date.ToString(@"yyyy-MM-ddTHH:mm:ssZ", CultureInfo);
        }

        internal static string GetUtcNow()
        {
            return FormatDate(DateTime.UtcNow);
        }
    }
}
