namespace Ralmetra.Core.Comm.Packets.Requests
{
	/// <summary>
	/// Releases the device from the account named by user name and password at the given
	/// service; the server answers with a login response.
	/// </summary>
	public class DeactivateRequest : ExtAuthRequest
	{
		public DeactivateRequest(string username, string password, byte[] deviceCode, Domain externalServiceName)
			: base(AuthCommand.Deactivate)
		{
			ServiceUsername = username;
			Password = password;
			DeviceCode = deviceCode;
			ServiceName = externalServiceName;
		}
	}
}
