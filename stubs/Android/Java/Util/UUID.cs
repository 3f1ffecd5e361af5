// Stand-in for Mono.Android's Java.Util.UUID: 128 bits as two longs.
namespace Java.Util
{
	public sealed partial class UUID : Java.Lang.Object
	{
		public UUID(long mostSigBits, long leastSigBits)
		{
			MostSignificantBits = mostSigBits;
			LeastSignificantBits = leastSigBits;
		}

		public long MostSignificantBits { get; }
		public long LeastSignificantBits { get; }

		public static UUID RandomUUID()
		{
			var bytes = System.Guid.NewGuid().ToByteArray();
			return new UUID(System.BitConverter.ToInt64(bytes, 0), System.BitConverter.ToInt64(bytes, 8));
		}

		public override string ToString()
		{
			var hex = ((ulong)MostSignificantBits).ToString("x16") + ((ulong)LeastSignificantBits).ToString("x16");
			return $"{hex.Substring(0, 8)}-{hex.Substring(8, 4)}-{hex.Substring(12, 4)}-{hex.Substring(16, 4)}-{hex.Substring(20)}";
		}
	}
}
