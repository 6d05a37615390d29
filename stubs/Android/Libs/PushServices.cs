// Stands in for Google Play services (Android.Gms.Common), Firebase Cloud Messaging
// (Firebase.Messaging, Firebase.Iid) and the Azure Notification Hub Android client (WindowsAzure.Messaging)
// on the stand-in device: the device has Play services; it delivers its FCM token and `push` messages to
// the app's FirebaseMessagingService, and a new token once the app deletes its instance id; the hub keeps
// its registrations in the device's data folder, and a push reaches the device only while a registration
// holds the device's token.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    /// <summary>The stand-in device always has Play services, so it reports no error code.</summary>
    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Android.Content.Context context) => ConnectionResult.Success;

        public bool IsUserResolvableError(int errorCode) => false;

        public string GetErrorString(int errorCode) => "UNKNOWN_ERROR_CODE(" + errorCode + ")";
    }
}

namespace Firebase.Messaging
{
    /// <summary>Base of the app's FCM service; the device calls these on a worker thread.</summary>
    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnNewToken(string token) { }

        public virtual void OnMessageReceived(RemoteMessage message) { }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;

        /// <summary>A notification message as the hub sends it: title and body, also in Data.</summary>
        public RemoteMessage(string title, string body)
        {
            notification = new Notification(title, body);
            Data = new Dictionary<string, string> { ["title"] = title, ["body"] = body };
        }

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification() => notification;

        public class Notification : Java.Lang.Object
        {
            internal Notification(string title, string body) { Title = title; Body = body; }

            public string Title { get; }

            public string Body { get; }
        }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>Drops the install's token; as with auto-init on, a new one is issued to the app's service.</summary>
        public void DeleteInstanceId() => Android.StandIn.Device.Current.NewFcmToken();
    }
}

namespace WindowsAzure.Messaging
{
    public class Registration : Java.Lang.Object
    {
        public string RegistrationId { get; set; }
        public string PNSHandle { get; set; }
    }

    /// <summary>A Notification Hub client; the hub's registrations live in the device's data folder.</summary>
    public class NotificationHub : Java.Lang.Object
    {
        readonly string path;

        public NotificationHub(string notificationHubPath, string connectionString, Android.Content.Context context)
        {
            if (string.IsNullOrEmpty(notificationHubPath)) throw new ArgumentException("notificationHubPath");
            var endpoint = (connectionString ?? "").Split(';').Select(p => p.Split(new[] { '=' }, 2))
                .FirstOrDefault(p => p.Length == 2 && p[0].Trim().Equals("Endpoint", StringComparison.OrdinalIgnoreCase));
            if (endpoint == null || !Uri.TryCreate(endpoint[1].Trim(), UriKind.Absolute, out _))
                throw new ArgumentException("Invalid connection string", nameof(connectionString));
            path = notificationHubPath;
        }

        class Entry
        {
            public string RegistrationId { get; set; }
            public string PNSHandle { get; set; }
        }

        class HubState
        {
            public List<Entry> Registrations { get; set; } = new List<Entry>();
            public Dictionary<string, string> LocalRegistrationIds { get; set; } = new Dictionary<string, string>();
        }

        static readonly object gate = new object();

        static string StateFile => System.IO.Path.Combine(Android.StandIn.Device.Current.DataDir, "notification-hubs.json");

        static T WithState<T>(Func<HubState, T> f)
        {
            lock (gate)
            {
                var state = File.Exists(StateFile) ? JsonSerializer.Deserialize<HubState>(File.ReadAllText(StateFile)) : new HubState();
                var result = f(state);
                File.WriteAllText(StateFile, JsonSerializer.Serialize(state));
                return result;
            }
        }

        /// <summary>Registers the handle (replacing this client's earlier native registration).</summary>
        public Registration Register(string pnsHandle)
        {
            if (string.IsNullOrEmpty(pnsHandle)) throw new ArgumentException("pnsHandle");
            return WithState(s =>
            {
                if (s.LocalRegistrationIds.TryGetValue(path, out var old))
                    s.Registrations.RemoveAll(r => r.RegistrationId == old);
                var entry = new Entry { RegistrationId = Guid.NewGuid().ToString("N"), PNSHandle = pnsHandle };
                s.Registrations.Add(entry);
                s.LocalRegistrationIds[path] = entry.RegistrationId;
                return new Registration { RegistrationId = entry.RegistrationId, PNSHandle = pnsHandle };
            });
        }

        /// <summary>Deletes every registration of the handle.</summary>
        public void UnregisterAll(string pnsHandle) => WithState(s =>
        {
            s.LocalRegistrationIds.Remove(path);
            return s.Registrations.RemoveAll(r => r.PNSHandle == pnsHandle);
        });

        /// <summary>For the device: whether a push sent through the hubs reaches this handle.</summary>
        public static bool StandInRegistered(string pnsHandle) =>
            pnsHandle != null && WithState(s => s.Registrations.Any(r => r.PNSHandle == pnsHandle));
    }
}
