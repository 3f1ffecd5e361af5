using System;
using System.Collections.Generic;
using Ralmetra.Core.Comm.Http;

namespace Ralmetra.Reader.Native
{
	/// <summary>
	/// Lets only the reader's own browser ask the local server for pages: the browser is started
	/// with this run's key and value (CurrentAuth), and a request is allowed when it carries them
	/// as a query argument; responses carry them too. Disabled, every request is allowed.
	/// </summary>
	public class BrowserVerifier : IBrowserVerifier
	{
		public sealed class Auth
		{
			public readonly string key;
			public readonly string val;

			internal Auth(string key, string val)
			{
				this.key = key;
				this.val = val;
			}
		}

		public Auth CurrentAuth { get; } = new Auth("k" + Guid.NewGuid().ToString("N").Substring(0, 8), Guid.NewGuid().ToString("N"));

		public bool Enabled { get; set; } = true;

		public bool authenticate(Url reqUrl)
		{
			if (!Enabled)
			{
				return true;
			}

			string url = reqUrl?.ToString() ?? string.Empty;
			int query = url.IndexOf('?');
			if (query < 0)
			{
				return false;
			}

			foreach (string arg in url.Substring(query + 1).Split('&'))
			{
				if (arg == CurrentAuth.key + "=" + CurrentAuth.val)
				{
					return true;
				}
			}

			return false;
		}

		public void modifyResponse(Dictionary<string, string> arg)
		{
			if (Enabled)
			{
				arg[CurrentAuth.key] = CurrentAuth.val;
			}
		}
	}
}
