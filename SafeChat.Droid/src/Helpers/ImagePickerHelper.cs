using System;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Provider;
using Android.Support.V4.App;
using Android.Support.V4.Content;

namespace SafeChat.Droid.Helpers
{
    /// <summary>
    /// Camera and gallery picks: the runtime permission each source needs is asked for when the
    /// user chooses it, and a picked content URI is turned back into a file path.
    /// </summary>
    public static class ImagePickerHelper
    {
        public const int PermissionRequestId = 1;

        /// <summary>
        /// Asks for the camera and storage permissions the capture needs, if not yet granted.
        /// </summary>
        public static void CaptureByCameraClicked()
        {
            RequestMissing(Manifest.Permission.Camera, Manifest.Permission.WriteExternalStorage);
        }

        /// <summary>
        /// Asks for the storage permission reading a picked file needs, if not yet granted.
        /// </summary>
        public static void AttachFromGalleryClicked()
        {
            RequestMissing(Manifest.Permission.ReadExternalStorage);
        }

        /// <summary>
        /// A file URI gives its path. For a content URI the text after the last colon of its first
        /// column (e.g. "image:1234") is the media id, whose data column in the external images
        /// table is the path. Null when the media store does not know the file.
        /// </summary>
        public static string GetActualPathForFile(Android.Net.Uri uri, Context context)
        {
            if ("file".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
            {
                return uri.Path;
            }

            string id;
            using (var cursor = context.ContentResolver.Query(uri, null, null, null, null))
            {
                if (cursor == null || !cursor.MoveToFirst())
                {
                    return null;
                }
                string documentId = cursor.GetString(0);
                id = documentId.Substring(documentId.LastIndexOf(":") + 1);
            }

            string selection = MediaStore.Images.Media.InterfaceConsts.Id + " =? ";
            using (var cursor = context.ContentResolver.Query(MediaStore.Images.Media.ExternalContentUri, null, selection, new string[] { id }, null))
            {
                if (cursor == null || !cursor.MoveToFirst())
                {
                    return null;
                }
                return cursor.GetString(cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Data));
            }
        }

        static void RequestMissing(params string[] permissions)
        {
            Activity activity = ((App)Application.Context).getCurrentActivity();
            if (activity == null)
            {
                return;
            }

            foreach (var permission in permissions)
            {
                if (ContextCompat.CheckSelfPermission(activity, permission) != Permission.Granted)
                {
                    ActivityCompat.RequestPermissions(activity, permissions, PermissionRequestId);
                    return;
                }
            }
        }
    }
}
