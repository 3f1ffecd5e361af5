/*
 * Obsolete request, a compile-time error wherever used, that asks for a core update. Its body is
 * three 64-bit values in fixed order: requested core version, client core version and device id.
 * That gives Length 24, and the reading constructor and ToStream must keep the same order.
 */
using System;
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Requests
{
    [Obsolete("not supported any more", error: true)]
	public sealed class CoreGetUpdateRequest : Packet
	{
		long reqCoreVer;
		long clientCoreVer;
		long deviceId;

		public long RequestedCoreVersion
		{
			get {
				return reqCoreVer;
			} 
			set {
				reqCoreVer = value;
			}
		}

		public long ClientCoreVersion
		{
			get {
				return clientCoreVer;
			} 
			set {
				clientCoreVer = value;
			}
		}

		public long DeviceId
		{
			get {
				return deviceId;
			} 
			set {
				deviceId = value;
			}
		}

		public CoreGetUpdateRequest()
		{
			Length = 24;
			Type = (short)Enums.Commands.GET_CORE_UPD;
		}

		internal CoreGetUpdateRequest(BinaryReader reader)
		{
			reqCoreVer = reader.ReadInt64();
			clientCoreVer = reader.ReadInt64();
			deviceId = reader.ReadInt64();
		}

		public override void ToStream(BinaryWriter writer)
		{
			base.ToStream(writer);
			writer.Write(reqCoreVer);
			writer.Write(clientCoreVer);
			writer.Write(deviceId);
			writer.Flush();
		}
	}
}
