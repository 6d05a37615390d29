// Stands in for Android.App notifications of Mono.Android (Notification, NotificationManager,
// NotificationChannel, PendingIntent): a posted notification is shown on the device's screen.
using System.Collections.Generic;
using Android.Content;
using Android.StandIn;

namespace Android.App
{
    public enum NotificationImportance { Default = 3 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; }

        public string Id { get; }
        public string Description { get; set; }
    }

    public class Notification : Java.Lang.Object
    {
        internal string ChannelId, Title, Text;
        internal PendingIntent ContentIntent;
        internal bool AutoCancel;
    }

    /// <summary>Channels stay registered for the app (kept in the data folder, as Android keeps them).</summary>
    public class NotificationManager : Java.Lang.Object
    {
        static readonly object gate = new object();

        static string ChannelsFile => System.IO.Path.Combine(Device.DataFolder, "notification_channels");

        static HashSet<string> Channels() =>
            new HashSet<string>(System.IO.File.Exists(ChannelsFile) ? System.IO.File.ReadAllLines(ChannelsFile) : new string[0]);

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (gate)
            {
                var channels = Channels();
                if (channels.Add(channel.Id)) System.IO.File.WriteAllLines(ChannelsFile, channels);
            }
        }

        public void Notify(int id, Notification notification)
        {
            bool known;
            lock (gate) known = notification.ChannelId == null || Channels().Contains(notification.ChannelId);
            // From Android 8 a notification on a channel that was never created is dropped.
            if (!known)
            {
                Android.Util.Log.Warn("NotificationManager", "No channel found for " + notification.ChannelId);
                return;
            }
            Device.Current?.Show("notification", notification.Title + " | " + notification.Text);
        }
    }

    [System.Flags]
    public enum PendingIntentFlags { OneShot = 1073741824, UpdateCurrent = 134217728, Immutable = 67108864 }

    public class PendingIntent : Java.Lang.Object
    {
        internal Intent Intent;

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent { Intent = intent };
    }
}
