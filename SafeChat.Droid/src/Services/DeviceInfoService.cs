/*
 * Persists the device's registration record as JSON, and the last sync time as a round-trip
 * string, in one private shared-preferences file, and caches the record in memory. On a clean
 * install the record getter supplies a fresh record that has not been saved. Registration code
 * fills it in and calls Save, and Delete wipes the file and the cache together.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.OS;
using Newtonsoft.Json;
using SafeChat.Services;

namespace SafeChat.Droid.Services
{
    /// <summary>
    /// Keeps the registered device's details (SCID, IoT hub id and key) and the last sync time in
    /// shared preferences.
    /// </summary>
    public class DeviceInfoService : IDeviceInfoService
    {
        static DeviceInfoService _current;
        public static DeviceInfoService Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new DeviceInfoService();
                }

                return _current;
            }
        }

        const string PreferencesName = "SafeChat_DeviceInfo";
        const string DeviceInfoKey = "DeviceInfo";
        const string LastSyncTimeKey = "LastSyncTime";

        private DeviceInfo deviceInfo;

        /// <summary>
        /// Before registration only the install's UDID (made once here) and user agent are set;
        /// registration adds the SCID and IoT hub details and saves it.
        /// </summary>
        public DeviceInfo DeviceInfo
        {
            get
            {
                if (deviceInfo == null)
                {
                    var json = Preferences.GetString(DeviceInfoKey, null);
                    // The new object with a fresh Guid UDID is held only in this field until Save
                    // stores it, so a process that ends before Save gets a different UDID next
                    // time. The user agent reads as SafeChat (Android <SDK level>; <manufacturer>
                    // <model>).
                    deviceInfo = json != null ? JsonConvert.DeserializeObject<DeviceInfo>(json) : new DeviceInfo()
                    {
                        UDID = Guid.NewGuid().ToString(),
                        UserAgent = string.Format("SafeChat (Android {0}; {1} {2})", Build.VERSION.Sdk, Build.Manufacturer, Build.Model)
                    };
                }
                return deviceInfo;
            }
        }

        public bool Save(DeviceInfo deviceInfo)
        {
            this.deviceInfo = deviceInfo;
            var editor = Preferences.Edit();
            editor.PutString(DeviceInfoKey, JsonConvert.SerializeObject(deviceInfo));
            // Returns the result of Commit, which is false when the write to storage fails.
            return editor.Commit();
        }

        public DateTime? LastSyncTime
        {
            get
            {
                var value = Preferences.GetString(LastSyncTimeKey, null);
                if (value == null)
                {
                    return null;
                }
                // Not cached: each get parses the stored string again. RoundtripKind keeps the
                // Kind written by the "o" format, so a UTC time saved with a trailing Z comes back
                // as Utc instead of being converted to local time.
                return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
        }

        public void UpdateLastSyncTime(DateTime dateTime)
        {
            var editor = Preferences.Edit();
            editor.PutString(LastSyncTimeKey, dateTime.ToString("o", CultureInfo.InvariantCulture));
            editor.Commit();
        }

        public void Delete()
        {
            deviceInfo = null;
            var editor = Preferences.Edit();
            // Clearing the whole file also drops LastSyncTime, which then reads null.
            editor.Clear();
            editor.Commit();
        }

        ISharedPreferences Preferences
        {
            get { return Application.Context.GetSharedPreferences(PreferencesName, FileCreationMode.Private); }
        }
    }
}
