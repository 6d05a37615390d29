namespace SafeChat.Droid.Helpers
{
    /// <summary>
    /// Theme indexes as ThemeManager stores them; Red (0) is the default a sign-out returns to.
    /// </summary>
    public enum PrimaryThemeColor
    {
        Red = 0,
        Blue = 1,
        Cyan = 2,
        Green = 3,
        Yellow = 4
    }
}
