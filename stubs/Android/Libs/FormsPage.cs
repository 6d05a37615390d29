// Stands in for Xamarin.Forms.Platform.Android's PageExtensions.CreateSupportFragment: a support
// Fragment showing a Forms page on the device like any other view - one device view per Entry,
// Button, Label, Image and ActivityIndicator of the page (named by its x:Name), honouring IsVisible
// and IsEnabled; typing sets Entry.Text, tapping raises the Button's Clicked/Command.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.Views;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;
using FView = Xamarin.Forms.View;

namespace Xamarin.Forms.Platform.Android
{
    public static class PageExtensions
    {
        public static global::Android.Support.V4.App.Fragment CreateSupportFragment(this ContentPage view, Context context)
        {
            if (!Forms.IsInitialized)
                throw new InvalidOperationException("Call Forms.Init() before this");
            Forms.PageContexts.AddOrUpdate(view, context);
            return new FormsPageFragment(view);
        }
    }

    class FormsPageFragment : global::Android.Support.V4.App.Fragment
    {
        readonly ContentPage page;

        public FormsPageFragment(ContentPage page) { this.page = page; }

        public override AView OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = new FormsPageView(Context, page);
            // The page now has a platform: pending and later alerts are shown.
            ((IVisualElementController)page).IsPlatformEnabled = true;
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            page.SendAppearing();
        }

        public override void OnPause()
        {
            page.SendDisappearing();
            base.OnPause();
        }
    }

    /// <summary>The page's element views, kept in step with the page's element tree.</summary>
    class FormsPageView : ViewGroup
    {
        readonly ContentPage page;
        readonly Dictionary<Element, string> names = new Dictionary<Element, string>();

        public FormsPageView(Context context, ContentPage page) : base(context)
        {
            this.page = page;
            // x:Name fields of the page's XAML class name its elements.
            for (var t = page.GetType(); t != null && t != typeof(ContentPage); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (typeof(Element).IsAssignableFrom(f.FieldType) && f.GetValue(page) is Element e && !names.ContainsKey(e))
                        names[e] = f.Name;
            page.DescendantAdded += (s, e) => Rebuild();
            page.DescendantRemoved += (s, e) => Rebuild();
            Rebuild();
        }

        void Rebuild()
        {
            RemoveAllViews();
            foreach (var element in Descendants(page))
            {
                if (element is VisualElement ve) { ve.PropertyChanged -= OnElementChanged; ve.PropertyChanged += OnElementChanged; }
                // Only Entry, Button, Label, Image and ActivityIndicator get a device view here;
                // layouts and every other element get none, unlike Xamarin.Forms, which gives each
                // element a native renderer.
                var mirror = FormsElementView.For(Context, element as FView);
                if (mirror == null) continue;
                mirror.StandInName = names.TryGetValue(element, out var name) ? name : null;
                AddView(mirror);
            }
            UpdateVisibility();
        }

        static IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (var d in Descendants(child)) yield return d;
            }
        }

        void OnElementChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.IsVisibleProperty.PropertyName) UpdateVisibility();
        }

        /// <summary>An element shows only while it and all its parents are visible.</summary>
        void UpdateVisibility()
        {
            foreach (var mirror in StandInChildren.OfType<FormsElementView>())
            {
                bool visible = true;
                for (Element e = mirror.Element; e != null && e != page; e = e.Parent)
                    if (e is VisualElement ve && !ve.IsVisible) visible = false;
                mirror.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            }
        }
    }

    /// <summary>A device view standing for one Forms element.</summary>
    abstract class FormsElementView : AView
    {
        protected FormsElementView(Context context, FView element) : base(context) { Element = element; }

        public FView Element { get; }

        public override bool Enabled { get => Element.IsEnabled; set => Element.IsEnabled = value; }

        public static FormsElementView For(Context context, FView element)
        {
            switch (element)
            {
                case Entry entry: return new EntryView(context, entry);
                case Button button: return new ButtonView(context, button);
                case Label label: return new LabelView(context, label);
                case Image image: return new ImageView(context, image);
                case ActivityIndicator indicator: return new ActivityIndicatorView(context, indicator);
                default: return null;
            }
        }

        class EntryView : FormsElementView
        {
            readonly Entry entry;
            public EntryView(Context c, Entry entry) : base(c, entry) { this.entry = entry; }
            public override string StandInText => string.IsNullOrEmpty(entry.Text)
                ? "(" + entry.Placeholder + ")" : entry.IsPassword ? new string('*', entry.Text.Length) : entry.Text;
            public override void StandInType(string text) => entry.Text = text;
        }

        class ButtonView : FormsElementView
        {
            readonly Button button;
            public ButtonView(Context c, Button button) : base(c, button) { this.button = button; }
            public override string StandInText => button.Text;
            public override void StandInTap()
            {
                if (button.IsEnabled) ((IButtonController)button).SendClicked();
            }
        }

        class LabelView : FormsElementView
        {
            readonly Label label;
            public LabelView(Context c, Label label) : base(c, label) { this.label = label; }
            public override string StandInText => label.Text;
        }

        class ImageView : FormsElementView
        {
            readonly Image image;
            public ImageView(Context c, Image image) : base(c, image) { this.image = image; }
            // A file source names an app drawable (Android resource names are lower case).
            public override string StandInText => image.Source is FileImageSource file ? Drawable(file.File)
                : image.Source is UriImageSource uri ? "[image " + uri.Uri + "]" : null;

            static string Drawable(string file)
            {
                string name = System.IO.Path.GetFileNameWithoutExtension(file ?? "").ToLowerInvariant();
                return global::Android.StandIn.Resources.IdOf("drawable", name) != 0 ? "[@drawable/" + name + "]" : null;
            }
        }

        class ActivityIndicatorView : FormsElementView
        {
            readonly ActivityIndicator indicator;
            public ActivityIndicatorView(Context c, ActivityIndicator indicator) : base(c, indicator) { this.indicator = indicator; }
            public override string StandInText => indicator.IsRunning ? "(busy)" : null;
        }
    }
}
