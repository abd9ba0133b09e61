/*
 * Wraps a System.Threading.Timer that first fires after dueTime milliseconds and then every
 * interval milliseconds, running each tick's work through Task.Run. A tick does nothing while
 * paused is set; otherwise it either kills the timer at expiry or calls OnInterval. Kill disposes
 * the timer, calls OnKill once, drops both callbacks and does nothing on later calls.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace com.bralavel.mobile.shared
{
    public class SafeTimer
    {
        public Timer timer;
        public int interval;
        public int dueTime;
        public bool paused;
        public SafeTimer(Action<object> onInterval, Action<object> onKill, int dueTime, int interval) : this(onInterval, onKill, dueTime, interval, DateTime.MaxValue)
        {
        }

        public DateTime ExpiresUtc { get; set; } = DateTime.MaxValue;
        public SafeTimer(Action<object> onInterval, Action<object> onKill, int dueTime, int interval, DateTime expiresUtc)
        {
            this.interval = interval;
            this.dueTime = dueTime;

            OnInterval = onInterval;
            OnKill = onKill;
            ExpiresUtc = expiresUtc;

            // The SafeTimer itself is passed as the timer state, so OnInterval receives this
            // instance.
            timer = new Timer(OnIntervalElapsed, this, dueTime, interval);
        }

        private void OnIntervalElapsed(object state)
        {
            if (paused) return;

            Task.Run(() =>
            {
                // Expiry is checked only when a tick runs, so the default DateTime.MaxValue never
                // expires, and a paused timer is not killed at its expiry time.
                if (ExpiresUtc <= DateTime.UtcNow)
                {
                    Kill();
                    return;
                }

                OnInterval?.Invoke(state);
            });
        }
        public Action<object> OnInterval { get; set; }
        public Action<object> OnKill { get; set; }
        public void Kill()
        {
            if (timer != null)
            {
                try
                {
                    timer?.Dispose();
                    timer = null;
                    OnKill?.Invoke(null);
                    OnKill = null;
                    OnInterval = null;
                }
                catch { }
            }
        }
    }
}
