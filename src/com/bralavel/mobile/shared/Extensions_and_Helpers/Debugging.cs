/*
 * Runs debug-only actions and console logging when the static DebugMode flag is set, skipping null
 * actions.
 */
using System;
using System.Diagnostics;

namespace com.bralavel.mobile.shared.Extensions_and_Helpers
{
    public static class Debugging
    {
        private static bool _DebugMode;

        public static bool DebugMode { get { return _DebugMode; } }

        [Conditional("DEBUG")]
        private static void SetDebugStatus()
        {
            _DebugMode = true;
        }

        public static void OnDebug(Action action)
        {
            if ((DebugMode) && (action != null))
            {
                action();
            }
        }

        public static void Log(String message)
        {
            Debugging.OnDebug(() => { Console.WriteLine(message); });
        }
    }
}
