/*
 * Defines two integer request codes, 0 and 1, for permission requests.
 */
namespace BralaVel
{
    class Permissions
    {
        public enum RequestedPermissionFlags: int
        {
            REQUEST_CAMERA = 0,
            REQUEST_LOCATION = 1
        }
    }
}
