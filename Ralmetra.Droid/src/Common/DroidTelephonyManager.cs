/*
 * Answers carrier questions from the SIM's operator code. The code is read only while the SIM is
 * ready, and an empty value counts as absent. Every read goes through WithTelephonyManager, which
 * lets one caller at a time in under a lock and turns any exception into None. A shared operator
 * code is settled by also checking the SIM operator name, and GetNormalizedSimOperator maps that
 * shared code to the official one when the name matches.
 */
using System;
using Android.App;
using Android.Telephony;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Exceptions;
using Ralmetra.Mobile.Common;
using Optional;

namespace Ralmetra.Droid.Common
{
	public class DroidTelephonyManager : ITelephonyManager
	{
		private static readonly Lazy<ITelephonyManager> LazyInstance = new Lazy<ITelephonyManager>(() => new DroidTelephonyManager());

		public static ITelephonyManager Instance => LazyInstance.Value;

		private readonly object _simAccessLock = new object();

		private DroidTelephonyManager()
		{
		}

		private Option<string> SimOperator
		{
			get
			{
				return WithTelephonyManager(manager =>
				{
					// A SimState other than Ready yields None, and a null or empty operator string
					// is filtered out as well.
					return manager
						.SimState
						.SomeWhen(ss => ss == SimState.Ready)
						.Map(_ => manager.SimOperator)
						.Filter(simOperator => !string.IsNullOrEmpty(simOperator));
				});
			}
		}
		
		private Option<string> SimOperatorName
		{
			get
			{
				return WithTelephonyManager(manager =>
				{
					return manager
						.SimState
						.SomeWhen(ss => ss == SimState.Ready)
						.Map(_ => manager.SimOperatorName)
						.Filter(simOperatorName => !string.IsNullOrEmpty(simOperatorName));
				});
			}
		}

		public bool IsPlay => 
			SimOperator
				.Map(so => so == "26006")
				.ValueOr(false);

		public bool IsTalvoZo => 
			SimOperator
				.Map(so =>
				{
					switch (so)
					{
						// offial
						case "26002":
							return true;
						// shared
						case "26034":
							// A missing name becomes an empty string, which never equals the
							// expected name, so the shared code then counts as false.
							var operatorName = SimOperatorName.ValueOr(string.Empty);
							// The shared code is reported every time IsTalvoZo is evaluated,
							// including via GetNormalizedSimOperator.
							this.LogReport(new SharedSimOperator($"SimOperatorName for MNC {so}: {operatorName}"),
								"Shared sim operator detected");

							return operatorName == "t-mobile.pl";
						default:
							return false;
					}
				})
				.ValueOr(false);

		/// <summary>
		/// For shared codes (26034) tries to return T-Mobile code (26002)
		/// </summary>
		public Option<string> GetNormalizedSimOperator() => SimOperator
			.Map(o => o == "26034" && IsTalvoZo ? "26002" : o);

		/// <summary>
		/// Any exception becomes None, so IsPlay and IsTalvoZo fall back to false instead of
		/// throwing.
		/// </summary>
		private Option<T> WithTelephonyManager<T>(Func<TelephonyManager, Option<T>> action)
		{
			try
			{
				// Concurrent callers wait here, so only one action works with a telephony manager
				// at a time.
				lock (_simAccessLock)
				{
					using (var manager = (TelephonyManager) Application.Context.GetSystemService(Application.TelephonyService))
					{	
						return action(manager);
					}
				}
			}
			catch (Exception e)
			{
				this.LogDebug($"WithTelephonyManager exception: {e}");
				return Option.None<T>();
			}
		}
	}
}
