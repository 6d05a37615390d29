/*
 * Four-digit keypad screen with flows chosen by the "Mode" intent extra. SETUP takes a passcode
 * twice, and on a match saves it, enables it and opens the case list. VALIDATE compares the entry
 * with the stored passcode and closes the screen on a match. The passcode string holds the digits
 * typed so far, and the four bullet views mirror its length. The theme picks the bullet drawables,
 * and the back key is ignored.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using SafeChat.Droid.Helpers;
using SafeChat.Droid.Services;

namespace SafeChat.Droid.Activities
{
    [Activity(Label = "Passcode Activity")]
    public class PasscodeActivity : Activity
    {
        /// <summary>
        /// Digits typed so far, 0 to 4 characters; bullet n is filled exactly when the length is at
        /// least n.
        /// </summary>
        string passcode = "";
        /// <summary>
        /// First entry saved during setup, compared against the second entry in RE_ENTER mode.
        /// </summary>
        string rePasscode = "";
        private LinearLayout bullat1;
        private LinearLayout bullat2;
        private LinearLayout bullat3;
        private LinearLayout bullat4;
        private TextView titleTV;

        /// <summary>
        /// Red drawables are the defaults and stay in use when the selected theme matches none of
        /// the colours below.
        /// </summary>
        int roundedBullatEmpty = Resource.Drawable.bullat_rounded_empty;
        int roundedBullatFill = Resource.Drawable.bullat_rounded;
        /// <summary>
        /// One of "SETUP", "RE_ENTER" or "VALIDATE"; it moves between SETUP and RE_ENTER as setup
        /// progresses.
        /// </summary>
        private string Mode;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_passcode);
            Mode = Intent.GetStringExtra("Mode");

            titleTV = FindViewById<TextView>(Resource.Id.titleTV);
            titleTV.SetTextColor(ThemeManager.Current.CurrentTheme.PrimaryColor);

            if (Mode.Equals("SETUP"))
            {
                titleTV.Text = "Setup Passcode";
                // With lastActiveTime at 0, BaseActivity.OnResume skips the lock check until some
                // BaseActivity pauses again.
                BaseActivity.lastActiveTime = 0;

            }
            else
            {
                titleTV.Text = "Enter Passcode";

            }

            if (ThemeManager.Current.SelectedTheme == (int)PrimaryThemeColor.Red)
            {
                roundedBullatEmpty = Resource.Drawable.bullat_rounded_empty;
                roundedBullatFill = Resource.Drawable.bullat_rounded;
            }
            else if (ThemeManager.Current.SelectedTheme == (int)PrimaryThemeColor.Blue)
            {
                roundedBullatEmpty = Resource.Drawable.bullat_rounded_empty_blue;
                roundedBullatFill = Resource.Drawable.bullat_rounded_blue;
            }
            else if (ThemeManager.Current.SelectedTheme == (int)PrimaryThemeColor.Cyan)
            {
                roundedBullatEmpty = Resource.Drawable.bullat_rounded_empty_cyan;
                roundedBullatFill = Resource.Drawable.bullat_rounded_cyan;
            }
            else if (ThemeManager.Current.SelectedTheme == (int)PrimaryThemeColor.Green)
            {
                roundedBullatEmpty = Resource.Drawable.bullat_rounded_empty_green;
                roundedBullatFill = Resource.Drawable.bullat_rounded_green;
            }
            else if (ThemeManager.Current.SelectedTheme == (int)PrimaryThemeColor.Yellow)
            {
                roundedBullatEmpty = Resource.Drawable.bullat_rounded_empty_yellow;
                roundedBullatFill = Resource.Drawable.bullat_rounded_yellow;
            }

            // All four bullets start empty to match the empty passcode.
            bullat1 = FindViewById<LinearLayout>(Resource.Id.buttat1);
            bullat1.SetBackgroundResource(roundedBullatEmpty);
            bullat2 = FindViewById<LinearLayout>(Resource.Id.buttat2);
            bullat2.SetBackgroundResource(roundedBullatEmpty);
            bullat3 = FindViewById<LinearLayout>(Resource.Id.buttat3);
            bullat3.SetBackgroundResource(roundedBullatEmpty);
            bullat4 = FindViewById<LinearLayout>(Resource.Id.buttat4);
            bullat4.SetBackgroundResource(roundedBullatEmpty);

            LinearLayout button1 = FindViewById<LinearLayout>(Resource.Id.button1);
            button1.SetBackgroundColor(ThemeManager.Current.CurrentTheme.PrimaryColor);
            // Each digit button appends its own digit through AddToPasscode.
            button1.Click += (e, m) =>
            {
                AddToPasscode("1");
            };

            LinearLayout button2 = FindViewById<LinearLayout>(Resource.Id.button2);
            button2.SetBackgroundColor(ThemeManager.Current.CurrentTheme.PrimaryColor);
            button2.Click += (object e, System.EventArgs m) =>
            {
                AddToPasscode("2");
            };

            LinearLayout button3 = FindViewById<LinearLayout>(Resource.Id.button3);
            button3.SetBackgroundColor(ThemeManager.Current.CurrentTheme.PrimaryColor);
            button3.Click += (e, m) =>
            {
                AddToPasscode("3");
            };

            LinearLayout button4 = FindViewById<LinearLayout>(Resource.Id.button4);
            button4.SetBackgroundColor(ThemeManager.Current.CurrentTheme.PrimaryColor);
            button4.Click += (e, m) =>
            {
                AddToPasscode("4");
            };

            LinearLayout button5 = FindViewById<LinearLayout>(Resource.Id.button5);
            button5.SetBackgroundColor(ThemeManager.Current.CurrentTheme.PrimaryColor);
            button5.Click += (e, m) =>
            {
                AddToPasscode("5");
            };

            LinearLayout button6 = FindViewById<LinearLayout>(Resource.Id.button6);
            button6.SetBackgroundColor(ThemeManager.Current.CurrentTheme.PrimaryColor);
            button6.Click += (e, m) =>
            {
                AddToPasscode("6");
            };

            LinearLayout button7 = FindViewById<LinearLayout>(Resource.Id.button7);
            button7.SetBackgroundColor(ThemeManager.Current.CurrentTheme.PrimaryColor);
            button7.Click += (e, m) =>
            {
                AddToPasscode("7");
            };

            LinearLayout button8 = FindViewById<LinearLayout>(Resource.Id.button8);
            button8.SetBackgroundColor(ThemeManager.Current.CurrentTheme.PrimaryColor);
            button8.Click += (e, m) =>
            {
                AddToPasscode("8");
            };

            LinearLayout button9 = FindViewById<LinearLayout>(Resource.Id.button9);
            button9.SetBackgroundColor(ThemeManager.Current.CurrentTheme.PrimaryColor);
            button9.Click += (e, m) =>
            {
                AddToPasscode("9");
            };

            LinearLayout button0 = FindViewById<LinearLayout>(Resource.Id.button0);
            button0.SetBackgroundColor(ThemeManager.Current.CurrentTheme.PrimaryColor);
            button0.Click += (e, m) =>
            {
                AddToPasscode("0");
            };

            LinearLayout buttonBack = FindViewById<LinearLayout>(Resource.Id.buttonBack);
            buttonBack.SetBackgroundColor(ThemeManager.Current.CurrentTheme.PrimaryColor);
            // The back key on the pad removes one digit.
            buttonBack.Click += (e, m) =>
            {
                DeleteLastDigit();
            };

            LinearLayout buttonInfo = FindViewById<LinearLayout>(Resource.Id.buttonInfo);
            buttonInfo.SetBackgroundColor(ThemeManager.Current.CurrentTheme.PrimaryColor);
        }

        private void AddToPasscode(string curChar)
        {
            // A fifth or later press is ignored; the press that reaches four digits triggers the
            // mode's action below.
            if (passcode.Length < 4)
            {
                passcode = passcode + curChar;
            }
            else
            {
                return;
            }

            // Fills the bullet matching the new length, e.g. "12" has length 2, so bullat2 fills.
            if (passcode.Length == 1)
            {
                bullat1.SetBackgroundResource(roundedBullatFill);
            }
            else if (passcode.Length == 2)
            {
                bullat2.SetBackgroundResource(roundedBullatFill);
            }
            else if (passcode.Length == 3)
            {
                bullat3.SetBackgroundResource(roundedBullatFill);
            }
            else if (passcode.Length == 4)
            {
                bullat4.SetBackgroundResource(roundedBullatFill);
                if (Mode.Equals("SETUP"))
                {
                    titleTV.Text = "Re-Enter Passcode";
                    // ClearPasscodeAsync returns at its first await, so the next lines run before
                    // any digit is removed. rePasscode therefore gets all four digits, and Mode is
                    // already RE_ENTER when clearing starts.
                    ClearPasscodeAsync();
                    Mode = "RE_ENTER";
                    rePasscode = passcode;
                }
                else if (Mode.Equals("RE_ENTER"))
                {
                    ReEnterCheckPasscode();
                }
                else if (Mode.Equals("VALIDATE"))
                {
                    ValidatePasscode();
                }
            }
        }

        private void ReEnterCheckPasscode()
        {
            // A match saves the passcode and enables it. A mismatch vibrates for 200 ms, clears
            // the entry and restarts setup from the first entry.
            if (passcode.Equals(rePasscode))
            {
                var userSettings = UserSettingsService.Current.UserSettings;
                userSettings.Passcode = passcode;
                userSettings.PassCodeEnabled = true;
                UserSettingsService.Current.Save(userSettings);

                // The sign-in and set-up screens below are done; back from the case list leaves the app.
                this.FinishAffinity();
                Intent intent = new Intent(this, typeof(CaseListActivity));
                this.StartActivity(intent);
            } 
            else
            {
                Vibrator vibrator = (Vibrator)this.GetSystemService(Context.VibratorService);
                vibrator.Vibrate(200);
                ClearPasscodeAsync();
                titleTV.Text = "Setup Passcode";
                Mode = "SETUP" ;
                rePasscode = "";
            }
        }

        private void ValidatePasscode()
        {
            var storedPasscode = UserSettingsService.Current.UserSettings.Passcode;
            // A match finishes this screen, returning to the activity that opened it; a mismatch
            // vibrates, clears and stays in VALIDATE for another try.
            if (passcode.Equals(storedPasscode))
            {
                Finish();
            }
            else
            {
                Vibrator vibrator = (Vibrator)this.GetSystemService(Context.VibratorService);
                vibrator.Vibrate(200);
                ClearPasscodeAsync();
            }
        }

        /// <summary>
        /// Removes one digit every 100 ms over four passes, about 400 ms in all. With fewer than
        /// four digits, the extra passes do nothing because DeleteLastDigit checks for an empty
        /// string.
        /// </summary>
        private async void ClearPasscodeAsync()
        {
            for (int i = 0; i < 4; i++)
            {
                await Task.Delay(100);
                DeleteLastDigit();   
            }
        }

        private void DeleteLastDigit()
        {
            // An empty passcode is left unchanged.
            if(passcode.Length > 0)
            {
                passcode = passcode.Substring(0, passcode.Length - 1);

                // Empties the bullet one past the new length, e.g. "123" becomes "12" with length
                // 2, so bullat3 empties.
                if (passcode.Length == 0)
                {
                    bullat1.SetBackgroundResource(roundedBullatEmpty);
                }
                else if (passcode.Length == 1)
                {
                    bullat2.SetBackgroundResource(roundedBullatEmpty);
                }
                else if (passcode.Length == 2)
                {
                    bullat3.SetBackgroundResource(roundedBullatEmpty);
                }
                else if (passcode.Length == 3)
                {
                    bullat4.SetBackgroundResource(roundedBullatEmpty);
                }
            }          
        }

        /// <summary>
        /// The empty override makes the system back key do nothing, so this screen closes only
        /// through Finish or FinishAffinity above.
        /// </summary>
        public override void OnBackPressed()
        {

        }
    }
}
