// Stand-in for the CovidPassportDecoder library, which is not to be had here. Only the dormant
// DataTagScanner reaches it; it refuses every pass rather than invent a decoded one.
using System;

namespace CovidPassportDecoder
{
    public class CovidPassportNewZealand
    {
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string FullName => GivenName + " " + FamilyName;
    }

    public static class Decoder
    {
        public static object Decode(string pass) => throw new NotSupportedException("COVID pass decoding is not available in this stand-in");
    }
}
