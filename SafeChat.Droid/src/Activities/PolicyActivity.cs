/*
 * Shows the privacy policy in a WebView under a theme-coloured header. The HTML is read from an
 * embedded resource in the assembly that defines ICryptoService. It derives from BaseActivity, so
 * the lock check and hub subscription apply here too.
 */
using System;
using System.IO;
using System.Reflection;
using Android.App;

using Android.Webkit;
using Android.Widget;

using SafeChat.Droid.Helpers;
using SafeChat.Services;

namespace SafeChat.Droid.Activities
{
    [Activity(Label = "PolicyActivity")]
    public class PolicyActivity : BaseActivity
    {
        WebView webView;
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_webPage);
            RelativeLayout header = FindViewById<RelativeLayout>(Resource.Id.headerRL);
            header.SetBackgroundColor(ThemeManager.Current.CurrentTheme.PrimaryColor);
            webView = FindViewById<WebView>(Resource.Id.webView);
            loadHtmlTemplate("PrivacyPolicy");
        }
        protected void loadHtmlTemplate(String templateName)
        {
            var assembly = typeof(ICryptoService).GetTypeInfo().Assembly;
            // For "PrivacyPolicy" the resource name becomes
            // "SafeChat.Core.Resources.Legal.PrivacyPolicy.html".
            Stream stream = assembly.GetManifestResourceStream("SafeChat.Core.Resources.Legal." + templateName + ".html");

            string textContent = "";

            using (var reader = new StreamReader(stream))
            {
                textContent = reader.ReadToEnd();
                // Loaded as base64 of the UTF-8 bytes, so characters such as '#' or '%' in the
                // HTML are not read as URL syntax.
                webView.LoadData(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(textContent)), "text/html", "base64");
            }
        }
    }
}
