/*
 * Shows and edits the signed-in user's profile: name, mobile number, four notification switches
 * and a profile picture. OnCreate binds the views, fetches the user's details into
 * UserSettingsService, and shows the best picture available from
 * ProfileImageUploadDownloadHelper.Current. A photo from the camera or gallery is decoded, resized
 * to fit 512 by 512 and held in the helper's capturedImage until saved. Saving sends the text
 * fields first and then uploads any pending image; the screen finishes at once or when the
 * helper's upload-completed event fires. Helper events are subscribed in OnResume and removed in
 * OnPause, and both close and back go through Dismiss.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Widget;
using FFImageLoading;
using FFImageLoading.Cache;
using Java.IO;
using SafeChat.Droid.Helpers;
using SafeChat.Droid.Services;
using SafeChat.Services;
using SafeChat.Services.Network.Service;
using System;
using System.Linq;
using Android;
using Android.Support.V4.App;
using Android.Support.V4.Content;

namespace SafeChat.Droid.Activities
{
    /// <summary>
    /// The chosen image is kept on the shared ProfileImageUploadDownloadHelper.Current rather than
    /// in a field here, so Dismiss, the save path and the upload handlers all consult the same
    /// pending bitmap.
    /// </summary>
    [Activity(Label = "Profile Activity")]
    public class ProfileActivity : BaseActivity
    {
        private TextView emailTV;
        private EditText firstNameET;
        private EditText lastNameET;
        private EditText mobileNoET;
        private Switch emailDocSW;
        private Switch emailMilestoneSW;

        private Switch textDocSW;
        private Switch textMilestoneSW;

        private ImageView profileImageIV;
        private Button imageUploadBtn;
        /// <summary>
        /// File path taken from the last camera or gallery result; the bitmap is decoded from this
        /// path in OnActivityResult.
        /// </summary>
        private string SelectedImagePath;

        /// <summary>
        /// Static, so shared by every instance in the process; _dir is set by
        /// CreateDirectoryForPictures and _CaptureFile by the camera choice, then read back in
        /// OnActivityResult.
        /// </summary>
        public static File _CaptureFile;
        public static File _dir;
        /// <summary>
        /// Content URI for _CaptureFile, passed to the camera app as the place to write the photo.
        /// </summary>
        public Android.Net.Uri captureUri;

        /// <summary>
        /// One spinner is reused for saving, uploading and downloading; each user hides it, sets
        /// its message and shows it again.
        /// </summary>
        private ProgressDialog progressDialog;
        /// <summary>
        /// Holds whichever dialog was created last; every button handler dismisses through this
        /// field rather than through its own dialog.
        /// </summary>
        private Android.App.Dialog alertDialog;

        /// <summary>
        /// Request code for the permission prompt; OnRequestPermissionsResult does not compare it.
        /// </summary>
        private int REQUEST_EXTERNAL_STORAGE = 1;

        /// <summary>
        /// Request codes that tell gallery results from camera results in OnActivityResult.
        /// </summary>
        public static readonly int PickImageId = 1000;
        public static readonly int CaptureImageId = 1888;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // An empty builder yields a VM policy with no checks enabled, which replaces any VM
            // policy set earlier.
            var builder = new Android.OS.StrictMode.VmPolicy.Builder();
            Android.OS.StrictMode.SetVmPolicy(builder.Build());
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.profile_details);

            // The result is not awaited before the pictures directory is created below, so on a
            // first run storage access may still be pending; the directory is made again when the
            // answer arrives.
            ActivityCompat.RequestPermissions(this, new string[] {
                Manifest.Permission.ReadExternalStorage,
                Manifest.Permission.WriteExternalStorage,
                Manifest.Permission.Camera
            }, REQUEST_EXTERNAL_STORAGE);

            // The title bar takes the current theme's primary colour.
            FindViewById<LinearLayout>(Resource.Id.title_bar).SetBackgroundColor(ThemeManager.Current.CurrentTheme.PrimaryColor);
            
            emailTV = FindViewById<TextView>(Resource.Id.emailTV);
            firstNameET = FindViewById<EditText>(Resource.Id.firstName);
            lastNameET = FindViewById<EditText>(Resource.Id.lastName);
            mobileNoET = FindViewById<EditText>(Resource.Id.mobile);

            emailDocSW = FindViewById<Switch>(Resource.Id.emailDocSW);
            emailMilestoneSW = FindViewById<Switch>(Resource.Id.emailMilestoneSW);

            textDocSW = FindViewById<Switch>(Resource.Id.textDocSW);
            textMilestoneSW = FindViewById<Switch>(Resource.Id.textMilestoneSW);

            profileImageIV = FindViewById<ImageView>(Resource.Id.profileImageIV);

            TextView saveTV = FindViewById<TextView>(Resource.Id.saveTV);
            saveTV.Click += (object sender, EventArgs e) =>
            {
                saveUserDetails();
            };

            TextView cancelTV = FindViewById<TextView>(Resource.Id.cancelTV);
            cancelTV.Click += (object sender, EventArgs e) =>
            {
                Dismiss();
                return;
            };

            imageUploadBtn = FindViewById<Button>(Resource.Id.imageUploadBtn);
            imageUploadBtn.Click += (object sender, EventArgs e) =>
            {
                selectProfileImage();
            };

            // Must be created before loadProfileImage below, which shows or hides it straight
            // away.
            progressDialog = new ProgressDialog(this);
            progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);

            // The folder is made before any capture can start, since the camera choice creates its
            // temp file inside _dir. loadUserDetails is async void and returns at its first await,
            // so the form fields are filled in later.
            CreateDirectoryForPictures();
            loadUserDetails();
            loadProfileImage();
        }

        public override void OnBackPressed()
        {
            // Dismiss finishes the activity itself, after the save-or-discard prompt if a photo is pending.
            Dismiss();
        }

        /// <summary>
        /// Points _dir at a subfolder of the shared public Pictures directory and creates it with
        /// any missing parents; an existing folder is left as is, so the second call after the
        /// permission answer does no harm.
        /// </summary>
        private void CreateDirectoryForPictures()
        {
            _dir = new File(
                Android.OS.Environment.GetExternalStoragePublicDirectory(
                    Android.OS.Environment.DirectoryPictures), "SafeChat");
            if (!_dir.Exists())
            {
                _dir.Mkdirs();
            }
        }

        /// <summary>
        /// Picks the picture in priority order: a pending capturedImage first, then the saved
        /// image, then the placeholder drawable. For example, if a gallery photo was chosen but not
        /// yet saved, that photo is shown even though a saved one exists.
        /// </summary>
        public void loadProfileImage()
        {
            if (ProfileImageUploadDownloadHelper.Current.IsImageExisit())
            {
                if(ProfileImageUploadDownloadHelper.Current.capturedImage != null)
                {
                    profileImageIV.SetImageBitmap(ProfileImageUploadDownloadHelper.Current.capturedImage);
                } else
                {
                    Bitmap userImage = ProfileImageUploadDownloadHelper.Current.GetSavedImage();
                    if (userImage != null) {
                        profileImageIV.SetImageBitmap(userImage);
                    } else
                    {
                        profileImageIV.SetImageResource(Resource.Drawable.ic_add_profile_image_96dp);
                    }
                }
            } else
            {
                profileImageIV.SetImageResource(Resource.Drawable.ic_add_profile_image_96dp);
            }

            // A download is started on every load; its completion handler replaces the bitmap shown
            // above with the saved one, unless a picked photo is pending by then.
            ProfileImageUploadDownloadHelper.Current.DownloadLatestImage();

            // An upload still running from an earlier visit keeps the spinner up and the picker
            // disabled, so no second image can be chosen mid-upload.
            if(ProfileImageUploadDownloadHelper.Current.Uploading)
            {
                progressDialog.Hide();
                progressDialog.SetMessage("Uploading...");
                
                progressDialog.Show();

                imageUploadBtn.Enabled = false;
            } else
            {
                progressDialog.Hide();

                imageUploadBtn.Enabled = true;
            }
        }

        /// <summary>
        /// Each += here is undone by the matching -= in OnPause with the same method group, so
        /// handlers never pile up across resumes and never touch a paused screen.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            ProfileImageUploadDownloadHelper.Current.OnUploadStarted += onUploadStarted;
            ProfileImageUploadDownloadHelper.Current.OnUploadCompleted += onUploadCompletedAsync;

            ProfileImageUploadDownloadHelper.Current.OnDownloadStarted += onDownloadStarted;
            ProfileImageUploadDownloadHelper.Current.OnDownloadCompleted += onDownloadCompleted;
        }

        protected override void OnPause()
        {
            base.OnPause();

            ProfileImageUploadDownloadHelper.Current.OnUploadStarted -= onUploadStarted;
            ProfileImageUploadDownloadHelper.Current.OnUploadCompleted -= onUploadCompletedAsync;

            ProfileImageUploadDownloadHelper.Current.OnDownloadStarted -= onDownloadStarted;
            ProfileImageUploadDownloadHelper.Current.OnDownloadCompleted -= onDownloadCompleted;
        }

        /// <summary>
        /// The fetched DTO is converted and saved first, and the fields are then filled from
        /// UserSettingsService.Current.UserProfile. Null notification flags show as off. A null
        /// response or any exception leaves the form as laid out.
        /// </summary>
        private async void loadUserDetails()
        {
            try
            {
                var response = await UserApiService.Current.GetMyDetailsAsync(AuthService.Current, CryptoService.Current, UserSettingsService.Current, DeviceInfoService.Current, "Failed to fetch user profile.");

                if (response != null)
                {
                    var userProfile = UserProfile.ConvertFromUserProfileDTO(response.UserProfile);
                    UserSettingsService.Current.Save(userProfile);

                    emailTV.Text = UserSettingsService.Current.UserProfile.EmailAddress;

                    firstNameET.Text = UserSettingsService.Current.UserProfile.FirstName;
                    lastNameET.Text = UserSettingsService.Current.UserProfile.LastName;

                    mobileNoET.Text = UserSettingsService.Current.UserProfile.MobileNumber;

                    emailDocSW.Checked = UserSettingsService.Current.UserProfile.EmailMeDocs ?? false;
                    emailMilestoneSW.Checked = UserSettingsService.Current.UserProfile.EmailMeMilestones ?? false;

                    textDocSW.Checked = UserSettingsService.Current.UserProfile.TextMeDocs ?? false;
                    textMilestoneSW.Checked = UserSettingsService.Current.UserProfile.TextMeMilestones ?? false;
                }
            }
            catch (Exception ex)
            {
            }
        }

        public void hideKeyboard(Activity activity)
        {
            Android.Views.InputMethods.InputMethodManager imm = (Android.Views.InputMethods.InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            //a view that was focused will carry focus wherever you go in your app. so you can use this view.
            Android.Views.View view = activity.CurrentFocus;
            //if there is no view in focus, just creates a view.
            if (view == null) view = new Android.Views.View(activity);
            imm.HideSoftInputFromWindow(view.WindowToken, 0);
        }

        /// <summary>
        /// Shows the spinner before validating, so each early return must hide it again. A first
        /// name of only spaces passes the empty check, but Trim makes it "", so the previous first
        /// name is kept; blank last names and empty mobile numbers likewise keep their earlier
        /// values.
        /// </summary>
        private async void saveUserDetails()
        {
            hideKeyboard(this);
            progressDialog.Hide();
            progressDialog.SetMessage("Saving...");
            progressDialog.Show();

            // The profile is changed and saved locally here before the server call, so local
            // settings hold the new values even if the update below throws.
            UserProfile userProfile = UserSettingsService.Current.UserProfile;

            var firstName = firstNameET.Text;
            var lastName = lastNameET.Text;
            var mobileNumber = mobileNoET.Text;

            if (String.IsNullOrEmpty(firstName))
            {
                ErrorMessage("First name cannot be empty.");
                progressDialog.Hide();
                return;
            }
            if (firstName.Trim() != "")
            {
                userProfile.FirstName = firstName;
            }

            if (lastName.Trim() != "")
            {
                userProfile.LastName = lastName;
            }

            // Only lengths 1 to 6 are rejected: "12345" fails, "1234567" passes, and an empty
            // field skips the check.
            if (mobileNumber.Length > 0 && mobileNumber.Length < 7)
            {
                ErrorMessage("Telephone number not valid.");
                progressDialog.Hide();
                return;
            }
            if (!String.IsNullOrEmpty(mobileNumber))
            {
                userProfile.MobileNumber = mobileNumber;
            }



            userProfile.EmailMeDocs = emailDocSW.Checked;
            userProfile.EmailMeMilestones = emailMilestoneSW.Checked;
            userProfile.TextMeDocs = textDocSW.Checked;
            userProfile.TextMeMilestones = textMilestoneSW.Checked;
            UserSettingsService.Current.Save(userProfile);

            // The four nullable flags were just set from the switches, so these casts never see
            // null.
            UserViewModel userViewModel = new UserViewModel()
            {
                UserId = userProfile.Id,
                FirstName = userProfile.FirstName,
                LastName = userProfile.LastName,
                MobileNumber = userProfile.MobileNumber,
                EmailMeDocs = (Boolean)userProfile.EmailMeDocs,
                EmailMeMilestones = (Boolean)userProfile.EmailMeMilestones,
                TextMeDocs = (Boolean)userProfile.TextMeDocs,
                TextMeMilestones = (Boolean)userProfile.TextMeMilestones
            };

            try
            {
                // Awaited; if it throws, the image upload and Finish are both skipped and only the
                // spinner is hidden, leaving the form open for another try.
                await UserApiService.Current.UpdateMyDetailsAsync(AuthService.Current, CryptoService.Current, UserSettingsService.Current, DeviceInfoService.Current, userViewModel, "Failed to update profile details.");

                // With a photo pending, the spinner stays up and finishing is left to
                // onUploadCompletedAsync once the helper reports the upload done.
                if (ProfileImageUploadDownloadHelper.Current.capturedImage != null)
                {
                    try
                    {
                        ProfileImageUploadDownloadHelper.Current.UploadImage();
                    } catch (Exception e)
                    {

                    }
                } else
                {
                    Toast.MakeText(this, "User Saved", ToastLength.Long).Show();
                    progressDialog.Hide();
                    Finish();
                }
            }
            catch (Exception ex)
            {
                progressDialog.Hide();
            }
        }

        /// <summary>
        /// Runs when the helper starts a download, including the one loadProfileImage requests on
        /// every load.
        /// </summary>
        void onDownloadStarted(object o, EventArgs args)
        {
            progressDialog.Hide();
            progressDialog.SetMessage("Downloading...");
            progressDialog.Show();
        }

        /// <summary>
        /// The spinner is hidden only while no upload runs, so a finishing download does not close
        /// the upload's spinner. The saved picture replaces the shown one only when no photo is
        /// pending.
        /// </summary>
        void onDownloadCompleted(object o, EventArgs args)
        {
            if(!ProfileImageUploadDownloadHelper.Current.Uploading)
            {
                progressDialog.Hide();
            }

            Bitmap userImage = ProfileImageUploadDownloadHelper.Current.GetSavedImage();
            if (userImage != null && ProfileImageUploadDownloadHelper.Current.capturedImage == null)
            {
                profileImageIV.SetImageBitmap(userImage);
            }
        }

        /// <summary>
        /// Disabling the picker here matches the check in loadProfileImage, so no new image can be
        /// chosen while one is uploading.
        /// </summary>
        void onUploadStarted(object o, EventArgs args)
        {
            progressDialog.Hide();
            progressDialog.SetMessage("Uploading...");
            progressDialog.Show();

            imageUploadBtn.Enabled = false;
        }

        /// <summary>
        /// Mirrors onDownloadCompleted: the spinner is left up while a download is still running.
        /// </summary>
        async void onUploadCompletedAsync(object o, EventArgs args)
        {
            if (!ProfileImageUploadDownloadHelper.Current.Downloading)
            {
                progressDialog.Hide();
            }

            imageUploadBtn.Enabled = true;

            // A failed upload keeps the photo pending; the screen stays so it can be saved again.
            if (ProfileImageUploadDownloadHelper.Current.capturedImage != null)
            {
                return;
            }

            // Clears both memory and disk caches of the image loader, so views that load pictures
            // through it fetch the new profile image instead of an old cached copy.
            await ImageService.Instance.InvalidateCacheAsync(CacheType.All);

            Toast.MakeText(this, "User Saved", ToastLength.Long).Show();
            Finish();
        }

        /// <summary>
        /// Offers three choices in one dialog: camera, gallery or cancel. Each choice that starts
        /// an activity is answered in OnActivityResult, keyed by CaptureImageId or PickImageId.
        /// </summary>
        private void selectProfileImage()
        {
            AlertDialog.Builder alertDiag = new AlertDialog.Builder(this);
            alertDiag.SetTitle("Select Image");
            alertDiag.SetPositiveButton("Capture Photo", (senderAlert, args) => {
                // A GUID in the name gives each capture its own temp file inside _dir.
                _CaptureFile = File.CreateTempFile(
                    String.Format("safechat_profile_{0}", Guid.NewGuid()), ".jpg", _dir);

                // The authority must match a FileProvider configured for the app, or GetUriForFile
                // throws.
                captureUri = FileProvider.GetUriForFile(this, this.ApplicationContext.PackageName + ".uk.co.galsalix.SafeChat.provider", _CaptureFile);

                Intent takePictureIntent = new Intent(MediaStore.ActionImageCapture);
                // Grants the receiving camera app access to captureUri through this intent.
                takePictureIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
                takePictureIntent.PutExtra(MediaStore.ExtraOutput, captureUri);
                StartActivityForResult(takePictureIntent, CaptureImageId);
            }
            );
            alertDiag.SetNegativeButton("Select From Gallery", (senderAlert, args) => {
                ImagePickerHelper.AttachFromGalleryClicked();
                Intent intent = new Intent();
                intent.SetType("image/*");
                intent.SetAction(Intent.ActionGetContent);
                StartActivityForResult(Intent.CreateChooser(intent, "Select Picture"), PickImageId);
            }
            );
            // alertDialog is assigned just below, before any button can be pressed, so this
            // handler dismisses this dialog.
            alertDiag.SetNeutralButton("Cancel", (senderAlert, args) => {
                alertDialog.Dismiss();
            }
            );
            alertDialog = alertDiag.Create();
            alertDialog.Show();
        }
        /// <summary>
        /// Any result other than Ok, such as a cancelled camera or picker, is ignored and leaves
        /// the shown picture as it was. Nothing is uploaded here; the resized bitmap waits in
        /// capturedImage until saved or discarded.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode == Result.Ok)
            {
                int rotate = 0;

                // Gallery images keep rotate at 0; only camera photos read an orientation from
                // EXIF.
                if (requestCode == PickImageId)
                {
                    if (data != null)
                    {
                        Android.Net.Uri imageURI = data.Data;

                        SelectedImagePath = GetPathToImage(imageURI);
                    }
                }
                else if (requestCode == CaptureImageId)
                {
                    // The camera wrote the photo straight into _CaptureFile through captureUri, so
                    // its path is used as is.
                    SelectedImagePath = _CaptureFile.AbsolutePath;

                    ExifInterface exif = new ExifInterface(SelectedImagePath);
                    rotate = GetRotation(exif);
                }

                if (SelectedImagePath == null)
                {
                    return;
                }

                Java.IO.File imgFile = new Java.IO.File(SelectedImagePath);
                Bitmap decodeImage = BitmapFactory.DecodeFile(imgFile.AbsolutePath);
                // Scaled to fit within 512 by 512 and turned by rotate degrees; for example, a
                // camera photo tagged Rotate90 gets rotate 90.
                Bitmap resizedImage = ImageResizeHelper.ResizeBitmap(decodeImage, 512, 512, rotate);

                ProfileImageUploadDownloadHelper.Current.capturedImage = resizedImage;

                profileImageIV.SetImageBitmap(ProfileImageUploadDownloadHelper.Current.capturedImage);

                Toast.MakeText(this, "Profile image selected!", ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Maps a gallery content URI to a file path in two steps: the text after the last colon of
        /// the first column is taken as a media id, and that id is then looked up in the external
        /// images table to read its Data column. Null when either lookup finds nothing.
        /// </summary>
        string GetPathToImage(Android.Net.Uri uri)
        {
            string id = "";

            using (var cursor = Android.App.Application.Context.ContentResolver.Query(uri, null, null, null, null))
            {
                if (cursor == null || !cursor.MoveToFirst()) return null;
                // The text after the last colon is kept: "image:1234" gives "1234". With no colon,
                // LastIndexOf returns -1, so the substring starts at 0 and the whole string is
                // kept.
                string document_id = cursor.GetString(0);
                id = document_id.Substring(document_id.LastIndexOf(":") + 1);
            }

            string path = null;

            // The id is passed as a bound argument for the ? placeholder, not joined into the
            // query text.
            string selection = MediaStore.Images.Media.InterfaceConsts.Id + " =? ";
            using (var cursor = Android.App.Application.Context.ContentResolver.Query(MediaStore.Images.Media.ExternalContentUri, null, selection, new string[] { id }, null))
            {
                // A file the media store does not know gives null, which OnActivityResult ignores.
                if (cursor == null || !cursor.MoveToFirst()) return path;
                var columnIndex = cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Data);
                path = cursor.GetString(columnIndex);
            }

            return path;
        }

        /// <summary>
        /// Maps the EXIF orientation tag to degrees for ImageResizeHelper: Rotate90, Rotate180 and
        /// Rotate270 give 90, 180 and 270. A missing tag reads as Normal, and Normal, the flip and
        /// transpose values and any exception all give 0.
        /// </summary>
        public int GetRotation(ExifInterface exif)
        {
            try
            {
                switch ((Android.Media.Orientation)exif.GetAttributeInt(ExifInterface.TagOrientation, (int)Android.Media.Orientation.Normal))
                {
                    case Android.Media.Orientation.Rotate90:
                        return 90;
                    case Android.Media.Orientation.Rotate180:
                        return 180;
                    case Android.Media.Orientation.Rotate270:
                        return 270;
                    default:
                        return 0;
                }
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Runs for any request code and whatever was granted; once access is allowed, the second
        /// call creates the folder that may have failed in OnCreate.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            CreateDirectoryForPictures();
        }

        /// <summary>
        /// Save only starts the upload and does not finish; the screen closes through
        /// onUploadCompletedAsync, which finishes once no photo is pending. Discard clears the
        /// pending photo before finishing, so later loads fall back to the saved picture.
        /// </summary>
        private void Dismiss()
        {
            if (ProfileImageUploadDownloadHelper.Current.capturedImage != null)
            {
                AlertDialog.Builder alertDiag = new AlertDialog.Builder(this);
                alertDiag.SetTitle("Info");
                alertDiag.SetMessage("You've not saved the profile image?");
                alertDiag.SetPositiveButton("Save", (senderAlert, args) =>
                {
                    ProfileImageUploadDownloadHelper.Current.UploadImage();
                    alertDialog.Dismiss();
                }
                );
                alertDiag.SetNegativeButton("Discard", (senderAlert, args) =>
                {
                    ProfileImageUploadDownloadHelper.Current.capturedImage = null;
                    alertDialog.Dismiss();
                    Finish();
                }
                );

                alertDialog = alertDiag.Create();
                alertDialog.Show();
            } else
            {
                Finish();
            }
        }

        /// <summary>
        /// Reuses alertDialog, so the Close handler dismisses the error dialog created here.
        /// </summary>
        private void ErrorMessage(String message)
        {
            AlertDialog.Builder alertDiag = new AlertDialog.Builder(this);
            alertDiag.SetTitle("Error");
            alertDiag.SetMessage(message);
            alertDiag.SetPositiveButton("Close", (senderAlert, args) => {
                alertDialog.Dismiss();
            }
            );

            alertDialog = alertDiag.Create();
            alertDialog.Show();
        }
    }
}
