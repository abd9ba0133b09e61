/*
 * Holds a detected badge value together with the UTC time it was detected. The one-argument
 * constructor stamps the current UTC time.
 */
using System;

namespace com.bralavel.mobile.shared.Screens
{
    public class BadgeDetection
    {
        public String Value { get; set; }
        public DateTime Utc { get; set; }

        public BadgeDetection(String value, DateTime utc)
        {
            Value = value; Utc = utc;
        }
        public BadgeDetection(String value)
        {
            Value = value; Utc = DateTime.UtcNow;
        }
    }
}
