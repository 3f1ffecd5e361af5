/*
 * Obsolete request, a compile-time error wherever used, reporting the client's core and updater
 * versions and its device id. The body is three 64-bit values, read and written in the same fixed
 * order by the reading constructor and ToStream.
 */
using System;
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Requests
{
    [Obsolete("not supported any more", error: true)]
	public sealed class CoreUpdateRequest : Packet
	{
		long clientCoreVer;
		long clientUpdVer;
		long deviceId;

		public long ClientCoreVersion
		{
			get {
				return clientCoreVer;
			} 
			set {
				clientCoreVer = value;
			}
		}

		public long ClientUpdaterVersion
		{
			get {
				return clientUpdVer;
			} 
			set {
				clientUpdVer = value;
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

		public CoreUpdateRequest()
		{
			// Three Int64 fields of eight bytes each.
			Length = 24;
			Type = (short)Enums.Commands.CORE_UPD;
		}

		internal CoreUpdateRequest(BinaryReader reader)
		{
			clientCoreVer = reader.ReadInt64();
			clientUpdVer = reader.ReadInt64();
			deviceId = reader.ReadInt64();
		}

		public override void ToStream(BinaryWriter writer)
		{
			base.ToStream(writer);
			writer.Write(clientCoreVer);
			writer.Write(clientUpdVer);
			writer.Write(deviceId);
			writer.Flush();
		}
	}
}
