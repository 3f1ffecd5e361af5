/*
 * Builds an external-auth request with the RequestUnlimitedToken command. The device code is set
 * from raw bytes or from a UTF-8 encoded string, and a service username can be added.
 */
using System.Text;
namespace Ralmetra.Core.Comm.Packets.Requests
{
	public class UnlimitedStartTokenRequest : ExtAuthRequest
	{
		public UnlimitedStartTokenRequest(byte[] deviceCode) : base(ExtAuthRequest.AuthCommand.RequestUnlimitedToken)
		{
			base.DeviceCode = deviceCode;
		}
		public UnlimitedStartTokenRequest(byte[] deviceCode, string username) : base(ExtAuthRequest.AuthCommand.RequestUnlimitedToken)
		{
			base.DeviceCode = deviceCode;
			base.ServiceUsername = username;
		}
		/// <summary>
		/// Encoding.UTF8.GetBytes throws on a null string, so a null code fails here.
		/// </summary>
		public UnlimitedStartTokenRequest(string deviceCode) : base(ExtAuthRequest.AuthCommand.RequestUnlimitedToken)
		{
			base.DeviceCode = Encoding.UTF8.GetBytes(deviceCode);
		}
		public UnlimitedStartTokenRequest(string deviceCode, string username) : base(ExtAuthRequest.AuthCommand.RequestUnlimitedToken)
		{
			base.DeviceCode = Encoding.UTF8.GetBytes(deviceCode);
			base.ServiceUsername = username;
		}
	}
}
