/*
 * Declares a nested Style class that cannot be instantiated, and suppresses missing-documentation
 * warnings around it.
 */
#pragma warning disable 1591

namespace SafeChat.Droid
{
    public partial class Resource
    {
        public partial class Style
        {
            static Style()
            {
                // Runs once, on Style's first use, to update resource ID values.
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Style()
            {
            }
        }
    }
}
#pragma warning restore 1591
