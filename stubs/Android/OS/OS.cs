// Stands in for Android.OS of Mono.Android: Build facts of the stand-in device, the vibrator (shown on
// the screen), StrictMode's VM policy and the public external storage folders in the device's data folder.
using System;
using System.IO;

namespace Android.OS
{
    public static class Build
    {
        public static string Manufacturer => "SafeChat";
        public static string Model => "Stand-in Device";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
            public static string Sdk => ((int)SdkInt).ToString();
        }
    }

    public enum BuildVersionCodes { Lollipop = 21, M = 23, N = 24, O = 26, P = 28 }

    public class Vibrator : Java.Lang.Object
    {
        public void Vibrate(long milliseconds) => Android.StandIn.Device.Current?.Show("vibrate", milliseconds + " ms");
    }

    public static class StrictMode
    {
        static VmPolicy vmPolicy;

        public static void SetVmPolicy(VmPolicy policy) => vmPolicy = policy;

        public sealed class VmPolicy : Java.Lang.Object
        {
            public sealed class Builder : Java.Lang.Object
            {
                public VmPolicy Build() => new VmPolicy();
            }
        }
    }

    /// <summary>android.os.Environment: external storage lives under the data folder's sdcard.</summary>
    public static class Environment
    {
        public static string DirectoryPictures => "Pictures";
        public static string DirectoryDownloads => "Download";

        public static Java.IO.File ExternalStorageDirectory =>
            new Java.IO.File(Path.Combine(Android.StandIn.Device.DataFolder, "sdcard"));

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var dir = new Java.IO.File(Path.Combine(ExternalStorageDirectory.AbsolutePath, type));
            dir.Mkdirs();
            return dir;
        }
    }
}
