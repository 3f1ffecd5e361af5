/*
 * Maps text keys and exceptions to localized strings from one of two generated resource sets:
 * English by default, Polish when the locale is "pl". getExceptionMessage sorts an exception by
 * its type and message text into a network, timeout, save or protocol key. Every key is resolved
 * through getText, which falls back to Config.Instance.LanLocale when no locale is given.
 * getInfectionText chooses one of three numbered variants of a key from a count.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.I10n.Resources.en;
using Ralmetra.Reader.I10n.Resources.pl;

namespace Ralmetra.Reader.I10n
{
	public class Locale
	{
		private static readonly
			Dictionary<string, System.Resources.ResourceManager> managers =
			new Dictionary<string, System.Resources.ResourceManager>();

		public static System.Resources.ResourceManager Default
		{
			get { return AndroidEN.ResourceManager; }
		}

		public static String getExceptionMessage(Exception e)
		{
			if (e == null)
				return String.Empty;
			
			// Handle web exceptions gracefully
			if (e is WebException)
			{
				// The WebException checks match lower-cased message endings, so differences in
				// case do not matter.
				string msg = e.Message != null ? e.Message.ToLower() : String.Empty;
				if (msg.EndsWith("notfound."))
					return getText("err_network");
                if (msg.EndsWith("nameresolutionfailure"))
                    return getText("err_network");
                if (msg.EndsWith("(no route to host)"))
			        return getText("err_network");
                if (msg.EndsWith("the request timed out"))
                    return getText("protocol_connection_timeout");
			}

			if (e.Message == null)
				return String.Empty;

			if (e.Message.Equals("hash_failed"))
				return getText("err_save_failed");

            if (e.Message.ToLower().Contains("read failure"))
                return getText("protocol_connection_timeout");

            if (e.Message.StartsWith("Unknown response protocol version"))
                return getText("protocol_server_internal_error");

            if (e.Message.StartsWith("dns name"))
                return getText("err_network");

            if (e is SocketException && e.Message.ToLower() == "no such host is known")
                return getText("err_network");

            if (e.InnerException != null && e.InnerException is SocketException)
            {
                if (e.InnerException.Message.ToLower() == "operation timed out"
                    || e.InnerException.Message.ToLower() == "the request timed out"
                    || e.InnerException.Message.ToLower() == "connection timed out")
                {
                    return getText("protocol_connection_timeout");
                }
            }

            // For a non-empty message this yields the protocol_ text or the protocol_error text,
            // so e.Message itself is returned only when both lookups give null or the message is
            // empty.
            if (getProtocolExceptionMessage(e.Message.Replace(" ", "_")) != null)
                return getProtocolExceptionMessage(e.Message.Replace(" ", "_"));

			return e.Message;

		}

	    public static String getProtocolExceptionMessage(String msg)
		{
			if (String.IsNullOrEmpty(msg))
				return null;

			// Spaces become underscores, so "bad request" looks up "protocol_bad_request".
			String key = "protocol_" + msg.Replace(" ", "_");
			String val = getText(key);
			if (val == null)
				val = getText("protocol_error");

			return val;
		}

		/// <summary>
		/// Suffix 0 is for one, suffix 2 is for counts ending in 2, 3 or 4 outside 5–21, and suffix
		/// 1 is for the rest. For example, 22 gives key+"2", while 12 and 25 give key+"1".
		/// </summary>
		public static String getInfectionText(String key, int count)
		{
			if (count == 1)
				return getText(key + 0);
            if (count == 0 || (count >= 5 && count <= 21))
				return getText(key + 1);

			String sCount = count.ToString();
			if (!(sCount.EndsWith("2") || sCount.EndsWith("3") || sCount.EndsWith("4")))
				return getText(key + 1);
			else
				return getText(key + 2);
		}

		public static String getText(string ctx, string key, string isoLocale)
		{
			if (ctx == null)
			{
				System.Resources.ResourceManager dump = Default;
			}
			else
			{
				System.Resources.ResourceManager mgr = getResourceManager(ctx);
			}

			if (isoLocale == null)
				isoLocale = Config.Instance.LanLocale;

			var rm = Default;

		    // The match ignores case, so "PL" also selects Polish, and any other locale stays
		    // English. GetString returns null for a key that is not in the set.
		    switch (isoLocale.ToLower())
		    {
                case "pl":
                    rm = AndroidPL.ResourceManager;
		            break;
		    }
			
			return rm.GetString(key);
		}

		public static String GetText(string key)
		{
			return getText(key);
		}

		public static String getText(string key)
		{
			return getText(null, key, Config.Instance.LanLocale);
		}

		private static System.Resources.ResourceManager getResourceManager(string ctx)
		{
			System.Resources.ResourceManager mgr = managers.ContainsKey(ctx) ? managers[ctx] : null;
			if (mgr == null)
				mgr = Default;

			return mgr;
		}
	}
}
