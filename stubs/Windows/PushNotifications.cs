// Stand-in for Windows' push notifications: the app's channel has one made-up URI for the life of the process.
namespace Windows.Networking.PushNotifications
{
    public static class PushNotificationChannelManager
    {
        /// <summary>
        /// Unlike Windows, this URI never changes mid-process.
        /// </summary>
        private static readonly PushNotificationChannel channel = new("https://channel.invalid/" + Guid.NewGuid().ToString("N"));

        public static Task<PushNotificationChannel> CreatePushNotificationChannelForApplicationAsync() => Task.FromResult(channel);
    }

    public sealed class PushNotificationChannel(string uri)
    {
        public string Uri { get; } = uri;
    }

    public sealed class RawNotification(string content)
    {
        public string Content { get; } = content;
    }
}
