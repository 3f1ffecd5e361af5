/*
 * Serialized automatically; the fields written and read come from the nested Props type.
 */
using System;
using Ralmetra.Core.Comm.Serialization;

namespace Ralmetra.Core.Comm.Packets.Requests
{
	public partial class ClientSettingsRequest : AutoSerializedPacket
	{
		protected override Type PropertyList
		{
			get { return typeof(ClientSettingsRequest.Props); }
		}
	}

}
