/*
 * Builds an exception that carries a recycle outcome together with a user-facing message. The
 * message is looked up at construction through the IoC-resolved localizer, using the key
 * "err_recycle_" followed by the outcome name. If the lookup yields null or empty text, a
 * placeholder naming the key is stored and IsMessageLocalized stays false.
 */
using System;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management;

namespace Ralmetra.Reader.Sync.UnlimitedMgmt
{
	public class RecycleException : Exception
	{
		private const string LOC_KEY = "err_recycle_";

		public RecycleRequestOutcome Reason { get; private set; }
		public string LocalizedMessage { get; private set; }
		public bool IsMessageLocalized { get; private set; }
		/// <summary>
		/// This is true only when the constructor was passed determinedLocally; it defaults to
		/// false.
		/// </summary>
		public bool WasDeterminedLocally { get; private set; }

		internal RecycleException(RecycleRequestOutcome reason, bool determinedLocally = false) : base(reason.ToString())
		{
			Reason = reason;
			WasDeterminedLocally = determinedLocally;

			string locKey = LOC_KEY + reason.ToString();
			LocalizedMessage = IoCContainer.Instance.Resolve<ILocalize>().GetText(locKey);
			if (string.IsNullOrEmpty(LocalizedMessage))
			{
				LocalizedMessage = "missing resource: " + locKey;
			}
			else
			{
				IsMessageLocalized = true;
			}
		}
	}
}
