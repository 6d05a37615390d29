/*
 * Shows the user's cases with their new-message counts and keeps those counts current. The
 * activity owns the case list and the count dictionary and hands both by reference to the adapter,
 * so every later change is made to those same objects and followed by NotifyDataSetChanged. Cases
 * come first from storage and then from a server sync, and each pass rebuilds the list and
 * recounts new messages; a pull to refresh repeats both passes. While resumed, the activity
 * listens for count changes from the sync and chat managers and recounts on the UI thread.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SafeChat.DataAccess.Managers;
using SafeChat.DataAccess.Models;
using SafeChat.Droid.Helpers;
using SafeChat.Droid.Services;
using SafeChat.Services;
using SafeChat.Services.Network.Service;

namespace SafeChat.Droid.Activities
{
    /// <summary>
    /// The signed-in home: the user's cases with their new-message counts, and the way to a case's
    /// chat, the profile, the settings and the company details.
    /// </summary>
    [Activity(Label = "Cases")]
    public class CaseListActivity : BaseActivity
    {
        /// <summary>
        /// Shared with the adapter, so it is cleared and refilled in place rather than replaced;
        /// assigning a new list would leave the adapter showing the old one.
        /// </summary>
        private List<Matter> matters = new List<Matter>();
        /// <summary>
        /// Matter id to new-message count; a case with no entry is shown as zero.
        /// </summary>
        private Dictionary<string, int> newMessageCounts = new Dictionary<string, int>();
        private CaseListRecyclerAdapter mAdapter;
        private SwipeRefreshLayout refreshLayout;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_caselist);
            FindViewById<RelativeLayout>(Resource.Id.headerRL).SetBackgroundColor(ThemeManager.Current.CurrentTheme.PrimaryColor);

            RecyclerView caseListRV = FindViewById<RecyclerView>(Resource.Id.caseListRV);
            caseListRV.SetLayoutManager(new LinearLayoutManager(this));
            mAdapter = new CaseListRecyclerAdapter(matters, newMessageCounts);
            // The clicked case's id goes to the chat as the "MatterId" extra, which ChatActivity
            // reads to load the case.
            mAdapter.ItemClick += (sender, matter) =>
            {
                Intent intent = new Intent(this, typeof(ChatActivity));
                intent.PutExtra("MatterId", matter.Id);
                StartActivity(intent);
            };
            caseListRV.SetAdapter(mAdapter);

            refreshLayout = FindViewById<SwipeRefreshLayout>(Resource.Id.caseRefreshLayout);
            // A pull runs the same stored-then-synced load as start-up, and loadCases stops the
            // spinner when it is done.
            refreshLayout.Refresh += (sender, e) => loadCases();

            FindViewById<TextView>(Resource.Id.profileBtn).Click += (sender, e) => StartActivity(typeof(ProfileActivity));
            FindViewById<TextView>(Resource.Id.settingsBtn).Click += (sender, e) => StartActivity(typeof(SettingsActivity));
            FindViewById<TextView>(Resource.Id.companyBtn).Click += (sender, e) => showCompanyDetails();

            // Push notifications need Play services and, from Android 8.0, their channel.
            if (GooglePlayServicesHelper.IsPlayServicesAvailable(this))
            {
                GooglePlayServicesHelper.CreateNotificationChannel(this, NotificationService);
            }

            loadUserProfile();
            loadCases();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Paired with the removals in OnPause; the recount below picks up changes made while
            // paused, when no handler was attached.
            DataSyncManager.Current.onMessageCountChanged += OnMessageCountChanged;
            ChatMessageManager.Current.onNewMessage += OnMessageCountChanged;
            refreshMessageCounts();
        }

        protected override void OnPause()
        {
            base.OnPause();
            DataSyncManager.Current.onMessageCountChanged -= OnMessageCountChanged;
            ChatMessageManager.Current.onNewMessage -= OnMessageCountChanged;
        }

        private void OnMessageCountChanged(object sender, EventArgs e)
        {
            // The recount notifies the adapter, which has to happen on the UI thread, so it is
            // posted there whatever thread raised the event.
            RunOnUiThread(() => refreshMessageCounts());
        }

        /// <summary>
        /// The chat and settings read the stored profile, so it is refreshed from the server here,
        /// once signed in.
        /// </summary>
        private async void loadUserProfile()
        {
            try
            {
                var response = await UserApiService.Current.GetMyDetailsAsync(AuthService.Current, CryptoService.Current, UserSettingsService.Current, DeviceInfoService.Current, "Failed to fetch user profile.");
                // A null response, or any exception, leaves the stored profile as it was.
                if (response != null)
                {
                    UserSettingsService.Current.Save(UserProfile.ConvertFromUserProfileDTO(response.UserProfile));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stored cases are shown at once, then the list is synced with the server and shown again.
        /// </summary>
        private async void loadCases()
        {
            try
            {
                // Both passes go through showCases, so stored cases appear first and are redrawn
                // after the sync; if the stored load throws, the sync is skipped and the error is
                // shown.
                showCases(await MatterManager.Current.LoadMatters());
                showCases(await MatterManager.Current.SyncRecentMattersAsync(100, "Failed to fetch cases from remote server."));
            }
            catch (Exception error)
            {
                errorHandler.showError(error, "Failed to load cases.");
            }
            // Runs after success and after a handled error alike, so the spinner stops either way.
            refreshLayout.Refreshing = false;
        }

        private void showCases(List<Matter> list)
        {
            // Refilled in place to keep the adapter's reference valid.
            matters.Clear();
            matters.AddRange(list);
            mAdapter.NotifyDataSetChanged();
            // The rows have changed, so their counts are looked up again.
            refreshMessageCounts();
        }

        private async void refreshMessageCounts()
        {
            // Iterates over a copy, since showCases can refill matters during an await here, and
            // changing a list under its enumerator throws.
            foreach (var matter in matters.ToArray())
            {
                // Each count is awaited in turn, and the rows are redrawn only once, after all of
                // them are in.
                newMessageCounts[matter.Id] = await ChatMessageManager.Current.GetNewMessageCountInMatterAsync(matter.Id);
            }
            mAdapter.NotifyDataSetChanged();
        }

        private async void showCompanyDetails()
        {
            try
            {
                // The details screen opens only after this fetch succeeds; a failure shows the
                // error instead.
                var company = await CompanyApiService.Current.GetCompanyDetailsAsync(AuthService.Current, UserSettingsService.Current, "Failed to fetch company details.");
                Intent intent = new Intent(this, typeof(CompanyDetailsActivity));
                intent.PutExtra("DBPointer", company.DBPointer);
                intent.PutExtra("Name", company.Name);
                intent.PutExtra("Contact", company.Contact);
                intent.PutExtra("Phone", company.Phone);
                intent.PutExtra("Email", company.Email);
                StartActivity(intent);
            }
            catch (Exception error)
            {
                errorHandler.showError(error, "Failed to fetch company details.");
            }
        }
    }
}
