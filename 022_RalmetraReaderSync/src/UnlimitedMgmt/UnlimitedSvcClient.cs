// Stand-in for the subscription (unlimited) management service's client: payment and device
// management are a billing service that is not rebuilt here. Every call is refused: a card or
// PayPal payment answers false (nothing is paid), a device recycle or a promo image request ends
// in the client's error events.
using System;
using System.Threading.Tasks;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management;
using Ralmetra.Core.Comm.Unlimited;

namespace Ralmetra.Reader.Sync.UnlimitedMgmt
{
	public class UnlimitedSvcClient
	{
		private readonly string _host;
		private readonly int _port;

		public event Action<RecycleResponse> OnDeviceRecycled;
		public event Action<PromoImageResponse> OnGotPromoImage;
		public event Action<Exception> OnError;
		public event Action<Exception> OnServerError;

		public UnlimitedSvcClient(string host, int port)
		{
			_host = host;
			_port = port;
		}

		private Exception Refusal(string call)
		{
			return new NotSupportedException(string.Format("{0}:{1} refuses {2}: the subscription service is not available", _host, _port, call));
		}

		public bool StartCreditCardTrial(long packetPeriodId, long packetTrialId, CreditCardData card)
		{
			return false;
		}

		public bool StartCreditCardRecurring(long packetPeriodId, CreditCardData card)
		{
			return false;
		}

		public bool StartPaypalTrial(IExternalRedirectHandler redirectHandler, long packetPeriodId, long packetTrialId)
		{
			return false;
		}

		public bool StartPaypalRecurring(IExternalRedirectHandler redirectHandler, long packetPeriodId)
		{
			return false;
		}

		/// <summary>
		/// Answers on the thread pool, as the service's reply would come: the server refuses.
		/// </summary>
		public void BeginRecycleDevice()
		{
			Task.Run(() => OnServerError?.Invoke(Refusal("recycle")));
		}

		public void BeginGetPromoImage(IHardwareData hardwareData, int width, int height)
		{
			Task.Run(() => OnError?.Invoke(Refusal("promo image")));
		}
	}
}
