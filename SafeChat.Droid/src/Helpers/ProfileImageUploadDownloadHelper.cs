/*
 * Keeps the user's profile picture in step between a local file and the server. A captured bitmap
 * waits in memory until UploadImage compresses it, writes it to the profile file and sends it.
 * DownloadLatestImage fetches the server copy into the same file, but only when no upload is
 * running, pending or waiting. A shared-preferences flag records an unfinished upload across
 * restarts, and events let the UI react to the start and end of each transfer. One shared instance
 * is reached through Current.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Java.IO;
using SafeChat.Core.Contracts.Common;
using SafeChat.DataAccess.Repositories;
using SafeChat.Droid.Services;
using SafeChat.Services.Network.Service;
using System;
using System.IO;
using System.Linq;

namespace SafeChat.Droid.Helpers
{  
    public class ProfileImageUploadDownloadHelper : IInjectable
    {
        /// <summary>
        /// These public flags and the bitmap gate uploads and downloads; a non-null capturedImage
        /// blocks downloads until an upload succeeds.
        /// </summary>
        public bool Uploading = false;
        public bool Downloading = false;
        public Bitmap capturedImage = null;

        static ProfileImageUploadDownloadHelper _current;
        /// <summary>
        /// The instance is created on first access and reused afterwards.
        /// </summary>
        public static ProfileImageUploadDownloadHelper Current
        {
            get
            {
                if (_current == null)
                    _current = new ProfileImageUploadDownloadHelper();
                return _current;
            }
        }

        static string profileImgName = "profile.jpg";

        public event EventHandler OnUploadStarted, OnUploadCompleted, OnDownloadStarted, OnDownloadCompleted;
        public ProfileImageUploadDownloadHelper()
        {
            Injectable.Inject(this);
        }


        /// <summary>
        /// Used only by UploadImage's catch block to report failures.
        /// </summary>
        public IErrorHandler errorHandler { get ; set ; }

        /// <summary>
        /// Persisted so an interrupted upload still blocks downloads after restart, keeping the
        /// server copy from overwriting the local picture.
        /// </summary>
        bool uploadPending
        {
            get
            {
                ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences("SafeChat_UserProfileImage", FileCreationMode.Private);
                return prefs.GetBoolean("UploadPending", false);
            }

            set
            {
                ISharedPreferences pref = Android.App.Application.Context.GetSharedPreferences("SafeChat_UserProfileImage", FileCreationMode.Private);
                ISharedPreferencesEditor editor = pref.Edit();
                editor.PutBoolean("UploadPending", value);
                editor.Commit();
            }
        }

        /// <summary>
        /// True when a captured picture is waiting for upload or the profile file exists in the
        /// document path.
        /// </summary>
        public bool IsImageExisit()
        {
            if (capturedImage != null)
                return true;

            FileIOService fileIOService = new FileIOService();
            var profileUri = fileIOService.GetFileUriInDocPath(profileImgName);
            return System.IO.File.Exists(profileUri);
        }

        /// <summary>
        /// Returns null when the file is missing or cannot be decoded; exceptions are swallowed.
        /// </summary>
        public Bitmap GetSavedImage()
        {
            Bitmap decodedBitmap = null;
            try
            {
                FileIOService fileIOService = new FileIOService();
                var profileUri = fileIOService.GetFileUriInDocPath(profileImgName);
                Java.IO.File pictureFile = new Java.IO.File( profileUri);                
                decodedBitmap = BitmapFactory.DecodeFile(pictureFile.AbsolutePath);                
            }
            catch (Exception ex)
            {
            }

            return decodedBitmap;
        }

        /// <summary>
        /// Skipped with no bitmap or while another upload runs; the pending flag is set before work
        /// starts and cleared when the upload ends, and the bitmap is cleared only when the server
        /// accepts the image, so after a failure the same picture can be sent again.
        /// </summary>
        public async void UploadImage()
        {
            if (capturedImage == null)
                return;

            if (Uploading)
                return;

            uploadPending = true;
            Uploading = true;

            OnUploadStarted?.Invoke(this, null);

            try
            {

                string errorMsg = "Failed to upload profile image.";
                FileIOService fileIOService = new FileIOService();
                var fileName = fileIOService.GetFileUriInDocPath(profileImgName);
                byte[] bytes;

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // PNG is lossless, so the quality argument of 0 is ignored.
                    capturedImage.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 0, memoryStream);
                    bytes = memoryStream.ToArray();
                }

                // The local file is written before sending, so the new picture is on disk even
                // when the upload fails.
                fileIOService.SaveFileToDocPath(fileName, bytes);

                var fileUri = fileIOService.GetFileUriInDocPath(profileImgName);
                var file = fileIOService.GetFileInDocPath(fileUri);

                // A false result keeps capturedImage, so IsImageExisit stays true and downloads
                // stay blocked until a later upload succeeds.
                if (await UserApiService.Current.SetProfileImageAsync(DeviceInfoService.Current, AuthService.Current, UserSettingsService.Current, CryptoService.Current, file, errorMsg))
                {
                    capturedImage = null;
                }

                uploadPending = false;
                Uploading = false;
            }
            catch (Exception ex)
            {
                uploadPending = false;
                Uploading = false;
                errorHandler.showError(ex, "Failed to upload profile image.");
            }

            // Raised on success and failure alike; subscribers must check state themselves (a
            // failed upload leaves capturedImage set).
            OnUploadCompleted?.Invoke(this, null);
        }

        /// <summary>
        /// Skipped while an upload runs, an interrupted one is still recorded, or a captured
        /// picture waits, so the server copy never replaces a newer local picture. Errors are
        /// swallowed; Downloading is reset and the completion event raised either way.
        /// </summary>
        public async void DownloadLatestImage()
        {
            if (Uploading || uploadPending || capturedImage != null)
                return;
            
            if (Downloading)
                return;

            Downloading = true;
            OnDownloadStarted?.Invoke(this, null);

            try
            {
                string errorMsg = "Failed to download profile image.";
                FileIOService fileIO = new FileIOService();
                var fileUri = new FileIOService().GetFileUriInDocPath(profileImgName);
                await UserApiService.Current.GetProfileImageAsync(AuthService.Current, UserSettingsService.Current, UserSettingsService.Current.UserProfile.Id, fileUri, fileIO, errorMsg);
            }
            catch (Exception ex)
            {
            }
            Downloading = false;
            OnDownloadCompleted?.Invoke(this, null);
        }

        /// <summary>
        /// Removes only the local file and ignores any error; a captured bitmap in memory is left
        /// as it is.
        /// </summary>
        public void DeleteProfileImage()
        {
            try
            {
                FileIOService fileIOService = new FileIOService();
                var profileUri = fileIOService.GetFileUriInDocPath(profileImgName);
                System.IO.File.Delete(profileUri);
            }
            catch(Exception ex)
            {

            }
        }
    }
}
