/*
 * Supplies the Android side of country selection as a lazily created singleton. A country saved by
 * an earlier install is looked up in the app's private files directory, and the language code
 * comes from the device's default locale.
 */
using System;
using System.IO;
using Android.App;
using Java.Util;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Sync;
using Optional;
using Ralmetra.Mobile.I18n;

namespace Ralmetra.Droid.ChooseCountry
{
	public class DroidCountryService : CountryService
	{
		private static readonly Lazy<DroidCountryService> LazyInstance =
			new Lazy<DroidCountryService>(() => new DroidCountryService());

		public static ICountryService Instance => LazyInstance.Value;

		private static Option<Country> MigratedCountry()
		{
			try
			{
				// Finds the app's files directory by taking the parent folder of the path a
				// placeholder file name would have there. The file itself need not exist.
				var path = Path.GetDirectoryName(Application.Context.GetFileStreamPath(".temp").AbsolutePath);

				if (path != null)
				{
					return CountryFromLegacyDb(path);
				}

				Instance.LogReport(new InvalidOperationException("missing db path"),
					"MigratedCountry unable to read country from old app");
			}
			catch (Exception e)
			{
				Instance.LogReport(e, "MigratedCountry unable to read country from old app");
			}

			return Option.None<Country>();
		}

		private DroidCountryService()
		{
		}

		protected override Option<Country> GetExistingCountry() => MigratedCountry();

		protected override string IsoLanguageCode => Locale.Default.Language;
	}
}
