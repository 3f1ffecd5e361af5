// The subscription service's client: a device recycle goes to the catalogue service for real;
// payments and the promo image belong to the billing service, which is not rebuilt: a card or
// PayPal payment answers false (nothing is paid) and a promo image request ends in OnError.
using System;
using System.Threading.Tasks;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Http.Unlimited;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management;
using Ralmetra.Core.Comm.Unlimited;
using Ralmetra.Reader.Sync.Catalogue;
using Config = Ralmetra.Reader.Db.Config;

namespace Ralmetra.Reader.Sync.UnlimitedMgmt
{
	/// <summary>
	/// Unlimited management calls of the catalogue service, run in the background; each outcome
	/// is reported through one of the events.
	/// </summary>
	public class UnlimitedSvcClient
	{
		private readonly string _host;
		private readonly int _port;

		public event Action<RecycleResponse> OnDeviceRecycled;
		public event Action<PromoImageResponse> OnGotPromoImage;
		/// <summary>A refusal (RecycleException) or any other failure.</summary>
		public event Action<Exception> OnError;
		/// <summary>The server answered with an error packet.</summary>
		public event Action<Exception> OnServerError;

		public UnlimitedSvcClient(string host, int port)
		{
			_host = host;
			_port = port;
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

		public void BeginGetPromoImage(IHardwareData hardwareData, int width, int height)
		{
			Task.Run(() => OnError?.Invoke(new NotSupportedException(string.Format("{0}:{1} refuses the promo image: the billing service is not available", _host, _port))));
		}

		public void BeginRecycleDevice()
		{
			Task.Run(() => RecycleDevice());
		}

		private void RecycleDevice()
		{
			try
			{
				if (!Config.Instance.IsActivated)
				{
					throw new RecycleException(RecycleRequestOutcome.DeviceNotFound, true);
				}

				var req = new RecycleDeviceReq(_host)
				{
					DeviceId = Config.Instance.DeviceId,
					UserName = Config.Instance.UserName,
					Password = Config.Instance.Password,
				};
				var resp = CatalogueConnectionFactory.Create(_host, _port).SendNew<RecycleResponse>(req, CatalogueConnection.UseSsl);
				if (resp.Status != RecycleRequestOutcome.OK)
				{
					throw new RecycleException(resp.Status);
				}

				OnDeviceRecycled?.Invoke(resp);
			}
			catch (ProtocolException e)
			{
				OnServerError?.Invoke(e);
			}
			catch (Exception e)
			{
				OnError?.Invoke(e);
			}
		}
	}
}
