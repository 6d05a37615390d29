/*
 * Lets the user pick one of five colour themes before passcode setup. OnCreate colours five
 * buttons with the primary colours of ThemeManager.Current.Themes[0] to [4], so that list needs at
 * least five entries, and it fills a RecyclerView with two sample messages so the choice can be
 * seen on a chat list. Tapping a button previews that theme; Select stores the previewed index in
 * ThemeManager.Current.SelectedTheme and starts PasscodeActivity in SETUP mode.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Support.V7.Widget;
using Android.Support.V7.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SafeChat.Droid.Helpers;
using System.Collections.Generic;
using SafeChat.DataAccess.Models;
using Android.Graphics;
using FFImageLoading;

namespace SafeChat.Droid.Activities
{
    [Activity(Label = "ThemeActivity")]
    public class ThemeActivity : AppCompatActivity
    {
        RelativeLayout themeActionBarRL;
        /// <summary>
        /// Index of the most recently previewed theme. OnCreate previews 0, so pressing Select
        /// without tapping any button chooses the first theme.
        /// </summary>
        int selectedTheme;


        private RecyclerView mRecyclerView;
        private RecyclerView.LayoutManager mLayoutManager;
        private RecyclerView.Adapter mAdapter;


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.SetContentView(Resource.Layout.themeLayout);

            themeActionBarRL = FindViewById<RelativeLayout>(Resource.Id.themeActionBarRL);

            mRecyclerView = FindViewById<RecyclerView>(Resource.Id.displayRV);
            mLayoutManager = new LinearLayoutManager(this);
            mRecyclerView.SetLayoutManager(mLayoutManager);

            // Two fixed sample messages fill the list; none are loaded from storage.
            List<ChatMessage> displayChats = genDisplayChats();

            // The third argument matches the sender id of the second sample message and differs
            // from the first one's "yyyy".
            mAdapter = new MessageListRecyclerAdapter(displayChats, this, "xxxx", false);
            mRecyclerView.SetAdapter(mAdapter);

            Button theme1Btn = FindViewById<Button>(Resource.Id.theme1_btn);
            theme1Btn.SetBackgroundColor(ThemeManager.Current.Themes[0].PrimaryColor);
            theme1Btn.Click += (e, m) =>
            {
                previewTheme(0);
            };
            Button theme2Btn = FindViewById<Button>(Resource.Id.theme2_btn);
            theme2Btn.SetBackgroundColor(ThemeManager.Current.Themes[1].PrimaryColor);
            theme2Btn.Click += (e, m) =>
            {
                previewTheme(1);
            };
            Button theme3Btn = FindViewById<Button>(Resource.Id.theme3_btn);
            theme3Btn.SetBackgroundColor(ThemeManager.Current.Themes[2].PrimaryColor);
            theme3Btn.Click += (e, m) =>
            {
                previewTheme(2);
            };
            Button theme4Btn = FindViewById<Button>(Resource.Id.theme4_btn);
            theme4Btn.SetBackgroundColor(ThemeManager.Current.Themes[3].PrimaryColor);
            theme4Btn.Click += (e, m) =>
            {
                previewTheme(3);
            };
            Button theme5Btn = FindViewById<Button>(Resource.Id.theme5_btn);
            theme5Btn.SetBackgroundColor(ThemeManager.Current.Themes[4].PrimaryColor);
            theme5Btn.Click += (e, m) =>
            {
                previewTheme(4);
            };

            Button selectBtn = FindViewById<Button>(Resource.Id.selectBtn);
            selectBtn.Click += (e, m) =>
            {
                chooseTheme();
            };

            // The initial preview sets selectedTheme, the highlight and the action bar colour
            // before the user touches anything.
            previewTheme(0);
        }

        /// <summary>
        /// Every container is first reset to white, then the one matching item turns red, and the
        /// action bar takes that theme's primary colour. For example, previewTheme(2) leaves
        /// containers 1, 2, 4 and 5 white, turns theme3LL red, and colours the bar with
        /// Themes[2].PrimaryColor.
        /// </summary>
        private void previewTheme(int item)
        {
            selectedTheme = item;

            LinearLayout theme1LL = FindViewById<LinearLayout>(Resource.Id.theme1LL);
            LinearLayout theme2LL = FindViewById<LinearLayout>(Resource.Id.theme2LL);
            LinearLayout theme3LL = FindViewById<LinearLayout>(Resource.Id.theme3LL);
            LinearLayout theme4LL = FindViewById<LinearLayout>(Resource.Id.theme4LL);
            LinearLayout theme5LL = FindViewById<LinearLayout>(Resource.Id.theme5LL);

            theme1LL.SetBackgroundColor(Color.White);
            theme2LL.SetBackgroundColor(Color.White);
            theme3LL.SetBackgroundColor(Color.White);
            theme4LL.SetBackgroundColor(Color.White);
            theme5LL.SetBackgroundColor(Color.White);

            if (item == 0)
            {
                theme1LL.SetBackgroundColor(Color.Red);
            }
            else if (item == 1)
            {
                theme2LL.SetBackgroundColor(Color.Red);
            }
            else if (item == 2)
            {
                theme3LL.SetBackgroundColor(Color.Red);
            }
            else if (item == 3)
            {
                theme4LL.SetBackgroundColor(Color.Red);
            }
            else if (item == 4)
            {
                theme5LL.SetBackgroundColor(Color.Red);
            }

            themeActionBarRL.SetBackgroundColor(ThemeManager.Current.Themes[item].PrimaryColor);



        }

        private void chooseTheme()
        {


            // The choice is written to ThemeManager before the passcode screen starts; this
            // activity is not finished here, so it stays on the back stack.
            ThemeManager.Current.SelectedTheme = selectedTheme;

            Intent intent = new Intent(this, typeof(PasscodeActivity));
            intent.PutExtra("Mode", "SETUP");
            StartActivity(intent);
        }

        /// <summary>
        /// Both samples are stamped with the current time and come from different sender ids; only
        /// the second one has a DocumentName.
        /// </summary>
        private List<ChatMessage> genDisplayChats()
        {
            List<ChatMessage> chats = new List<ChatMessage>();
            ChatMessage cm1 = new ChatMessage();
            cm1.MessageSenderId = "yyyy";
            cm1.Text = "Choose a suitable theme for visual activity";
            cm1.DatePosted = DateTime.Now;
            chats.Add(cm1);

            ChatMessage cm2 = new ChatMessage();
            cm2.MessageSenderId = "xxxx";
            cm2.Text = "When you are done, press 'Select' button";
            cm2.DatePosted = DateTime.Now;
            cm2.DocumentName = "doc";
            chats.Add(cm2);

            return chats;
        }
    }
}
