// Stand-in for the Azure notification hub client: prints the registration it is asked for.
using System.Collections.Generic;
using System.Threading.Tasks;
using Android;

namespace ByteSmith.WindowsAzure.Messaging
{
    public class NotificationHub
    {
        readonly string path;
        public NotificationHub(string notificationHubPath, string connectionString) { path = notificationHubPath; }
        public Task RegisterNativeAsync(string pnsHandle, IEnumerable<string> tags)
        {
            Host.Print($"notification hub {path}: registered {pnsHandle} with tags {string.Join(", ", tags)}");
            return Task.CompletedTask;
        }
    }
}
