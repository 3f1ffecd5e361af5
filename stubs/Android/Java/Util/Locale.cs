// Stand-in for Mono.Android's Java.Util.Locale: the device locale is this machine's current culture.
using System.Globalization;

namespace Java.Util
{
	public sealed partial class Locale : Java.Lang.Object
	{
		public Locale(string language) : this(language, string.Empty) { }

		public Locale(string language, string country)
		{
			Language = language?.ToLowerInvariant() ?? string.Empty;
			Country = country?.ToUpperInvariant() ?? string.Empty;
		}

		public static Locale Default
		{
			get
			{
				var culture = CultureInfo.CurrentCulture;
				var parts = culture.Name.Split('-');
				return new Locale(culture.TwoLetterISOLanguageName == "iv" ? "en" : culture.TwoLetterISOLanguageName, parts.Length > 1 ? parts[parts.Length - 1] : string.Empty);
			}
		}

		public string Language { get; }
		public string Country { get; }
		public string DisplayLanguage => new CultureInfo(Language).DisplayName;

		public string ToLanguageTag() => Country.Length == 0 ? Language : Language + "-" + Country;

		public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;
	}
}
