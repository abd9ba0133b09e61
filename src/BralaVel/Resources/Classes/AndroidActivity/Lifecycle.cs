/*
 * Activity lifecycle states; GlobalApplication assigns only RESUMED and PAUSED, starting from
 * STOPPED.
 */
namespace BralaVel.Resources.Classes.AndroidActivity
{
    public enum Lifecycle
    {
        CREATED,
        DESTROYED,
        INITIALIZED,
        RESUMED,
        STARTED,
        PAUSED,
        STOPPED
    }
}
