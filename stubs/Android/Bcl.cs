// Stand-in for the part of Xamarin.Android's base class library that .NET Framework 4.8 lacks:
// the string overloads of String.Split that the app calls.
namespace System
{
    public static class XamarinStringExtensions
    {
        public static string[] Split(this string s, string separator, StringSplitOptions options = StringSplitOptions.None) => s.Split(new[] { separator }, options);
    }
}
