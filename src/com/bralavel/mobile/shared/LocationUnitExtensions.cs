/*
 * Formats a LocationUnit as multi-line text for diagnostics.
 */
using System;

namespace com.bralavel.mobile.shared
{
    internal static class LocationUnitExtensions
    {
        internal static string ToDiagnosticsString(this LocationUnit source)
        {
            // The adjusted line assumes 28 m/s, so a 10 m fix that is 5 seconds old shows 150. Age
            // is measured against the current UTC time.
            return
                "Lat: " + source?.latitude + Environment.NewLine +
                "Long: " + source?.longitude + Environment.NewLine +
                "Accuracy: " + source?.accuracy + Environment.NewLine +
                "Adjusted Accuracy @ 28 m/s: " + source?.DecayedAccuracy(DateTime.UtcNow - source.utc, 28) + Environment.NewLine +
                "Utc DateTime: " + source.utc + Environment.NewLine +
                "Age: " + (DateTime.UtcNow - source.utc).TotalSeconds + "s" + Environment.NewLine + Environment.NewLine;
        }
    }
}
