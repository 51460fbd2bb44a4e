using System;
using System.Globalization;

namespace VALRABEX.Common
{
    public class DTUtils
    {
        static readonly string[] sugarFormats = { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "HH:mm:ss" };

        /// <summary>
        /// Reads a date, date and time or time as the CRM writes them ("2009-03-31 14:05:00").
        /// </summary>
        public static DateTime parseSugarDateTime(string value)
        {
            return DateTime.ParseExact(value.Trim(), sugarFormats, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }
    }
}
