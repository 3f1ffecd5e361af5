/*
 * Serialized automatically; the fields on the wire are taken from the nested Props type.
 */
using System;
using Ralmetra.Core.Comm.Serialization;

namespace Ralmetra.Core.Comm.Packets.Requests
{
	internal partial class ApplicationSettingRequest : AutoSerializedPacket
	{
		protected override Type PropertyList
		{
			get { return typeof(ApplicationSettingRequest.Props); }
		}
	}
}
