using System;
using System.Linq;

namespace com.bralavel.mobile.shared
{
    public class LocationUnit
    {
        public decimal longitude;
        public decimal latitude;
        /// <summary>
        /// Optimal accuracy in meters
        /// </summary>
        public long accuracy;
        public DateTime utc;

        public LocationUnit(decimal longitude, decimal latitude, long accuracy, DateTime utc)
        {
            this.longitude = longitude;
            this.latitude = latitude;
            this.accuracy = accuracy;
            this.utc = utc;
        }

        /// <summary>
        /// Decays the accuracy using object age (offset from datetime.utcnow) and assumes the device is traveling at maxSpeed. So if the accuracy was 10 meters, 1 second old, and moving at the max speed of 10m/s then the accuracy is 20 meters
        /// </summary>
        public int DecayedAccuracy(TimeSpan age, short maxSpeed)
        {
            // Duration() counts a future timestamp's age as positive, and the cast truncates. For
            // example, accuracy 15, age 2.5 s and maxSpeed 28 give 15 + 70 = 85.
            return (int)Math.Abs(accuracy + age.Duration().TotalSeconds * (maxSpeed));
        }
    }
}
