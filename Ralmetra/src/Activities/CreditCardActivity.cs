/*
 * Submits a credit card subscription payment, with the package ids and card fields taken from
 * intent extras and the service call run on a background thread. A user whose unlimited state is
 * NEW_USER gets a trial start with the trial package id; any other user gets a recurring start.
 * Success is posted to the inherited _handler, which shows a confirmation dialog, while a failure
 * shows an error dialog. Both dialogs carry a message from that handler, and HandleMessage turns
 * their dismissal into an Ok or Canceled result and finishes the activity.
 */
using System;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;

using Ralmetra.Core.Comm.Unlimited;
using Ralmetra.Reader.Sync.Catalogue;
using Ralmetra.Reader.Sync.UnlimitedMgmt;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.I10n;
using Ralmetra.Fragments;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Utils.Diag;
using Android.Runtime;

namespace Ralmetra.Activities
{
    /// <summary>
    /// Handling these configuration changes itself keeps the activity from being recreated on
    /// rotation; a recreated activity does not start the payment again (see OnCreate).
    /// </summary>
    [Activity (ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize)]			
    public class CreditCardActivity : BaseActivity, Handler.ICallback
    {
        /// <summary>
        /// Intent extra keys the caller fills: the ids are read as long values, expiry month and
        /// year as int, and owner, number and CVV as strings.
        /// </summary>
        public const string PacketPeriodIdExtra = "packet_period_id";
        public const string PacketTrialIdExtra = "packet_trial_id";
        public const string CreditCardOwnerExtra = "credit_card_owner";
        public const string CreditCardCVVExtra = "credit_card_cvv";
        public const string CreditCardExpMonthExtra = "credit_card_exp_month";
        public const string CreditCardExpYearExtra = "credit_card_exp_year";
        public const string CreditCardNumberExtra = "credit_card_number";

        private const string ErrorDialogTag = "error_dialog";
        private const string SuccessDialogTag = "success_dialog";

        private const int ErrorDialogId = Resource.Id.error_dialog;
        private const int SuccessDialogId = Resource.Id.success_dialog;

        /// <summary>
        /// A missing id extra leaves -1 here, and a missing expiry extra gives -1 in the card data;
        /// the values are sent to the service as read.
        /// </summary>
        protected long _packetPeriodId;
        protected long _packetTrialId;
        protected CreditCardData _creditCardData;

        /// <summary>
        /// When true, the error dialog for a false service result is not shown.
        /// </summary>
        protected bool _isInstanceStateSaved;

        public CreditCardActivity()
        {
        }

        public CreditCardActivity(IntPtr ptr, JniHandleOwnership own) : base(ptr, own)
        {
        }

        #region Callbacks

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // When the base class leaves _initialized false, the extras are not read and no
            // payment is started.
            if (!_initialized)
                return;

            _packetPeriodId = Intent.GetLongExtra(PacketPeriodIdExtra, -1);
            _packetTrialId = Intent.GetLongExtra(PacketTrialIdExtra, -1);
            _creditCardData = new CreditCardData()
            {
                Code = Intent.GetStringExtra(CreditCardCVVExtra),
                ExpirationMonth = Intent.GetIntExtra(CreditCardExpMonthExtra, -1),
                ExpirationYear = Intent.GetIntExtra(CreditCardExpYearExtra, -1),
                Number = Intent.GetStringExtra(CreditCardNumberExtra),
                Owner = Intent.GetStringExtra(CreditCardOwnerExtra)
            };

            SetContentView (Resource.Layout.payment_credit_card_activity_layout);

            // A saved bundle means the activity is recreated: its first instance already started
            // the payment, so it is not started a second time.
            if (bundle == null)
                RunTransactionAsync ();
        }

        #endregion

        #region Methods

        private void RunTransactionAsync ()
        {
            // A plain thread keeps the network call off the UI thread; the outcome is handed back
            // through RunOnUiThread.
            new Thread (() => RunTransaction ()).Start ();
        }

        private void RunTransaction ()
        {
            try
            {
                // NEW_USER leads to StartCreditCardTrial with the period id, trial id and card;
                // any other state leads to StartCreditCardRecurring with the period id and card
                // only.
                bool needTrial = Config.Instance.GetCurrentUnlimitedState ().State == UnlimitedState.NEW_USER;
                UnlimitedSvcClient client = new UnlimitedSvcClient (CatalogueConsts.CatalogueHost, CatalogueConsts.CataloguePort);

                bool succeed = false;
                if (needTrial)
                    succeed = client.StartCreditCardTrial (_packetPeriodId, _packetTrialId, _creditCardData);
                else
                    succeed = client.StartCreditCardRecurring (_packetPeriodId, _creditCardData);

                RunOnUiThread (() => {
                    if (succeed)
                    {
                        // Success is posted as a message whose What is SuccessDialogId, so the
                        // confirmation dialog is created later, in HandleMessage.
                        _handler.SendMessage (_handler.ObtainMessage (SuccessDialogId));
                        return;
                    }

                    // Skipped once the instance state is saved, because showing a fragment dialog
                    // commits a transaction, which Android refuses after that point.
                    if(!_isInstanceStateSaved)
                    {
                        OkDialogFragment dialog = new OkDialogFragment (GetString (Resource.String.send_error), null, global::Android.Resource.Drawable.IcDialogAlert, global::Android.Resource.String.Ok);
                        dialog.SetCallback (_handler.ObtainMessage ());
                        dialog.Type = ErrorDialogId;
                        dialog.Show (SupportFragmentManager, ErrorDialogTag);
                    }
                });
            }
            catch (Exception e)
            {
                // Exceptions from the state lookup or the service call land here, and the dialog
                // text is derived from the exception by Locale.getExceptionMessage.
                Core.Utils.Diag.Log.Error("CreditCardActivity: {0} {1}", e.Message, e.StackTrace);

                RunOnUiThread (() => {
                    OkDialogFragment dialog = new OkDialogFragment (Reader.I10n.Locale.getExceptionMessage (e), null, global::Android.Resource.Drawable.IcDialogAlert, global::Android.Resource.String.Ok);
                    dialog.SetCallback (_handler.ObtainMessage ());
                    dialog.Type = ErrorDialogId;
                    dialog.Show (SupportFragmentManager, ErrorDialogTag);
                });
            }
        }

        #endregion

        #region IHandlerCallback

        public override bool HandleMessage (Message msg)
        {
            // This is the message posted by RunTransaction; the confirmation dialog gets its
            // callback message from the same handler.
            if (msg.What == SuccessDialogId)
            {
                OkDialogFragment dialog = new OkDialogFragment (GetString (Resource.String.card_added), GetString (Resource.String.card_activation_info), global::Android.Resource.Drawable.IcDialogInfo, global::Android.Resource.String.Ok);
                dialog.SetCallback (_handler.ObtainMessage ());
                dialog.Type = SuccessDialogId;
                dialog.Show (SupportFragmentManager, SuccessDialogTag);
                return true;
            }

            // An Arg1 equal to a dialog id marks the dismissal of the dialog whose Type was set to
            // that id: the success dialog yields Ok and the error dialog yields Canceled.
            if (msg.Arg1 == SuccessDialogId)
            {
                SetResult (Result.Ok);
                Finish ();
                return true;
            }

            if (msg.Arg1 == ErrorDialogId)
            {
                SetResult (Result.Canceled);
                Finish ();

                return true;
            }

            return base.HandleMessage (msg);
        }

        #endregion
    }
}
