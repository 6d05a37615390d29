using Android.App;
using Android.OS;
using Android.Widget;
using SafeChat.DataAccess.Managers;
using SafeChat.DataAccess.Models;
using SafeChat.Droid.Fragments;
using SafeChat.Droid.Helpers;

namespace SafeChat.Droid.Activities
{
    /// <summary>
    /// The chat of one case (the "MatterId" extra), shown by MessasgeFragment.
    /// </summary>
    [Activity(Label = "Chat")]
    public class ChatActivity : BaseActivity
    {
        /// <summary>
        /// Set before the fragment is added, since its view reads it.
        /// </summary>
        public Matter SelectedMatter { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_chat);
            SelectedMatter = MatterManager.Current.GetMatterAsync(Intent.GetStringExtra("MatterId")).Result;

            FindViewById<RelativeLayout>(Resource.Id.headerRL).SetBackgroundColor(ThemeManager.Current.CurrentTheme.PrimaryColor);
            FindViewById<TextView>(Resource.Id.matterNameTV).Text = SelectedMatter.MatterName;

            if (savedInstanceState == null)
            {
                FragmentManager.BeginTransaction().Replace(Resource.Id.chat_content_frame, new MessasgeFragment()).Commit();
            }
        }
    }
}
