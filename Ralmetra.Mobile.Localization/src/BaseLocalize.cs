using System;
using System.Globalization;
using System.Net;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Ralmetra.Mobile.Localization
{
	/// <summary>
	/// Base implementation of internationalization interface.
	/// </summary>
	public abstract class BaseLocalize : ILocalize
    {
	    /// <summary>
	    /// Replays only the latest change, so a late subscriber gets one notification at once if
	    /// any change was announced. Before the first notification, subscribers get nothing.
	    /// </summary>
	    private readonly ReplaySubject<Unit> _localeChangeSubject = new ReplaySubject<Unit>(1);

		private const string MessageNetwork = "no such host is known";
		private const string MessageNetwork2 = "nameresolutionfailure";
		private const string MessageNetwork3 = "(no route to host)";
		private const string MessageTimeout = "operation timed out";
		private const string MessageTimeout2 = "the request timed out";
		private const string MessageTimeout3 = "connection timed out";
		private const string MessageTimeout4 = "read failure";
		private const string MessageTimeout5 = "Unable to write data to the transport connection";
		private const string MessageFailedToConnect = "failed to connect";
		private const string MessageAlreadyBought = "item have been already bought";
		private const string MessageDNS = "dns name";
		private const string MessageResponseError = "Unknown response protocol version";
		private const string MessageTLSError = "The authentication or decryption has failed";
		private const string MessageServerInternalError = "server internal error";
		private const string LoginTakenError = "this login is already used by someone else";
		private const string EmailTakenError = "this email is already used by someone else";
        
		/// <summary>
		/// Gets current culture.
		/// </summary>
		public abstract CultureInfo GetCurrentCultureInfo ();

		/// <summary>
		/// Sets current culture.
		/// </summary>
		public abstract void SetLocale ();

		/// <summary>
		/// Gets the error defined in the resources when the hash is failed.
		/// </summary>
		public string ErrorHashFailed
		{
			get { return "hash_failed"; }
		}

		/// <summary>
		/// Gets the exception message in specific language.
		/// </summary>
		/// <returns>The exception message.</returns>
		/// <param name="e">Exception.</param>
		public string GetExceptionMessage(Exception e, bool sendReportWhenUnknown = true)
		{
			if (e == null)
			{
				return string.Empty;
			}

			if (e is WebException)
			{
				// Only WebException messages ending in the timeout phrase get the timeout text.
				// Every other WebException becomes the generic network error.
				if ((e.Message != null ? e.Message.ToLower() : string.Empty).EndsWith(MessageTimeout2))
				{
					return StringResources.protocol_connection_timeout;
				}
				
				return StringResources.err_network;
			}
			
			if (e is IndexOutOfRangeException && e.Source.Contains("Ralmetra.Core.Comm.Http"))
			{
				return StringResources.err_network;
			}
			if (e is NullReferenceException && e.Source.Contains("Ralmetra.Core.Comm.Http"))
			{
				return StringResources.err_network;
			}

			if (e.Message == null)
			{
				return string.Empty;
			}

			// Exact, case-sensitive match against the raw resource key.
			if (e.Message == ErrorHashFailed)
			{
				return StringResources.err_save_failed;
			}

			if (e.Message.ToLower().Contains(MessageTimeout4))
			{
				return StringResources.protocol_connection_timeout;
			}
			
			// This check and the ones below it use case-sensitive StartsWith on the original
			// message. Only the checks that call ToLower ignore case.
			if (e.Message.StartsWith(MessageResponseError))
			{
				return StringResources.protocol_server_internal_error;
			}

			if (e.Message.StartsWith(MessageDNS))
			{
				return StringResources.err_network;
			}
	
            // Matches on the simple type name only, so any exception type named SocketException
            // qualifies whatever its namespace. The message must equal the constant exactly after
            // lowering.
            if (e.GetType().Name == "SocketException" && (e.Message.ToLower() == MessageNetwork))
			{
                return StringResources.err_network;
			}

			if (e.InnerException != null && e.InnerException.GetType().Name == "SocketException")
			{
                if (e.InnerException.Message.ToLower() == MessageTimeout || e.InnerException.Message.ToLower() == MessageTimeout2 || e.InnerException.Message.ToLower() == MessageTimeout3)
				{
					return StringResources.protocol_connection_timeout;
				}
			}

            // A failed write on the inner socket is reported with the failed-to-connect text, not
            // a timeout text.
            if (e.InnerException != null && e.InnerException.GetType().Name == "SocketException" && e.InnerException.Message.StartsWith(MessageTimeout5, StringComparison.OrdinalIgnoreCase))
            {
                var result = GetProtocolExceptionMessage(MessageFailedToConnect);
                if (result != null)
                {
                    return result;
                }
            }

            if (e.Message.StartsWith(MessageServerInternalError))
			{
                var result = GetProtocolExceptionMessage(MessageServerInternalError);
				if (result != null)
				{
					return result;
				}
			}

            if (e.Message.StartsWith(MessageAlreadyBought))
			{
                var result = GetProtocolExceptionMessage(MessageAlreadyBought);
				if (result != null)
				{
					return result;
				}
			}

            if (e.Message.StartsWith(MessageFailedToConnect))
			{
                var result = GetProtocolExceptionMessage(MessageFailedToConnect);
				if (result != null)
				{
					return result;
				}
			}

            // TLS failures deliberately share the failed-to-connect text.
            if (e.Message.StartsWith(MessageTLSError))
			{
                var result = GetProtocolExceptionMessage(MessageFailedToConnect);
				if (result != null)
				{
					return result;
				}
			}

			if (e.Message.StartsWith(LoginTakenError))
			{
                var result = GetProtocolExceptionMessage(LoginTakenError);
				if (result != null)
				{
					return result;
				}
			}

			if (e.Message.StartsWith(EmailTakenError))
			{
                var result = GetProtocolExceptionMessage(EmailTakenError);
				if (result != null)
				{
					return result;
				}
			}

			// Last resort: spaces become underscores before the lookup. "bad token" becomes key
			// "protocol_bad_token", and a missing resource that echoes its key gives the generic
			// protocol_error text.
			var exceptionMessage = GetProtocolExceptionMessage(e.Message.Replace(" ", "_"));
			if (exceptionMessage != null)
			{
				return exceptionMessage;
			}

			// Reached only when the lookup gives null, for example when ResourceManager has no
			// entry for the key.
			return e.Message;
		}

		/// <summary>
		/// Gets the infection text in specific language.
		/// </summary>
		/// <returns>The infection text.</returns>
		/// <param name="key">Key.</param>
		/// <param name="count">Count.</param>
		public string GetInfectionText(string key, int count)
		{
			// Picks one of three resource keys by count. Count 1 uses key+"0". Counts 0 and 5..21
			// use key+"1". Any other count whose decimal text ends in 2, 3 or 4 (for example 3,
			// 24, 102) uses key+"2". The rest (for example 25, 100) use key+"1".
			if (count == 1)
				return GetText(key + "0");

			if (count == 0 || (count >= 5 && count <= 21))
				return GetText(key + "1");

			// This is the whole decimal string, not just the last digit. Only its final character
			// is tested, so -2 also ends in "2".
			var ones = count.ToString();
			if (!ones.EndsWith("2") && !ones.EndsWith("3") && !ones.EndsWith("4"))
				return GetText(key + "1");

			return GetText(key + "2");
		}

		/// <summary>
		/// Gets the protocol exception message in specific language.
		/// </summary>
		/// <returns>The protocol exception message.</returns>
		/// <param name="msg">Message.</param>
		public string GetProtocolExceptionMessage(string msg)
		{
			if (string.IsNullOrEmpty(msg))
			{
				return null;
			}

			if (msg.ToLower().StartsWith("there was no endpoint"))
			{
				return StringResources.err_network;
			}

			// Collapses messages with extra detail onto the bare key, so one resource covers every
			// variant.
			if (msg.StartsWith(MessageServerInternalError))
			{
				msg = MessageServerInternalError;
			}

            if (msg.ToLower().StartsWith(MessageFailedToConnect) || msg.StartsWith(MessageTLSError))
			{
				msg = MessageFailedToConnect;
			}

			if (msg.ToLower().StartsWith(MessageAlreadyBought))
			{
				msg = MessageAlreadyBought;
			}

			// Keys look like "protocol_failed_to_connect".
			var key = "protocol_" + msg.Replace(" ", "_");
		    var text = GetText(key);

		    // A lookup that returns its own key is treated as missing. A null lookup is not caught
		    // here and is returned as null.
		    if (key == text)
			{
                text = StringResources.protocol_error;
			}

		    return text;
		}

		/// <summary>
		/// Gets the protocol exception message in specific language.
		/// </summary>
		/// <returns>The protocol exception message.</returns>
		/// <param name="msg">Message.</param>
		/// <param name="defaultText">Default text.</param>
		/// <param name="found">Exception message is found or no.</param>
		public string GetProtocolExceptionMessage(string msg, string defaultText, out bool found)
		{
			found = false;

			if (string.IsNullOrEmpty(msg))
			{
				return null;
			}

			// The leading underscore is removed again in GetText(string), so the resource looked
			// up is "protocol_...". The key-echo test in the three-argument GetText still compares
			// against the underscored form.
			return GetText("_protocol_" + msg.Replace(" ", "_"), defaultText, out found);
		}

		/// <summary>
		/// Gets the text in specific language.
		/// </summary>
		/// <returns>The text.</returns>
		/// <param name="key">Key.</param>
		public string GetText(string key)
        {
            if (key == null)
            {
                return null;
            }

		    // TrimStart strips every leading underscore, not just one.
		    return StringResources.ResourceManager.GetString(key.TrimStart('_'), GetCurrentCultureInfo());
		}

		/// <summary>
		/// Gets the text in specific language.
		/// </summary>
		/// <returns>The text.</returns>
		/// <param name="key">Key.</param>
		/// <param name="defaultText">Default text.</param>
		/// <param name="found">Text is found or no.</param>
		public string GetText(string key, string defaultText, out bool found)
		{
			// found stays true when either the key or the default resolves to real text.
			found = true;
			var val = GetText(key);
			if (val == null || val == key)
			{
				val = GetText(defaultText);
			}

			// A default that resolves to itself, or nothing at all, counts as not found. The
			// caller then gets defaultText back unchanged.
			if (string.IsNullOrEmpty(val) || val == defaultText)
			{
				found = false;
				val = defaultText;
			}

			return val;
		}

		/// <summary>
		/// Notifies the locale change.
		/// </summary>
		public void NotifyLocaleChange()
		{
			_localeChangeSubject.OnNext(new Unit());
		}

		/// <summary>
		/// Observes the locale change.
		/// </summary>
		/// <returns>The locale change.</returns>
		public IObservable<Unit> ObserveLocaleChange()
		{
			return _localeChangeSubject;
		}

		/// <summary>
		/// Gets the text in specific language.
		/// </summary>
		/// <returns>The text.</returns>
		/// <param name="key">Key.</param>
		/// <param name="defaultText">Default text.</param>
		public string GetText(string key, string defaultText)
		{
			var val = GetText(key);
			// Same fallback as the overload with found, without reporting the outcome.
			if (val == null || val == key)
			{
				val = GetText(defaultText);
			}

			if (string.IsNullOrEmpty(val) || val == defaultText)
			{
				val = defaultText;
			}
			return val;
		}

		/// <summary>
		/// Check could polish language is set.
		/// </summary>
		/// <returns><c>true</c>, if polish language, <c>false</c> otherwise.</returns>
		public bool IsPolishLanguage()
        {
            return GetCurrentCultureInfo().TwoLetterISOLanguageName.ToLower() == "pl";
        }

        /// <summary>
        /// returns true if german language ins set
        /// </summary>
        /// <returns></returns>
        public bool IsGermanLanguage()
        {
            return GetCurrentCultureInfo().TwoLetterISOLanguageName.ToLower() == "de";
        }

	    /// <summary>
	    /// Check could english language is set.
	    /// </summary>
	    /// <returns><c>true</c>, if english language, <c>false</c> otherwise.</returns>
	    public bool IsEnglishLanguage()
	    {
	        return GetCurrentCultureInfo().TwoLetterISOLanguageName.ToLower() == "en";
	    }
    }
}
