
/*
 * Enumerates GPS recording choices: skipping recording is -1, best-effort recording is 0.
 */
namespace com.bralavel.mobile.shared
{
    enum GpsAccuracyHelper
    {
        DO_NOT_RECORD_GPS = -1

        , RECORD_GPS_WHERE_POSSIBLE = 0
    }
}
