using System;

namespace Ralmetra.Reader.Native
{
	/// <summary>
	/// A Wi-Fi state change: the state before and after it.
	/// </summary>
	public class WifiStatusEventArgs : EventArgs
	{
		public WifiState prev;
		public WifiState curr;
	}
}
