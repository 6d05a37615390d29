// Stands in for FFImageLoading (Xamarin.FFImageLoading + .Transformations, Android): ImageService
// downloads with the configured HttpClient, keeps a disk cache (kept for the request's cache
// duration) and a memory cache, decodes and transforms with SkiaSharp, and sets the bitmap into an
// ImageViewAsync on the UI thread; CircleTransformation crops to a centred circle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Android.Graphics;
using FFImageLoading.Cache;
using FFImageLoading.Config;
using FFImageLoading.Views;
using FFImageLoading.Work;
using SkiaSharp;

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        /// <summary>
        /// This memory cache is a plain dictionary with no size limit or eviction, unlike
        /// FFImageLoading's size-bounded memory cache.
        /// </summary>
        readonly Dictionary<string, Bitmap> memoryCache = new Dictionary<string, Bitmap>();

        public Configuration Config { get; private set; } = new Configuration();

        static readonly HttpClient DefaultClient = new HttpClient();

        public void Initialize(Configuration configuration) => Config = configuration;

        public TaskParameter LoadUrl(string url, TimeSpan? cacheDuration = null) =>
            new TaskParameter(url, cacheDuration ?? TimeSpan.FromDays(30));

        public Task InvalidateCacheAsync(CacheType cacheType)
        {
            if (cacheType == CacheType.All || cacheType == CacheType.Memory)
                lock (memoryCache) memoryCache.Clear();
            if ((cacheType == CacheType.All || cacheType == CacheType.Disk) && Directory.Exists(DiskCacheFolder))
                Directory.Delete(DiskCacheFolder, true);
            return Task.CompletedTask;
        }

        static string DiskCacheFolder => System.IO.Path.Combine(Android.StandIn.Device.Current.DataDir, "cache", "image_manager_disk_cache");

        /// <summary>Memory cache, then disk cache (still within its duration), then download.</summary>
        internal async Task<Bitmap> LoadAsync(TaskParameter p)
        {
            string key = p.Url + "|" + string.Join("|", p.Transformations.ConvertAll(t => t.Key));
            lock (memoryCache)
                if (memoryCache.TryGetValue(key, out var cached)) return cached;

            string file;
            using (var md5 = MD5.Create())
                file = System.IO.Path.Combine(DiskCacheFolder, Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(p.Url))));
            byte[] bytes;
            if (File.Exists(file) && DateTime.UtcNow - File.GetLastWriteTimeUtc(file) < p.CacheDuration)
                bytes = File.ReadAllBytes(file);
            else
            {
                var client = Config.HttpClient ?? DefaultClient;
                using (var response = await client.GetAsync(p.Url).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                }
                Directory.CreateDirectory(DiskCacheFolder);
                File.WriteAllBytes(file, bytes);
            }

            var bitmap = BitmapFactory.DecodeStream(new MemoryStream(bytes))
                ?? throw new InvalidDataException("Not an image: " + p.Url);
            foreach (var t in p.Transformations) bitmap = t.Transform(bitmap);
            lock (memoryCache) memoryCache[key] = bitmap;
            return bitmap;
        }
    }

    public static class TaskParameterExtensions
    {
        /// <summary>Loads the image into the view; a later load into the same view wins. The task
        /// ends when the view shows the image (or the load failed and the view stays empty).</summary>
        public static Task<bool> Into(this TaskParameter parameters, ImageViewAsync imageView)
        {
            // Into returns a Task<bool> in this stub. It ends with false when loading fails, and
            // the failure is only logged. FFImageLoading's Into returns IScheduledWork instead.
            imageView.PendingLoad = parameters;
            imageView.SetImageBitmap(null);
            var shown = new TaskCompletionSource<bool>();
            Task.Run(async () =>
            {
                Bitmap bitmap = null;
                try { bitmap = await ImageService.Instance.LoadAsync(parameters).ConfigureAwait(false); }
                catch (Exception e) { Android.Util.Log.Error("FFImageLoading", parameters.Url + ": " + e.Message); }
                new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
                {
                    if (bitmap != null && imageView.PendingLoad == parameters) imageView.SetImageBitmap(bitmap);
                    shown.TrySetResult(bitmap != null);
                });
            });
            return shown.Task;
        }
    }
}

namespace FFImageLoading.Config
{
    public class Configuration
    {
        public HttpClient HttpClient { get; set; }
    }
}

namespace FFImageLoading.Cache
{
    public enum CacheType { Memory = 0, Disk = 1, All = 2 }
}

namespace FFImageLoading.Work
{
    public interface ITransformation
    {
        string Key { get; }
        Bitmap Transform(Bitmap source);
    }

    public class TaskParameter
    {
        internal TaskParameter(string url, TimeSpan cacheDuration) { Url = url; CacheDuration = cacheDuration; }

        public string Url { get; }

        public TimeSpan CacheDuration { get; }

        internal List<ITransformation> Transformations { get; } = new List<ITransformation>();

        public TaskParameter Transform(ITransformation transformation)
        {
            Transformations.Add(transformation);
            return this;
        }
    }
}

namespace FFImageLoading.Transformations
{
    /// <summary>
    /// This stub has no border: FFImageLoading's CircleTransformation also takes a border size and
    /// border colour, which are missing here.
    /// </summary>
    public class CircleTransformation : ITransformation
    {
        public string Key => "CircleTransformation";

        /// <summary>Centre square of the source, outside the inscribed circle transparent.</summary>
        public Bitmap Transform(Bitmap source)
        {
            int size = Math.Min(source.Width, source.Height);
            var result = new SKBitmap(new SKImageInfo(size, size, SKColorType.Rgba8888, SKAlphaType.Premul));
            using (var canvas = new SKCanvas(result))
            using (var path = new SKPath())
            using (var paint = new SKPaint { IsAntialias = true, FilterQuality = SKFilterQuality.High })
            {
                canvas.Clear(SKColors.Transparent);
                path.AddCircle(size / 2f, size / 2f, size / 2f);
                canvas.ClipPath(path, SKClipOperation.Intersect, true);
                canvas.DrawBitmap(source.Sk, -(source.Width - size) / 2f, -(source.Height - size) / 2f, paint);
            }
            return new Bitmap(result);
        }
    }
}

namespace FFImageLoading.Views
{
    /// <summary>An ImageView that FFImageLoading loads into.</summary>
    public class ImageViewAsync : Android.Widget.ImageView
    {
        public ImageViewAsync(Android.Content.Context context) : base(context) { }

        internal TaskParameter PendingLoad { get; set; }
    }
}
