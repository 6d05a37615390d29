/*
 * Keeps one shared set of five themes, each defined only by a primary color, and remembers which
 * one is chosen as an index in private shared preferences. CurrentTheme and SendImageForTheme both
 * read that stored index. Assigning SelectedTheme first notifies subscribers with the matching
 * Theme and then saves the index.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;

namespace SafeChat.Droid.Helpers
{
    public class ThemeManager
    {
        static ThemeManager _current;
        /// <summary>
        /// Created on first access and reused afterwards; the public constructor can still make
        /// other instances, and they would read and write the same stored index.
        /// </summary>
        public static ThemeManager Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new ThemeManager();
                }

                return _current;
            }
        }

        public Theme[] Themes { get; set; }

        /// <summary>
        /// A negative stored index falls back to the first theme; for example, a stored 2 returns
        /// Themes[2].
        /// </summary>
        public Theme CurrentTheme
        {
            get
            {
                if (SelectedTheme >= 0)
                {
                    return Themes[SelectedTheme];
                }
                return Themes[0];
            }
        }

        /// <summary>
        /// Read from shared preferences on every get instead of being cached, and 0 is returned
        /// when nothing has been stored yet.
        /// </summary>
        public int SelectedTheme
        {
            get
            {
                ISharedPreferences pref = Application.Context.GetSharedPreferences("SafeChat_Theme", FileCreationMode.Private);
                return pref.GetInt("CurrentTheme", 0);

            }
            set
            {
                // Handlers run before the new index is committed, so reading SelectedTheme inside
                // a handler still returns the previous index.
                onThemeSelected?.Invoke(this, new ThemeSelectedEvent
                {
                    SelectedTheme = Themes[value]
                });

                ISharedPreferences pref = Application.Context.GetSharedPreferences("SafeChat_Theme", FileCreationMode.Private);
                var prefEditor = pref.Edit();
                prefEditor.PutInt("CurrentTheme", value);
                prefEditor.Commit();
            }
        }

        public event EventHandler<ThemeSelectedEvent> onThemeSelected;

        public ThemeManager()
        {
            // The array order is the contract: positions are what gets persisted and what
            // SendImageForTheme switches on.
            Themes = new Theme[]
            {
                new Theme
                 {
                     PrimaryColor = Color.ParseColor("#1a5b9d")
                 },
                 new Theme
                 {
                   PrimaryColor = Color.ParseColor("#59365e")
                },
                  new Theme
                 {
                    PrimaryColor = Color.ParseColor("#7d5343")
                 },
                  new Theme
                 {
                   PrimaryColor = Color.ParseColor("#446936")
                },
                  new Theme
                {
                  PrimaryColor = Color.ParseColor("#343e48")
                 }
            };
        }

        public int SendImageForTheme()
        {
            switch (SelectedTheme)
            {
                case 0:
                    return Resource.Drawable.blue_send_img;
                case 1:
                    return Resource.Drawable.purple_send_img;
                case 2:
                    return Resource.Drawable.brown_send_img;
                case 3:
                    return Resource.Drawable.green_send_img;
                // Index 4, the last theme, and any other unmatched value end up here.
                default:
                    return Resource.Drawable.orange_send_img;
            }
        }
    }
}
