/*
 * Shows one company's details on a read-only screen: OnCreate inflates the layout, reads the
 * DBPointer, Name, Contact, Phone and Email string extras from the starting intent, and copies
 * each one into its own text view.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace SafeChat.Droid.Activities
{
    [Activity(Label = "CompanyDetailsActivity")]
    public class CompanyDetailsActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.companyDetailsLayout);

            // An extra the caller did not put comes back null, and the text view it feeds is then
            // left without text.
            string dbPointer = Intent.GetStringExtra("DBPointer");
            string name = Intent.GetStringExtra("Name");
            string contactName = Intent.GetStringExtra("Contact");
            string phone = Intent.GetStringExtra("Phone");
            string email = Intent.GetStringExtra("Email");

            TextView nameTV = FindViewById<TextView>(Resource.Id.nameTextView);
            nameTV.Text = name;
            TextView dbpointerTV = FindViewById<TextView>(Resource.Id.dbpointerTextView);
            dbpointerTV.Text = dbPointer;
            TextView contactNameTV = FindViewById<TextView>(Resource.Id.contactNameTextView);
            contactNameTV.Text = contactName;
            TextView phoneTV = FindViewById<TextView>(Resource.Id.phoneTextView);
            phoneTV.Text = phone;
            TextView emailTV = FindViewById<TextView>(Resource.Id.emailTextView);
            emailTV.Text = email;
        }
    }
}
