/*
 * Holds a single internal MIME-type string constant for use within this assembly.
 */
using Android.App;
using Android.Content;
using Android.Nfc;
using static System.Net.Mime.MediaTypeNames;

namespace com.bralavel.mobile.shared
{
    static class NfcHelper
    {
        internal const string ViewNfcMimeType = "app/mtc";
    }
}
