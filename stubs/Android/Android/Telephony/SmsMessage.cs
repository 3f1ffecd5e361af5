// Stand-in for Mono.Android's Android.Telephony.SmsMessage: a received text decoded from its PDU
// (GSM 03.40 SMS-DELIVER: the sender's address and the body in the GSM 7-bit alphabet, 8-bit or UCS-2).
using System.Text;

namespace Android.Telephony
{
	public partial class SmsMessage : Java.Lang.Object
	{
		const string Gsm7 = "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞ\u001bÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";

		SmsMessage(string address, string body)
		{
			DisplayOriginatingAddress = address;
			DisplayMessageBody = body;
		}

		public string DisplayOriginatingAddress { get; }

		public string DisplayMessageBody { get; }

		/// <summary>The message a PDU holds; null when the bytes are no SMS-DELIVER PDU.</summary>
		public static SmsMessage CreateFromPdu(byte[] pdu)
		{
			try
			{
				var i = pdu[0] + 1;
				int first = pdu[i++];
				int digits = pdu[i++];
				int addressType = pdu[i++];
				var addressBytes = (digits + 1) / 2;
				string address;
				if ((addressType & 0x70) == 0x50)
					address = Septets(pdu, i, digits * 4 / 7, 0);
				else
				{
					var sb = new StringBuilder(addressType == 0x91 ? "+" : "");
					for (var k = 0; k < digits; k++)
						sb.Append((char)('0' + ((pdu[i + k / 2] >> (k % 2 * 4)) & 0x0F)));
					address = sb.ToString();
				}
				i += addressBytes + 1;
				int dcs = pdu[i++];
				i += 7;
				int length = pdu[i++];
				int header = (first & 0x40) != 0 ? pdu[i] + 1 : 0;
				string body;
				if ((dcs & 0x0C) == 0x08)
					body = Encoding.BigEndianUnicode.GetString(pdu, i + header, length - header);
				else if ((dcs & 0x0C) == 0x04)
					body = Encoding.Latin1.GetString(pdu, i + header, length - header);
				else
					body = Septets(pdu, i, length, (header * 8 + 6) / 7);
				return new SmsMessage(address, body);
			}
			catch (System.IndexOutOfRangeException)
			{
				return null;
			}
			catch (System.ArgumentException)
			{
				return null;
			}
		}

		static string Septets(byte[] pdu, int start, int count, int skip)
		{
			var sb = new StringBuilder();
			for (var n = skip; n < count; n++)
			{
				var bit = n * 7;
				var value = pdu[start + bit / 8] >> (bit % 8);
				if (bit % 8 > 1)
					value |= pdu[start + bit / 8 + 1] << (8 - bit % 8);
				sb.Append(Gsm7[value & 0x7F]);
			}
			return sb.ToString();
		}
	}
}
