/*
 * Runs a background task that waits for a token arriving by SMS. InitSmsReceiver builds a receiver
 * of the TSmsReceiver type by reflection, passing this task as its listener, and registers it for
 * incoming-SMS broadcasts at the highest priority. The receiver calls OnTokenReceived, which
 * stores the token and signals tokenAcqEvent so a worker thread blocked on the event can continue.
 * Subclasses call InitSmsReceiver before waiting and UnregisterSmsReceiver afterwards; smsToken
 * and the event are the state shared between the receiver callback and the worker.
 */
using System;
using System.Threading;
using Android.Content;
using Android.Text;
using Ralmetra.Fragments;
using Ralmetra.Reader.I10n;
using Ralmetra.Receivers;

namespace Ralmetra.AsyncTasks
{
    public abstract class BaseSmsTokenAsyncTask<TParams, TProgress, TResult, TAsyncTask, TContext, TSmsReceiver> :
        AsyncTaskFragment<TParams, TProgress, TResult, TAsyncTask>.BaseAsyncTask<TParams, TProgress, TResult>,
        BaseTokenSmsReceiver.Listener
        where TAsyncTask : AsyncTaskFragment<TParams, TProgress, TResult, TAsyncTask>.BaseAsyncTask<TParams, TProgress, TResult>
        where TContext : Context
        where TSmsReceiver : BaseTokenSmsReceiver
    {
        private const string SmsReceivedAction = "android.provider.Telephony.SMS_RECEIVED";

        protected class TokenTimeoutException : Exception { }
        protected TContext context;
        protected TSmsReceiver smsReceiver;
        protected string smsToken;
        /// <summary>
        /// Starts unsignalled and stays signalled after Set until Reset, so a token that arrives
        /// before the worker starts waiting is not lost.
        /// </summary>
        protected ManualResetEvent tokenAcqEvent = new ManualResetEvent(false);

        public BaseSmsTokenAsyncTask(IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        public BaseSmsTokenAsyncTask(AsyncTaskFragment<TParams, TProgress, TResult, TAsyncTask>.Listener<TParams, TProgress, TResult> listener, TContext context)
            : base(listener)
        {
            this.context = context;
        }

        protected void InitSmsReceiver()
        {
            if (smsReceiver == null)
                smsReceiver = (TSmsReceiver)(Activator.CreateInstance(typeof(TSmsReceiver), this));

            var intentFilter = new IntentFilter();
            intentFilter.AddAction(SmsReceivedAction);
            // The highest priority puts this receiver ahead of other ordered receivers for the
            // same action.
            intentFilter.Priority = int.MaxValue;
            context.RegisterReceiver(smsReceiver, intentFilter);
        }

        protected void UnregisterSmsReceiver()
        {
            if (smsReceiver != null)
            {
                context.UnregisterReceiver(smsReceiver);
                // Clearing the field makes a second call do nothing and lets a later
                // InitSmsReceiver create a fresh receiver.
                smsReceiver = null;
            }
        }

        public virtual void OnTokenReceived(string token)
        {
            // The token is stored before Set, so the woken thread reads the new value.
            smsToken = token;
            tokenAcqEvent.Set();
        }
    }
}
