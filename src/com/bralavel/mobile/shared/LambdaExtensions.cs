/*
 * Runs an action on a value and returns the same value, so it can be configured inline.
 */
using System;

namespace com.bralavel.mobile.shared
{
    static class LambdaExtensions
    {
        internal static T With<T>(this T _object, Action<T> _action) 
        {
            _action(_object);
            return _object;
        }
    }
}
