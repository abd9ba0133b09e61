namespace com.bralavel.mobile.shared
{
    public static class Constants
    {
        /// <summary>
        /// These connection values are placeholders that must be filled in per deployment before
        /// notifications can connect.
        /// </summary>
        public const string AzureNotificationHubConnectionString = "Endpoint=sb://<your-namespace>.servicebus.windows.net/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<your-shared-access-key>";
        public const string AzureNotificationHubPath = "<your-notification-hub-path>";
        public const string SenderID = "<your-sender-id>"; // replace this value with you own personal or Company Google API project number
    }
}
