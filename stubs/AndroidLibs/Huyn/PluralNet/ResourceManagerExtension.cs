// Stand-in for Huyn.PluralNet's ResourceManager extension: picks the plural form of a text for a count by
// the current UI culture's plural rules, from the resource keys "<key>_One", "_Few", "_Many", "_Other".
using System;
using System.Globalization;
using System.Resources;

namespace Huyn.PluralNet
{
	public static class ResourceManagerExtension
	{
		public static string GetPlural(this ResourceManager resourceManager, string key, decimal number)
		{
			var culture = CultureInfo.CurrentUICulture;
			var form = resourceManager.GetString(key + "_" + PluralCategory(culture.TwoLetterISOLanguageName, number), culture);
			return form ?? resourceManager.GetString(key + "_Other", culture) ?? resourceManager.GetString(key, culture);
		}

		static string PluralCategory(string language, decimal number)
		{
			var isInteger = decimal.Truncate(number) == number;
			var n = (long)decimal.Truncate(Math.Abs(number));
			switch (language)
			{
				case "pl":
					if (!isInteger) return "Other";
					if (n == 1) return "One";
					return n % 10 >= 2 && n % 10 <= 4 && (n % 100 < 12 || n % 100 > 14) ? "Few" : "Many";
				case "ru":
				case "uk":
					if (!isInteger) return "Other";
					if (n % 10 == 1 && n % 100 != 11) return "One";
					return n % 10 >= 2 && n % 10 <= 4 && (n % 100 < 12 || n % 100 > 14) ? "Few" : "Many";
				case "fr":
					return n < 2 ? "One" : "Other";
				default:
					return isInteger && n == 1 ? "One" : "Other";
			}
		}
	}
}
