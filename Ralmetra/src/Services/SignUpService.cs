/*
 * Runs login and sign-up requests on the IntentService worker thread, which handles one intent at
 * a time, by calling Activation. It then sends an ordered broadcast whose action matches the
 * request's action and carries a success flag and any error text. Static flags mark the work in
 * progress. Each is set before the call and cleared after the broadcast, and callers can read them
 * through IsActive and the related properties.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Util;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Sync;
using Android.App;

namespace Ralmetra.Services
{
	[Service]
	public class SignUpService : IntentService
	{
		public const string SignUpAction = "sign_up";
		public const string LoginAction = "login_with_ralmetra";
		public const string LoginWithPlayAction = "login_with_play";

		public const string LoginExtra = "login";
		public const string EmailExtra = "email";
		public const string PasswordExtra = "password";
		public const string NewsletterExtra = "newsletter";
		public const string BookMoleExtra = "book_mole";
		public const string SucceeedExtra = "succeed";
		public const string ErrorExtra = "error";

		public const string ErrorCodeExtra = "error_code";

		static bool _isSigningUp;
		static bool _isLoggingIn;
		static bool _isLoggingInWithPlay;

		public static bool IsActive
		{
			get
			{
				return IsSigningUp || IsLoggingInWithRalmetra || IsLoggingInWithPlay;
			}
		}

		public static bool IsSigningUp
		{
			get
			{
				return _isSigningUp;
			}
		}

		public static bool IsLoggingInWithRalmetra
		{
			get
			{
				return _isLoggingIn;
			}
		}

		public static bool IsLoggingInWithPlay
		{
			get
			{
				return _isLoggingInWithPlay;
			}
		}

		public static void LoginWithRalmetra(Context context, string login, string password)
		{
			// A second login request is dropped while one is running.
			if (IsLoggingInWithRalmetra)
			{
				return;
			}

			Intent intent = new Intent(context, typeof(SignUpService));
			intent.SetAction(LoginAction);
			intent.PutExtra(LoginExtra, login);
			intent.PutExtra(PasswordExtra, password);

			// The service is started through the application context, so the request does not
			// depend on the calling component staying alive.
			context.ApplicationContext.StartService(intent);
		}

		public static void LoginWithPlay(Context context)
		{
			// Always throws; no Play login path exists in this service.
			throw new InvalidOperationException("cannot login with play from the service atm");
		}

		protected override void OnHandleIntent(Intent intent)
		{
			// Login and password are read for every action, because both branches use them.
			String login = intent.GetStringExtra(LoginExtra);
			String password = intent.GetStringExtra(PasswordExtra);

			string error = null;
			if (intent.Action == LoginAction)
			{
				_isLoggingIn = true;

				bool successfull = true;
				// When a login is already active, Activation is skipped and success is reported
				// with a null error.
				if (!Config.Instance.IsLoggedInRalmetra)
				{
					successfull = Activation.Activate(login, password, out error);
				}
				Intent broadCastIntent = new Intent(SignUpService.LoginAction);
				broadCastIntent.PutExtra(SucceeedExtra, successfull);
				broadCastIntent.PutExtra(ErrorExtra, error);
				this.ApplicationContext.SendOrderedBroadcast(broadCastIntent, null);
				_isLoggingIn = false;
			}
			else if (intent.Action == SignUpAction)
			{
				String email = intent.GetStringExtra(EmailExtra);
				// Both opt-in flags default to false when the intent omits them.
				bool bookMole = intent.GetBooleanExtra(BookMoleExtra, false);
				bool newsletter = intent.GetBooleanExtra(NewsletterExtra, false);

				_isSigningUp = true;
				bool successfull = Activation.Register(login, password, email, bookMole, newsletter, out error);

				Intent broadCastIntent = new Intent(SignUpService.SignUpAction);
				broadCastIntent.PutExtra(SucceeedExtra, successfull);
				broadCastIntent.PutExtra(ErrorExtra, error);
				this.ApplicationContext.SendOrderedBroadcast(broadCastIntent, null);
				_isSigningUp = false;
			}
		}
	}
}
