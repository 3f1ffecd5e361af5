/*
 * Shows a purchase confirmation dialog for one item that cannot be cancelled, and reports the
 * user's choice to the host activity through IBuyDialogClosed. OnCreateDialog inflates the layout
 * and fills the balance texts; when the fragment is recreated, it first restores the item and
 * account responses from the saved bundle. OnSaveInstanceState writes those same two responses
 * back as byte arrays. When loyalty points can be spent, the seek bar drives the balance-after
 * text, and the positive button sends its progress as the points to use. FireClosed sets a flag so
 * that OnDetach reports a decline only when neither button fired.
 */
using System;
using Android.App;
using Android.Content;
using Ralmetra.Core.Comm.Packets.Responses;
using Ralmetra.Reader;
using Android.Views;
using Android.Widget;
using Ralmetra.Reader.I10n;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Core.Comm.Packets;
using Ralmetra.Extensions;
using Android.OS;
using System.Text;
using System.IO;
using View = global::Android.Views.View;
using Locale = global::Ralmetra.Reader.I10n.Locale;

namespace Ralmetra.Activities
{
    public class BuyDialogFragment : global::Android.Support.V4.App.DialogFragment
    {
        public const string Tag = "buy_dialog";

        /// <summary>
        /// Bundle keys under which OnSaveInstanceState stores the serialized responses and
        /// OnCreateDialog reads them back.
        /// </summary>
        protected const string DetailedItemState = "detailed_item_state";
        protected const string AccountInfoState = "account_info_state";

        /// <summary>
        /// The two-argument constructor sets these on first show; after recreation through the
        /// empty constructor they stay null until OnCreateDialog restores them from the bundle.
        /// </summary>
        protected DetailedItemNewResponse _detailedItem;
        protected AccountInfoNewResponse _accountInfo;

        /// <summary>
        /// Last seek bar value applied to the balance text; it starts at 0, so a first progress
        /// event of 0 is skipped.
        /// </summary>
        protected int _lastPointsUsed;
        protected SeekBar discountSeekBar;
        protected TextView accountBalanceTextView;
        protected TextView accountBalanceAfterTransactionTextView;
        protected ViewGroup discountLayout;
        protected TextView ralmetraTerms;
        protected IBuyDialogClosed listener;

        /// <summary>
        /// Set by FireClosed and checked in OnDetach, so the listener is not told twice.
        /// </summary>
        protected bool _closedEventFired;

        public BuyDialogFragment() { }

        public BuyDialogFragment(DetailedItemNewResponse detailedItem, AccountInfoNewResponse accountInfo)            
        {
            _detailedItem = detailedItem;
            _accountInfo = accountInfo;
        }

        public override void OnDetach()
        {
            // Detaching without a button press is reported as a declined transaction with no
            // points.
            if (!_closedEventFired)
            {
                FireClosed(false);
            }
            base.OnDetach();
        }

        public override View OnCreateView(LayoutInflater p0, ViewGroup p1, global::Android.OS.Bundle p2)
        {
            // Outside touches and the back key are both disabled, so the dialog closes only
            // through its buttons or by being detached.
            Dialog.SetCanceledOnTouchOutside(false);
            Dialog.SetCancelable(false);            
            return base.OnCreateView(p0, p1, p2);
        }

        public override void OnAttach(Activity p0)
        {
            base.OnAttach(p0);
            // The host activity must implement IBuyDialogClosed; otherwise this cast throws
            // InvalidCastException during attach.
            listener = (IBuyDialogClosed)p0;
        }

		public override Dialog OnCreateDialog (Bundle savedInstanceState)
		{
			var builder = new AlertDialog.Builder (Activity);
			View view = Activity.LayoutInflater.Inflate (Resource.Layout.BuyAckDialogFragment, null);
			discountSeekBar = view.FindById<SeekBar> (Resource.Id.discount_seek_bar, ref discountSeekBar);	
			accountBalanceTextView = view.FindById<TextView> (Resource.Id.bayAck_balance_account_text_view, ref accountBalanceTextView);
			accountBalanceAfterTransactionTextView = view.FindById<TextView> (Resource.Id.baldance_after_transaction_text_view, ref accountBalanceAfterTransactionTextView);
			discountLayout = view.FindById<ViewGroup> (Resource.Id.discountApplyLayout, ref discountLayout);
			ralmetraTerms = view.FindById<TextView> (Resource.Id.ralmetra_terms_text_view, ref ralmetraTerms);
			ralmetraTerms.MovementMethod = global::Android.Text.Method.LinkMovementMethod.Instance;

			// A non-null bundle means the fragment was recreated. The responses are deserialized
			// with ResponseFactory from the byte arrays that OnSaveInstanceState wrote, and this
			// must happen before the code below reads _accountInfo.
			if (savedInstanceState != null) {
				using (MemoryStream itemStream = new MemoryStream(savedInstanceState.GetByteArray (DetailedItemState)))
				{
					using (BinaryReader itemReader = new BinaryReader (itemStream)) {
						_detailedItem = (DetailedItemNewResponse)ResponseFactory.ReadResponse (itemReader);
					}
				}

				using (MemoryStream accountStream = new MemoryStream(savedInstanceState.GetByteArray (AccountInfoState)))
				{
					using (BinaryReader accountReader = new BinaryReader (accountStream)) {
						_accountInfo = (AccountInfoNewResponse)ResponseFactory.ReadResponse (accountReader);
					}
				}
			}

            accountBalanceTextView.Text = Ralmetra.Reader.Utils.CatalogueStrings.getCurrentBalanceText(_accountInfo).Replace("<br/>", System.Environment.NewLine);
            // The initial text assumes MinimumPointsUsed points are spent, before the user moves
            // the seek bar.
            accountBalanceAfterTransactionTextView.Text = GetBalanceAfterTransactionString(_accountInfo.MinimumPointsUsed);

            // The seek bar is bounded and wired only when the account is in the loyalty program
            // with a positive spend limit; otherwise its progress never updates the text.
            if (_accountInfo.IsInLoyality && _accountInfo.PointsMaxUse > 0)
            {
                discountSeekBar.Max = _accountInfo.PointsMaxUse;
                discountSeekBar.ProgressChanged += discountSeekBar_ProgressChanged;                
            }

            // The discount controls appear only if the money after differs from the current money,
            // the account holds points, and it is in the loyalty program.
            discountLayout.Visibility = _accountInfo.MoneyAfter != _accountInfo.MoneyCurrent && _accountInfo.PointsCurrent > 0 && _accountInfo.IsInLoyality ?
                ViewStates.Visible:
                ViewStates.Gone;

            builder.SetCancelable(false);
            
            var title = Reader.Utils.CatalogueStrings.getBuyAckDialogTitle((long?) null, false, _detailedItem.Title);
            builder.SetTitle(title);
            builder.SetView(view);

            // Yes passes the seek bar's current progress as the points; No passes none, so Points
            // is null in the event arguments.
            builder.SetPositiveButton(Resource.String.button_yes, (s, e) => FireClosed(true, discountSeekBar.Progress));
            builder.SetNegativeButton(Resource.String.button_no, (s1, e1) => FireClosed(false));

            return builder.Create();
        }

        private void FireClosed(bool transactionAccepted, int? points = null)
        {
            // The listener is called before the flag is set, so if the listener throws, OnDetach
            // will still report a decline.
            listener.OnBuyDialogClosed(this, new BuyDialogClosedEventArgs(transactionAccepted, _detailedItem, points));
            _closedEventFired = true;
        }

        private void discountSeekBar_ProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            var progress = e.Progress;
            // Repeated events with the same value are ignored.
            if (progress == _lastPointsUsed)
                return;
            
            // Clamps to PointsMaxUse; for example, PointsMaxUse 50 with progress 60 gives 50.
            progress = Math.Min(_accountInfo.PointsMaxUse, progress);
            _lastPointsUsed = progress;
            // BalanceAfter is updated first because the same _accountInfo is then passed to
            // getFutureBalanceText when the text is rebuilt.
            _accountInfo.BalanceAfter = _accountInfo.FormatAccountMoneyAfter(progress);
            accountBalanceAfterTransactionTextView.Text = GetBalanceAfterTransactionString(progress);
        }

        private string GetBalanceAfterTransactionString(int pointsUsed)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Ralmetra.Reader.Utils.CatalogueStrings.getFutureBalanceText(_accountInfo).Replace("<br/>", System.Environment.NewLine));
            // Without loyalty membership only the balance text is shown.
            if (!_accountInfo.IsInLoyality)
            {
                return sb.ToString();
            }
            // Remaining points are current plus extra minus used; for example, 100 current, 20
            // extra and 30 used give 120 - 30 = 90, appended as " | 90 " followed by the
            // count-dependent word for points.
            int points = (_accountInfo.PointsCurrent + _accountInfo.TotalExtraPoints) - pointsUsed;
            sb.AppendFormat(" | {0} ", points);
            sb.Append(Locale.getInfectionText("point_count_", points));
            return sb.ToString();
        }

        public override void OnSaveInstanceState(global::Android.OS.Bundle outState)
        {
            // Each response is written into its own MemoryStream and stored under its own key;
            // OnCreateDialog reads them back the same way.
            using (MemoryStream itemStream = new MemoryStream())
            {
                using (BinaryWriter itemWriter = new BinaryWriter (itemStream)) {
                    _detailedItem.ToStream (itemWriter);
                    itemStream.Position = 0;
                    outState.PutByteArray (DetailedItemState, itemStream.ToArray ());
                }
            }

            using (MemoryStream accountStream = new MemoryStream())
            {
                using (BinaryWriter accountWriter = new BinaryWriter (accountStream)) {
                    _accountInfo.ToStream (accountWriter);
                    accountStream.Position = 0;
                    outState.PutByteArray (AccountInfoState, accountStream.ToArray ());
                }
            }

            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Item is the dialog's item, and Points is null when the purchase was declined.
        /// </summary>
        public class BuyDialogClosedEventArgs : EventArgs
        {
            public bool TransactionAccepted { get; private set; }
            public int? Points { get; private set; }
            public DetailedItemNewResponse Item { get; private set; }

            public BuyDialogClosedEventArgs(bool transactionAccepted, DetailedItemNewResponse item = null, int? points = null)
            {
                TransactionAccepted = transactionAccepted;
                Points = points;
                Item = item;
            }
        }

        /// <summary>
        /// Implemented by the host activity, which OnAttach casts to this interface.
        /// </summary>
        public interface IBuyDialogClosed
        {
            void OnBuyDialogClosed(object sender, BuyDialogClosedEventArgs e);
        }
    }
}
