// Stands in for Xamarin.Essentials (its netstandard build throws off the phone): the members the app
// calls - Connectivity from the device's network state, Email composing and Launcher opening a file on
// the device's screen, and ExperimentalFeatures.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }

    public enum ConnectionProfile { Unknown = 0, Bluetooth = 1, Cellular = 2, Ethernet = 3, WiFi = 4 }

    public static class Connectivity
    {
        static string State => Plugin.Connectivity.CrossConnectivity.NetworkState;

        /// <summary>
        /// Any state but "none" reports Internet here, so Local, ConstrainedInternet and Unknown
        /// never occur, unlike in Xamarin.Essentials. ConnectionProfiles likewise yields only WiFi
        /// or Cellular, or nothing.
        /// </summary>
        public static NetworkAccess NetworkAccess => State == "none" ? NetworkAccess.None : NetworkAccess.Internet;

        public static IEnumerable<ConnectionProfile> ConnectionProfiles
        {
            get
            {
                if (State == "wifi") yield return ConnectionProfile.WiFi;
                else if (State == "cellular") yield return ConnectionProfile.Cellular;
            }
        }
    }

    public static class ExperimentalFeatures
    {
        public const string EmailAttachments = "EmailAttachments_Experimental";
        public const string OpenFileRequest = "OpenFileRequest_Experimental";

        static readonly HashSet<string> enabled = new HashSet<string>();

        public static void Enable(params string[] featureNames)
        {
            lock (enabled) enabled.UnionWith(featureNames);
        }

        internal static void VerifyEnabled(string feature)
        {
            lock (enabled)
                if (!enabled.Contains(feature))
                    throw new FeatureNotEnabledException($"This feature is experimental. You must call ExperimentalFeatures.Enable(\"{feature}\") to use it.");
        }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message) { }
    }

    public abstract class FileBase
    {
        protected FileBase(string fullPath)
        {
            FullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; }

        public string FileName { get; }

    }

    public class ReadOnlyFile : FileBase
    {
        public ReadOnlyFile(string fullPath) : base(fullPath) { }
    }

    public class EmailAttachment : FileBase
    {
        public EmailAttachment(string fullPath) : base(fullPath) { }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public static class Email
    {
        /// <summary>Opens the device's mail composer with the message filled in.</summary>
        public static Task ComposeAsync(EmailMessage message)
        {
            if (message.Attachments?.Count > 0)
                ExperimentalFeatures.VerifyEnabled(ExperimentalFeatures.EmailAttachments);
            foreach (var a in message.Attachments ?? new List<EmailAttachment>())
                if (!File.Exists(a.FullPath)) throw new FileNotFoundException("Attachment not found", a.FullPath);
            var text = $"to: {string.Join(", ", message.To ?? new List<string>())} | subject: {message.Subject} | {message.Body}";
            if (message.Attachments?.Count > 0)
                text += " | attached: " + string.Join(", ", message.Attachments.Select(a => a.FileName));
            Android.StandIn.Device.Current.Show("mail", text);
            return Task.CompletedTask;
        }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        /// <summary>Hands the file to the viewer app on the device ("open file" on the screen).</summary>
        public static Task OpenAsync(OpenFileRequest request)
        {
            ExperimentalFeatures.VerifyEnabled(ExperimentalFeatures.OpenFileRequest);
            if (!System.IO.File.Exists(request.File.FullPath))
                throw new FileNotFoundException("File not found", request.File.FullPath);
            Android.StandIn.Device.Current.Show("open file", request.File.FileName);
            return Task.CompletedTask;
        }
    }
}
