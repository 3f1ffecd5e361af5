/*
 * Background tasks and fragment holders for a token-based login: one task asks
 * Activation.RequestToken for a redirect URL, and the other activates with a token passed as its
 * first string parameter. Each RunInBackground wraps the outcome in its result class. A
 * ProtocolException becomes a failed result whose text adds the check-connection string taken from
 * the listener, which must be an Activity. OnPostExecute calls the base first and then stores the
 * result in Result. The two fragment classes only add a Tag for finding them in the fragment
 * manager.
 */
using System;
using System.Text;
using Android.App;
using Android.Content.PM;
using Ralmetra.Reader.I10n;
using Android.Widget;
using Android.Webkit;
using Ralmetra.Reader;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Util;
using Ralmetra.Fragments;
using Android.Views;
using Ralmetra.Reader.Sync;
using Ralmetra.Extensions;
using Android.Net;
using View = Android.Views.View;
using Locale = global::Ralmetra.Reader.I10n.Locale;

namespace Ralmetra.Activities
{
    public class TalvoZoLoginUrlRequestAsyncTaskResult : Java.Lang.Object
    {
        public readonly bool Succeed;
        public readonly string Error;
        /// <summary>
        /// RedirectUrl is null when the response has no Result or the request threw.
        /// </summary>
        public readonly string RedirectUrl;

        public TalvoZoLoginUrlRequestAsyncTaskResult(bool succeed, string error, string redirectUrl)
        {
            Succeed = succeed;
            Error = error;
            RedirectUrl = redirectUrl;
        }
    }

    public class TalvoZoLoginUrlRequestAsyncTask : AsyncTaskFragment<Java.Lang.Void, Java.Lang.Void, TalvoZoLoginUrlRequestAsyncTaskResult, TalvoZoLoginUrlRequestAsyncTask>.BaseAsyncTask<Java.Lang.Void, Java.Lang.Void, TalvoZoLoginUrlRequestAsyncTaskResult>
    {
        /// <summary>
        /// Null until OnPostExecute has run.
        /// </summary>
        public TalvoZoLoginUrlRequestAsyncTaskResult Result { get; private set; }

        public TalvoZoLoginUrlRequestAsyncTask(IntPtr doNotUse, global::Android.Runtime.JniHandleOwnership transfer) : base(doNotUse, transfer) { }

        public TalvoZoLoginUrlRequestAsyncTask(AsyncTaskFragment<Java.Lang.Void, Java.Lang.Void, TalvoZoLoginUrlRequestAsyncTaskResult, TalvoZoLoginUrlRequestAsyncTask>.Listener<Java.Lang.Void, Java.Lang.Void, TalvoZoLoginUrlRequestAsyncTaskResult> listener) : base(listener) { }
        protected override TalvoZoLoginUrlRequestAsyncTaskResult RunInBackground(params Java.Lang.Void[] @params)
        {
            try
            {
                var result = Activation.RequestToken(Core.Comm.Domain.TalvozoDe);
                // Succeed is the inverse of IsError; ErrorMessage is passed on unchanged even on
                // success.
                return new TalvoZoLoginUrlRequestAsyncTaskResult(!result.IsError, result.ErrorMessage, result.Result != null ? result.Result.RedirectUrl : null);
            }
            catch (Core.Comm.Exceptions.ProtocolException ex)
            {
                // Listener is cast with as, so the listener must be an Activity for the error text
                // to be built.
                var error = string.Format("{0}\n{1}", Locale.getProtocolExceptionMessage(ex.Message), (Listener as Activity).Resources.GetString(Resource.String.checkConnection));
                return new TalvoZoLoginUrlRequestAsyncTaskResult(false, error, null);
            }
        }

        protected override void OnPostExecute(TalvoZoLoginUrlRequestAsyncTaskResult result)
        {
            base.OnPostExecute(result);
            Result = result;
        }
    }

    public class TalvoZoLoginUrlRequestAsyncTaskFragment : AsyncTaskFragment<Java.Lang.Void, Java.Lang.Void, TalvoZoLoginUrlRequestAsyncTaskResult, TalvoZoLoginUrlRequestAsyncTask>
    {
        public const string Tag = "TalvoZoLoginUrlRequestAsyncTaskFragment";
    }

    public class TalvoZoLoginAsyncTaskResult : Java.Lang.Object
    {
        public readonly bool Activated;
        public readonly string Error;
        public TalvoZoLoginAsyncTaskResult(bool activated, string error = null)
        {
            Activated = activated;
            Error = error;
        }
    }

    public class TalvoZoLoginAsyncTask : AsyncTaskFragment<Java.Lang.String, Java.Lang.Void, TalvoZoLoginAsyncTaskResult, TalvoZoLoginAsyncTask>.BaseAsyncTask<Java.Lang.String, Java.Lang.Void, TalvoZoLoginAsyncTaskResult>
    {
        public TalvoZoLoginAsyncTaskResult Result { get; private set; }

        public TalvoZoLoginAsyncTask(IntPtr doNotUse, global::Android.Runtime.JniHandleOwnership transfer) : base(doNotUse, transfer) { }

        public TalvoZoLoginAsyncTask(AsyncTaskFragment<Java.Lang.String, Java.Lang.Void, TalvoZoLoginAsyncTaskResult, TalvoZoLoginAsyncTask>.Listener<Java.Lang.String, Java.Lang.Void, TalvoZoLoginAsyncTaskResult> listener) : base(listener) { }

        protected override TalvoZoLoginAsyncTaskResult RunInBackground(params Java.Lang.String[] @params)
        {
            try
            {
                // At least one parameter is required; only the first is used as the token.
                var result = Activation.ActivateWithToken(@params[0].ToString(), Ralmetra.Core.Comm.Domain.TalvozoDe, null, null);
                // The response's Result is used directly as the Activated flag.
                return new TalvoZoLoginAsyncTaskResult(result.Result, result.ErrorMessage);
            }
            catch (Core.Comm.Exceptions.ProtocolException ex)
            {
                var error = string.Format("{0}\n{1}", Locale.getProtocolExceptionMessage(ex.Message), (Listener as Activity).Resources.GetString(Resource.String.checkConnection));
                return new TalvoZoLoginAsyncTaskResult(false, error);
            }
        }

        protected override void OnPostExecute(TalvoZoLoginAsyncTaskResult result)
        {
            base.OnPostExecute(result);
            Result = result;
        }
    }

    public class TalvoZoLoginAsyncTaskFragment : AsyncTaskFragment<Java.Lang.String, Java.Lang.Void, TalvoZoLoginAsyncTaskResult, TalvoZoLoginAsyncTask>
    {
        public const string Tag = "TalvoZoLoginFragment";
    }
}
