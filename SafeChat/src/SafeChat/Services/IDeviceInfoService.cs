/*
 * Exposes stored device info and a last sync time that may be unset.
 */
using System;

namespace SafeChat.Services
{
    public interface IDeviceInfoService
    {
        DeviceInfo DeviceInfo { get; }
        bool Save(DeviceInfo deviceInfo);
        DateTime? LastSyncTime { get; }
        void UpdateLastSyncTime(DateTime dateTime);
    }
}
