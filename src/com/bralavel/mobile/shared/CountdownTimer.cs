/*
 * A SafeTimer that also reports how long remains until its UTC expiry, turning negative once that
 * moment passes.
 */
using System;

namespace com.bralavel.mobile.shared
{
    public class CountdownTimer : SafeTimer
    {

        public TimeSpan Remaining => ExpiresUtc - DateTime.UtcNow;

        public CountdownTimer(System.Action<object> callback, System.Action<object> onKill, int dueTime, int interval, DateTime expiresUtc)
            : base(callback, onKill, dueTime, interval, expiresUtc)
        {
        }
    }
}
