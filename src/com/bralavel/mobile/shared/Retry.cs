/*
 * Runs an action until it returns without throwing or the attempts run out, waiting after each
 * failure. It then throws an AggregateException holding every exception caught. The lock variants
 * take the lock inside each attempt, so it is free during the waits.
 */
using System;
using System.Collections.Generic;


namespace com.bralavel.mobile.shared {
    internal static class Retry {
        private const Int32 defaultRetryCount = 3;
        /// <summary>
        /// 100 ms between attempts.
        /// </summary>
        private const Int64 defaultRetryIntervalTicks = TimeSpan.TicksPerMillisecond * 100;

        internal static void Do(Action action, Int64 retryIntervalTicks = defaultRetryIntervalTicks, Int32 retryCount = defaultRetryCount) {
            Do<Object>(() => { action(); return null; }, retryIntervalTicks, retryCount);
        }
        /// <summary>
        /// With a retryCount of 0 the action never runs, and an empty AggregateException is thrown.
        /// The defaults wait up to 300 ms in total, including a wait after the last failure.
        /// </summary>
        internal static T Do<T>(Func<T> action, Int64 retryIntervalTicks = defaultRetryIntervalTicks, Int32 retryCount = defaultRetryCount) {
            var exceptions = new List<Exception>();
            for (Int32 retry = 0; retry < retryCount; retry++) {
                try {
                    return action();
                } catch (Exception ex) {
                    exceptions.Add(ex);
                    ManualSleepEvent(new TimeSpan(retryIntervalTicks));
                }
            }
            throw new AggregateException(exceptions);
        }
        internal static void DoWithLock(Action action, Object lockable, Int64 retryIntervalTicks = defaultRetryIntervalTicks, Int32 retryCount = defaultRetryCount) {
            Do(() => { lock (lockable) { action(); return (Object) null; } }, retryIntervalTicks, retryCount);
        }

        internal static T DoWithLock<T>(Func<T> action, Object lockable, Int64 retryIntervalTicks = defaultRetryIntervalTicks, Int32 retryCount = defaultRetryCount) {
            return Do(() => { lock (lockable) { return action(); } }, retryIntervalTicks, retryCount);
        }

        /// <summary>
        /// Spins on the wall clock instead of sleeping, so the thread stays busy, and a clock
        /// change alters the wait.
        /// </summary>
        static void ManualSleepEvent(TimeSpan duration) {
            var startTime = DateTime.UtcNow;
            do { } while (startTime.AddTicks(duration.Ticks) > DateTime.UtcNow);
        }
    }
}
