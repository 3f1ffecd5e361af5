/*
 * Holds extra registration options encoded as a query string; the defaults give
 * "ver=1&newsletter=False". ToString produces this text, and the string constructor parses it with
 * UrlUtils.ParseQuery, so the two round-trip.
 */
using System;
using System.Collections.Generic;
using System.Text;
namespace Ralmetra.Core.Comm.Packets.Requests
{
	public class RegistrationExtra
	{
		private const string NEWSLETTER = "newsletter";
		private const string VERSION = "ver";
		private const int VERSION_NUMBER = 1;
		public bool AcceptsNewsletter
		{
			get;
			set;
		}
		internal int Version
		{
			get;
			private set;
		}
		public RegistrationExtra()
		{
			this.Version = 1;
		}
		internal RegistrationExtra(string s) : this()
		{
			// Null or empty text keeps the defaults: version 1 and no newsletter.
			if (string.IsNullOrEmpty(s))
			{
				return;
			}
			IDictionary<string, string> dictionary = UrlUtils.ParseQuery(s);
			string text = dictionary.ContainsKey("ver") ? dictionary["ver"] : null;
			if (!string.IsNullOrEmpty(text))
			{
				// int.Parse throws on a non-numeric value, as bool.Parse does below. The "True"
				// and "False" that ToString writes parse back.
				this.Version = int.Parse(text);
			}
			text = (dictionary.ContainsKey("newsletter") ? dictionary["newsletter"] : null);
			if (!string.IsNullOrEmpty(text))
			{
				this.AcceptsNewsletter = bool.Parse(text);
			}
		}
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendFormat("{0}={1}", "ver", this.Version);
			stringBuilder.AppendFormat("&{0}={1}", "newsletter", this.AcceptsNewsletter);
			return stringBuilder.ToString();
		}
	}
}
