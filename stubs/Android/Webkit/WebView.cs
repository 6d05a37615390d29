// Stands in for Android.Webkit of Mono.Android: a WebView that loads HTML data or a URL and shows the
// page's text on the device's screen; Android.Net.Http.SslError for the client callback.
using System;
using System.Net;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Views;

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DomStorageEnabled { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon) { }
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error) => handler.Cancel();
    }

    public class SslErrorHandler : Java.Lang.Object
    {
        public bool Canceled { get; private set; }
        public void Cancel() => Canceled = true;
    }

    public class WebView : View
    {
        WebViewClient client = new WebViewClient();
        string pageText = "";

        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();

        public string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client) => this.client = client ?? new WebViewClient();

        /// <summary>As on Android, data is URL-encoded text ('#' ends it, %xx are decoded) unless the encoding is "base64".</summary>
        public void LoadData(string data, string mimeType, string encoding)
        {
            Url = "data:" + mimeType;
            client.OnPageStarted(this, Url, null);
            data = encoding == "base64" ? System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(data ?? "")) : Uri.UnescapeDataString((data ?? "").Split('#')[0]);
            pageText = mimeType != null && mimeType.Contains("html") ? TextOf(data) : data ?? "";
        }

        /// <summary>The device has no browser engine: the page is named by its URL, its text shown for files.</summary>
        public void LoadUrl(string url)
        {
            if (client.ShouldOverrideUrlLoading(this, url)) return;
            Url = url;
            client.OnPageStarted(this, url, null);
            pageText = "[page " + url + "]";
            if (url.StartsWith("file://") && System.IO.File.Exists(new Uri(url).LocalPath))
            {
                var content = System.IO.File.ReadAllText(new Uri(url).LocalPath);
                pageText = url.EndsWith(".html") || url.EndsWith(".htm") ? TextOf(content) : content;
            }
        }

        /// <summary>Visible text of an HTML document, block elements as line breaks.</summary>
        static string TextOf(string html)
        {
            var s = Regex.Replace(html ?? "", @"<(script|style)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"<(br|/p|/div|/h\d|/li|/tr|hr)[^>]*>", "\n", RegexOptions.IgnoreCase);
            s = WebUtility.HtmlDecode(Regex.Replace(s, "<[^>]+>", ""));
            s = Regex.Replace(s, @"[ \t\r]+", " ");
            return Regex.Replace(s, @"\s*\n\s*", "\n").Trim();
        }

        public override string StandInText => pageText;
    }
}

namespace Android.Net.Http
{
    public class SslError : Java.Lang.Object
    {
        public string Url { get; set; }
    }
}
