/*
 * Binds each case to a row showing its name, reference and new-message count, and raises ItemClick
 * with that case when a row is tapped. The list and the count dictionary belong to the activity,
 * and the adapter reads them on every bind, so each row shows whatever they hold when the adapter
 * is next notified.
 */
using System;
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SafeChat.DataAccess.Models;

namespace SafeChat.Droid.Helpers
{
    /// <summary>
    /// Case rows: name, reference and the count of new messages (hidden when none).
    /// </summary>
    public class CaseListRecyclerAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Held as references, not copies, so ItemCount and binding follow the owner's in-place
        /// changes.
        /// </summary>
        List<Matter> mMatters;
        Dictionary<string, int> mNewMessageCounts;

        public event EventHandler<Matter> ItemClick;

        public CaseListRecyclerAdapter(List<Matter> matters, Dictionary<string, int> newMessageCounts)
        {
            mMatters = matters;
            mNewMessageCounts = newMessageCounts;
        }

        public override int ItemCount
        {
            get { return mMatters.Count; }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.listitem_case, parent, false);
            // The views are looked up once per holder and reused on every bind.
            var caseView = new CaseView(view)
            {
                mNameTV = view.FindViewById<TextView>(Resource.Id.caseNameTV),
                mRefTV = view.FindViewById<TextView>(Resource.Id.caseRefTV),
                mCountTV = view.FindViewById<TextView>(Resource.Id.newMessageCountTV)
            };
            // Reads AdapterPosition at click time, since holders are reused for other rows.
            view.Click += (sender, e) => ItemClick?.Invoke(this, mMatters[caseView.AdapterPosition]);
            return caseView;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            CaseView caseView = holder as CaseView;
            Matter matter = mMatters[position];
            caseView.mNameTV.Text = matter.MatterName;
            caseView.mRefTV.Text = matter.MatterRef;

            int count;
            // A matter without an entry leaves count at 0, which hides its badge; a count of 3
            // shows "3".
            mNewMessageCounts.TryGetValue(matter.Id, out count);
            caseView.mCountTV.Text = count.ToString();
            caseView.mCountTV.Visibility = count > 0 ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Holds a row's three text views between binds.
        /// </summary>
        public class CaseView : RecyclerView.ViewHolder
        {
            public TextView mNameTV;
            public TextView mRefTV;
            public TextView mCountTV;

            public CaseView(View view) : base(view)
            {
            }
        }
    }
}
