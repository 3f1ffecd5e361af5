/*
 * Declares the contract for localized text lookup, current-culture queries and locale-change
 * signalling, with overloads that differ in whether a default text and a found flag are passed.
 */
namespace Ralmetra.Mobile.Localization
{
	using System;
	using System.Globalization;
	using System.Reactive;

	public interface ILocalize
	{
		string ErrorHashFailed { get; }

		CultureInfo GetCurrentCultureInfo();

		void SetLocale();

		void NotifyLocaleChange();

		IObservable<Unit> ObserveLocaleChange();

		/// <summary>
		/// Callers that leave out the second argument pass true, because C# compiles the default
		/// value into each call site.
		/// </summary>
		string GetExceptionMessage(Exception e, bool sendReportWhenUnknown = true);

		string GetProtocolExceptionMessage(string msg);

		/// <summary>
		/// Return localized message.
		/// If message code not recognized returns msg
		/// </summary>
		/// <param name="found">True if found</param>
		string GetProtocolExceptionMessage(string msg, string defaultText, out bool found);

		string GetInfectionText(string key, int count);

		string GetText(string key);

		string GetText(string key, string defaultText);

		/// <summary>
		/// Only this overload of the three reports, through found, whether the key matched, so
		/// callers can tell it apart from the fallback.
		/// </summary>
		string GetText(string key, string defaultText, out bool found);

		bool IsPolishLanguage();

		bool IsGermanLanguage();

		bool IsEnglishLanguage();
	}

}
