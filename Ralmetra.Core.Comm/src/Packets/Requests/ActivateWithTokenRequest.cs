/*
 * Convenience constructors for an activation sent through the extended-auth command, setting
 * device code, token and optionally a service username.
 */
using System.Text;
using Ralmetra.Core.Comm.Enums;

namespace Ralmetra.Core.Comm.Packets.Requests
{
	public class ActivateWithTokenRequest : ExtAuthRequest
	{
		public ActivateWithTokenRequest (byte[] deviceCode, string token) : base (AuthCommand.Activate)
		{
			DeviceCode = deviceCode;
			Token = token;
		}
		
		public ActivateWithTokenRequest (string deviceCode, string token) : base (AuthCommand.Activate)
		{
			// String device codes are encoded as UTF-8, so this matches the byte overload given
			// the UTF-8 bytes of the same string.
			DeviceCode = Encoding.UTF8.GetBytes (deviceCode);
			Token = token;
		}
		
		public ActivateWithTokenRequest (byte[] deviceCode, string token, string username) : base(AuthCommand.Activate)
		{
			DeviceCode = deviceCode;
			Token = token;
			ServiceUsername = username;
		}
		
		public ActivateWithTokenRequest (string deviceCode, string token, string username) : base(AuthCommand.Activate)
		{
			DeviceCode = Encoding.UTF8.GetBytes (deviceCode);
			Token = token;
			ServiceUsername = username;
		}
	}
}
