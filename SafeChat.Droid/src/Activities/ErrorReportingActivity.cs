/*
 * Lets the user email an error report. OnCreate reads the ErrorCode, Summary and Details extras
 * into an ErrorViewModel and resolves the settings, device, authentication and configuration
 * services; emailError then fills in the subject and an HTML body, which is shown both as editable
 * text and rendered in a web view. On send, the user's own description is put ahead of the
 * editable body, and the result goes to the messaging plugin's email composer. Subscribers to
 * OnErrorReported learn whether the report was sent or the screen was left with back.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SOLROTIA.Core.IoC;
using Plugin.Messaging;
using SafeChat.Core.Configurations;
using SafeChat.Core.Contracts.Platforms;
using SafeChat.Core.DTO;
using SafeChat.Droid.Impl;
using SafeChat.Droid.Services;
using SafeChat.Services;

namespace SafeChat.Droid.Activities
{
    [Activity(Label = "ErrorReportingActivity")]
    public class ErrorReportingActivity : Activity
    {
        EditText toEmailET;
        EditText subjectET;
        EditText emailBodyUserInputET;
        EditText emailBodyET;
        Android.Webkit.WebView emailBodyWV;

        /// <summary>
        /// Raised with Sent once the email has been passed on, and with Canceled on back; in both
        /// cases subscribers are notified before the activity finishes.
        /// </summary>
        public event EventHandler<ErrorReportingViewAction> OnErrorReported;

        public ErrorViewModel errorViewModel { get; set; }

        IUserSettingsService userSettingsService { get; set; }

        IDeviceInfoService deviceInfoService { get; set; }

        IAuthenticationService authenticationService { get; set; }

        global::Core.Config.IConfigurations configurations { get; set; }


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.errorReportingLayout);

            errorViewModel = new ErrorViewModel();
            errorViewModel.ErrorCode = Intent.GetStringExtra("ErrorCode");
            errorViewModel.Summary = Intent.GetStringExtra("Summary");
            errorViewModel.Details = Intent.GetStringExtra("Details");

            // These are resolved before emailError runs because formattedError reads every one of
            // them.
            userSettingsService = DependencyManager.Resolve<IUserSettingsService>();
            deviceInfoService = DependencyManager.Resolve<IDeviceInfoService>();
            authenticationService = DependencyManager.Resolve<IAuthenticationService>();
            configurations = DependencyManager.Resolve<IConfigurationManager>().GetCurrent();

            ImageButton sendImageBtn = FindViewById<ImageButton>(Resource.Id.emailBtn);
            sendImageBtn.Click += (e, m) => {
                sendEmail();
            };


            toEmailET = FindViewById<EditText>(Resource.Id.toEmailET);
            subjectET = FindViewById<EditText>(Resource.Id.subjectET);
            emailBodyUserInputET = FindViewById<EditText>(Resource.Id.editTextView);
            emailBodyET = FindViewById<EditText>(Resource.Id.emailBodyET);
            emailBodyWV = FindViewById<Android.Webkit.WebView>(Resource.Id.emailBodyWV);

            // This call must follow the FindViewById calls above, since it writes into the
            // subject, body and web view fields.
            emailError();
            ErrorReportingView.Attach(this);
        }

        public override void OnBackPressed()
        {
            OnErrorReported?.Invoke(this, ErrorReportingViewAction.Canceled);
            base.OnBackPressed();
        }
        #region Helpers
        private void emailError()
        {
            // With settings loaded, the tenant id is added after a dash, so TenantId "T1" gives a
            // subject ending in " - T1".
            if (userSettingsService.UserSettings != null)
            {
                subjectET.Text = "SafeChat Error Report - " + userSettingsService.UserSettings.TenantId;
            }
            else
            {
                subjectET.Text = "SafeChat Error Report";
            }
            string html = formattedError();

            emailBodyET.Text = html;
            // LoadData receives base64 so that characters such as '#' or '%' in the report HTML
            // are not read as URL syntax.
            emailBodyWV.LoadData(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(html)), "text/html", "base64");
        }

        /// <summary>
        /// Builds the HTML in a fixed order: error code and summary, a User Info block (endpoint
        /// and tenant, auth object id and expiry, profile, settings, device ids), a Device Details
        /// block from the Android build, and the details last. Each group is added only when its
        /// source object is non-null, so missing state drops those lines instead of printing
        /// blanks.
        /// </summary>
        private string formattedError()
        {
            string errorString = "";


            if (errorViewModel.ErrorCode != null)
            {
                errorString += "<div><b>Server Error Log Id: </b> " + errorViewModel.ErrorCode + "<br/></div>";
            }


            if (errorViewModel.Summary != null)
            {
                errorString += "<div><b>Error Summary: </b>" + errorViewModel.Summary + "<br/></div>";
            }

            errorString += "<div><h4> User Info </h4>";

            if (configurations != null)
            {
                errorString += "<b>Service Address; </b>" + configurations.SELNERIOApiEndpoint + "<br/>";
                errorString += "<b>B2C Tenant: </b>" + configurations.B2CTenant + "<br/>";
            }
            if (authenticationService.AuthInfo != null)
            {
                errorString += "<b>UserObjectId: </b>" + authenticationService.AuthInfo.UserObjId + "<br/>";
                errorString += string.Format("<b>Expires On: </b>{0}<br/>", authenticationService.AuthInfo.ExpiresOn);

            }
            if (userSettingsService != null)
            {
                if (userSettingsService.UserProfile != null)
                {
                    errorString += "<b>First Name: </b>" + userSettingsService.UserProfile.FirstName + "<br/>";
                    errorString += "<b>Last Name: </b>" + userSettingsService.UserProfile.LastName + "<br/>";
                    errorString += "<b>User Name: </b>" + userSettingsService.UserProfile.UserName + "<br/>";
                    errorString += "<b>Email Address: </b>" + userSettingsService.UserProfile.EmailAddress + "<br/>";
                    errorString += string.Format("<b>Profile Picture Avaiable: </b>{0}<br/>", userSettingsService.UserProfile.IsProPicAvailable);

                }
                if (userSettingsService.UserSettings != null)
                {
                    errorString += "<b>Tenant: </b>" + userSettingsService.UserSettings.TenantId + "<br/>";
                    errorString += string.Format("<b>Passcode Enabled: </b>{0}<br/>", userSettingsService.UserSettings.PassCodeEnabled);

                }

            }
            if (deviceInfoService.DeviceInfo != null)
            {
                errorString += "<b>UDID: </b>" + deviceInfoService.DeviceInfo.UDID + "<br/>";
                errorString += "<b>SCID: </b>" + deviceInfoService.DeviceInfo.SCID + "<br/>";
                if (deviceInfoService.DeviceInfo.IOTHubInfo != null)
                {
                    errorString += "<b>IOTHub Id: </b>" + deviceInfoService.DeviceInfo.IOTHubInfo.IOTHubId + "<br/>";
                }
            }


            errorString += "</div><br/>";

            errorString += "<div><h4> Device Details </h4>";

            errorString += "<b>Device Name: </b>" + Android.OS.Build.Manufacturer + " " + Android.OS.Build.Model + "<br/>";
            // Build.VERSION.Sdk is the API level given as a string, not the release name.
            errorString += "<b>OS Version: </b>" + Android.OS.Build.VERSION.Sdk + "<br/>";

            errorString += "</div><br/>";

            if (errorViewModel.Details != null)
            {
                errorString += "<div><b>Error Details: </b>" + errorViewModel.Details + "<br/></div>";
            }
            return errorString;
        }

        private string createErrorHtmlToSend()
        {
            // The email is built from emailBodyET's current text, not from the web view, so any
            // edits to the editable body are what gets sent; the user's description comes first,
            // followed by a horizontal rule.
            string originalErrorMessage = "<div><h4> Please tell us what you were doing.</h4><br/>" + emailBodyUserInputET.Text + "<br/><hr></div>";
            return originalErrorMessage + emailBodyET.Text;
        }

        private void sendEmail()
        {

            // Trimming first means a whitespace-only address or subject is rejected just like an
            // empty one; nothing is sent and the activity stays open.
            if (string.IsNullOrEmpty(toEmailET.Text.Trim()))
            {
                Toast.MakeText(this, "To email address is empty", ToastLength.Long).Show();
                return;
            }
            if (string.IsNullOrEmpty(subjectET.Text.Trim()))
            {
                Toast.MakeText(this, "Email subject is empty", ToastLength.Long).Show();
                return;
            }

            IEmailMessage email = new EmailMessageBuilder().To(toEmailET.Text)
                                                                                            .Subject(subjectET.Text)
                                                                                            .BodyAsHtml(createErrorHtmlToSend())
                                                                                            .Build();
            var emailMessenger = CrossMessaging.Current.EmailMessenger;
            emailMessenger.SendEmail(email);

            // emailSent follows as soon as SendEmail returns; the code reads no result from that
            // call.
            emailSent();
        }

        #endregion

        #region Events/Commands
        /// <summary>
        /// Shows a thank-you toast, notifies subscribers with Sent, then finishes; the event is
        /// raised before Finish.
        /// </summary>
        private void emailSent()
        {
            Toast.MakeText(this, "Thanks for reporting.", ToastLength.Long).Show();
            OnErrorReported?.Invoke(this, ErrorReportingViewAction.Sent);
            Finish();
        }
        #endregion
    }
}
