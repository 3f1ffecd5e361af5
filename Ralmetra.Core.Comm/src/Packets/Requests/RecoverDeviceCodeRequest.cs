/*
 * Describes a request that sends a user, password, encrypted device id and device code through the
 * auto-serializing packet base. The Props enum, handed to the base through PropertyList, names
 * those properties. GetPropertyValue passes the device code to the base as a UTF-8 string rather
 * than as bytes.
 */
using System;
using System.IO;
namespace Ralmetra.Core.Comm.Packets.Requests
{
	public class RecoverDeviceCodeRequest : AutoSerializedPacket
	{
		public enum Props
		{
			User,
			Password,
			EncryptedDeviceId,
			DeviceCode
		}
		public byte[] User
		{
			get;
			set;
		}
		public byte[] Password
		{
			get;
			set;
		}
		public byte[] EncryptedDeviceId
		{
			get;
			set;
		}
		public byte[] DeviceCode
		{
			get;
			set;
		}
		public RecoverDeviceCodeRequest()
		{
			this.type = 16392;
		}
		public RecoverDeviceCodeRequest(BinaryReader r, bool readInput = false) : base(r, readInput)
		{
		}
		public RecoverDeviceCodeRequest(Packet basePacket, BinaryReader r) : base(basePacket, r)
		{
		}
		public RecoverDeviceCodeRequest(int ver) : base(ver)
		{
		}
		protected override object GetPropertyValue(System.Reflection.PropertyInfo p)
		{
			// A null device code stays null; otherwise its bytes are decoded as UTF-8.
			if (p.Name == "DeviceCode")
			{
				return (this.DeviceCode != null) ? System.Text.Encoding.UTF8.GetString(this.DeviceCode, 0, this.DeviceCode.Length) : null;
			}
			if (p.Name == "Username")
			{
				return System.Text.Encoding.UTF8.GetString(this.User, 0, this.User.Length);
			}
			return base.GetPropertyValue(p);
		}
		protected override Type PropertyList
		{
			get
			{
				return typeof(RecoverDeviceCodeRequest.Props);
			}
		}
	}
}
