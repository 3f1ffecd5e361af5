/*
 * Builds an external-auth request with the RequestAuthToken command. The device code is set from
 * raw bytes or from a string encoded as UTF-8, and a service username can be added.
 */
using System.Text;
namespace Ralmetra.Core.Comm.Packets.Requests
{
	public class AuthTokenRequest : ExtAuthRequest
	{
		public AuthTokenRequest(byte[] deviceCode) : base(ExtAuthRequest.AuthCommand.RequestAuthToken)
		{
			base.DeviceCode = deviceCode;
		}
		public AuthTokenRequest(byte[] deviceCode, string username) : base(ExtAuthRequest.AuthCommand.RequestAuthToken)
		{
			base.DeviceCode = deviceCode;
			base.ServiceUsername = username;
		}
		/// <summary>
		/// The string overloads pass the code through Encoding.UTF8.GetBytes, which throws on a
		/// null string, so a null code fails here.
		/// </summary>
		public AuthTokenRequest(string deviceCode) : base(ExtAuthRequest.AuthCommand.RequestAuthToken)
		{
			base.DeviceCode = Encoding.UTF8.GetBytes(deviceCode);
		}
		public AuthTokenRequest(string deviceCode, string username) : base(ExtAuthRequest.AuthCommand.RequestAuthToken)
		{
			base.DeviceCode = Encoding.UTF8.GetBytes(deviceCode);
			base.ServiceUsername = username;
		}
	}
}
