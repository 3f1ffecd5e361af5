/*
 * Logs the device in through an SMS token round trip. RunInBackground builds tokenData from the
 * application's phone number and the IMSI, registers the SMS receiver, and asks
 * Activation.RequestToken to send a token. It then blocks on tokenAcqEvent until OnTokenReceived
 * signals it, and passes the received token with the same tokenData to
 * Activation.ActivateWithToken. LoginStatus goes from NotStarted to WaitingForToken, possibly
 * TokenTimeout, then Finished, and every change except Finished is published as the enum's integer
 * value. Failures and cancellation during the request and activation steps come back as
 * PlayLoginAsyncTaskResult values, and the receiver is unregistered in finally.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Telephony;
using Ralmetra.Fragments;
using Ralmetra.Helpers;
using Ralmetra.Receivers;
using Ralmetra.Reader.I10n;
using Ralmetra.AsyncTasks.Results;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Reader.Sync;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Locale = global::Ralmetra.Reader.I10n.Locale;

namespace Ralmetra.AsyncTasks
{
    public class PlayLoginAsyncTask :
        BaseSmsTokenAsyncTask<Java.Lang.Void, Java.Lang.Integer, PlayLoginAsyncTaskResult, PlayLoginAsyncTask, Context, PlayLoginTokenSmsReceiver>,
        BaseTokenSmsReceiver.Listener
    {
        public enum TaskStatus
        {
            NotStarted = 0,
            WaitingForToken = 1,
            TokenTimeout = 2,
            Finished = 3
        }

        /// <summary>
        /// Length of the first waiting phase; after it the task only reports TokenTimeout and keeps
        /// waiting.
        /// </summary>
        private const int TokenTimeout = 30; //seconds

        public PlayLoginAsyncTaskResult Result { get; private set; }
        /// <summary>
        /// Written on the background thread while running and by OnPostExecute at the end.
        /// </summary>
        public TaskStatus LoginStatus { get; private set; }

        public PlayLoginAsyncTask(AsyncTaskFragment<Java.Lang.Void, Java.Lang.Integer, PlayLoginAsyncTaskResult, PlayLoginAsyncTask>.Listener<Java.Lang.Void, Java.Lang.Integer, PlayLoginAsyncTaskResult> listener, Context context)
            : base(listener, context)
        {
            LoginStatus = TaskStatus.NotStarted;
        }

        public override void OnTokenReceived(string token)
        {
            if (!string.IsNullOrEmpty(token))
            {
                // For example, " ab12c " becomes "AB12C"; null or empty tokens are passed on
                // unchanged.
                token = token.Trim().ToUpper();
            }

            base.OnTokenReceived(token);
        }

        protected override void OnPostExecute(PlayLoginAsyncTaskResult result)
        {
            base.OnPostExecute(result);
            // Set after the base call, so anything run inside base.OnPostExecute still sees the
            // earlier status.
            LoginStatus = TaskStatus.Finished;
        }

        protected override PlayLoginAsyncTaskResult RunInBackground(params Java.Lang.Void[] @params)
        {
            LoginStatus = TaskStatus.WaitingForToken;
            PublishProgress(new Java.Lang.Integer((int)LoginStatus));

            // Clears a token and signal left over from an earlier run, so a stale SMS cannot end
            // this wait.
            smsToken = string.Empty;
            tokenAcqEvent.Reset();

            var imsi = TelephonyHelper.GetImsi(context);
            if (imsi == null)
                imsi = string.Empty;

            // Throws if the context is not the RalmetraApplication; a missing number is sent as an
            // empty part.
            string phoneNumber = (context as RalmetraApplication).PhoneNumber;
            if (phoneNumber == null)
                phoneNumber = string.Empty;

            // The same string goes with both the token request and the activation; for example,
            // phone "123" and no IMSI give "123|".
            var tokenData = $"{phoneNumber}|{imsi}";
            // The receiver is registered before the token is requested, so an SMS that arrives
            // right after the server answers is not missed.
            InitSmsReceiver();

            try
            {
                // Requests a new token.
                var result = Activation.RequestToken(Domain.Play, tokenData, false, false);

                if (result.IsError)
                {
                    // Only protocol failures carry a code; other errors give a message with a null
                    // code.
                    int? errorCode = null;

                    if (result.ProtocolException != null)
                    {
                        errorCode = result.ProtocolException.ErrorCode;
                    }

                    return new PlayLoginAsyncTaskResult(false, result.ErrorMessage, errorCode);
                }

                // Measured on the local clock, so a clock change during the wait shortens or
                // stretches the first phase.
                var requestTokenStart = DateTime.Now;

                // greedily waits for the token - first 30 seconds then polls in case of long response times
                while (!tokenAcqEvent.WaitOne(TimeSpan.FromSeconds(1)))
                {
                    if (IsCancelled)
                        return new PlayLoginAsyncTaskResult(false, null);

                    // For example, with a start at 10:00:00 the check after about 10:00:31 is the
                    // first to see more than 30 seconds and ends this phase.
                    if (DateTime.Now - requestTokenStart > TimeSpan.FromSeconds(TokenTimeout))
                    {
                        LoginStatus = TaskStatus.TokenTimeout;
                        PublishProgress(new Java.Lang.Integer((int)LoginStatus));
                        break;
                    }
                }

                // This phase has no deadline and ends only on a token or a cancellation; if the
                // event was already set, WaitOne returns true at once.
                while (!tokenAcqEvent.WaitOne(TimeSpan.FromSeconds(1)))
                {
                    if (IsCancelled)
                        return new PlayLoginAsyncTaskResult(false, null);
                }

                // smsToken holds whatever the receiver reported, which may be an empty string.
                var activateResult = Activation.ActivateWithToken(smsToken, Domain.Play, null, tokenData);
                if (activateResult.IsError)
                {
                    int? errorCode = null;

                    if (activateResult.ProtocolException != null)
                    {
                        errorCode = activateResult.ProtocolException.ErrorCode;
                    }

                    return new PlayLoginAsyncTaskResult(false, activateResult.ErrorMessage, errorCode);
                }

                return new PlayLoginAsyncTaskResult(true, null);
            }
            catch (ProtocolException pex)
            {
                // Joins the localized protocol message and the registration error text, one per
                // line, and keeps the protocol error code.
                return new PlayLoginAsyncTaskResult(
                    false,
                    $"{Locale.getProtocolExceptionMessage(pex.Message)}\n{context.Resources.GetString(Resource.String.registration_error)}",
                    pex.ErrorCode);
            }
            catch (Exception ex)
            {
                // Any other exception becomes a failed result with a localized message and no
                // error code.
                return new PlayLoginAsyncTaskResult(false, Locale.getExceptionMessage(ex));
            }
            finally
            {
                // Runs on every exit from the try block, including the early error and
                // cancellation returns.
                UnregisterSmsReceiver();
            }
        }
    }
}
