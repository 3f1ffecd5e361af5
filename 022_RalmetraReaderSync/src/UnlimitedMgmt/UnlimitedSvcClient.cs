using System;
using System.Threading.Tasks;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Http.Unlimited;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management;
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
		/// <summary>A refusal (RecycleException) or any other failure.</summary>
		public event Action<Exception> OnError;
		/// <summary>The server answered with an error packet.</summary>
		public event Action<Exception> OnServerError;

		public UnlimitedSvcClient(string host, int port)
		{
			_host = host;
			_port = port;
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
