/*
 * Converts between DateTime values and ISO 8601 strings in UTC, and turns such strings into local
 * time. Parsing throws rather than returning null on bad text, so a null result means only a null
 * input.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Runtime.CompilerServices;

namespace SafeChat.Services.Util
{
    public static class ExtensionMethods
    {
        public static string ToUTCStringFromLocalTime(this DateTime value)
        {
            // ToUniversalTime treats an Unspecified kind as local; "o" writes seven fractional
            // digits plus "Z", matching the last parse format.
            return value.ToUniversalTime().ToString("o");
        }

        public static DateTime? ToUTCDateTimeFromUTCString(this string value)
        {
            if (value != null)
            {
                // Strings with up to three fractional digits must lack "Z" and parse as
                // Unspecified kind; those with five to seven need "Z" and parse as Utc. Others
                // throw FormatException.
                string[] formats = {
                                    "yyyy-MM-ddTHH:mm:ss",
                                    "yyyy-MM-ddTHH:mm:ss.f",
                                    "yyyy-MM-ddTHH:mm:ss.ff",
                                    "yyyy-MM-ddTHH:mm:ss.fff",
                                    "yyyy-MM-ddTHH:mm:ss.fffffZ",
                                    "yyyy-MM-ddTHH:mm:ss.ffffffZ",
                                    "yyyy-MM-ddTHH:mm:ss.fffffffZ"
                };
                return DateTime.ParseExact(value, formats, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }

            return null;
        }

        public static DateTime? ToLocalDateTimeFromUTCString(this string value)
        {
            if (value != null)
            {
                // ToLocalTime treats Unspecified as UTC, so strings without "Z" still convert as
                // UTC.
                DateTime? result = value.ToUTCDateTimeFromUTCString();
                if (result != null)
                    return result.Value.ToLocalTime();
                else
                    return null;
            }
            else 
                return null;
        }
    }
}
