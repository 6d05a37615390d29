/*
 * Holds a theme's primary color and carries the chosen theme in event arguments.
 */
using System;
using Android.Graphics;

namespace SafeChat.Droid.Helpers
{
    public class Theme
    {
        public Color PrimaryColor { get; set; }
    }

    public class ThemeSelectedEvent : EventArgs
    {
        public Theme SelectedTheme { get; set; }
    }
}
