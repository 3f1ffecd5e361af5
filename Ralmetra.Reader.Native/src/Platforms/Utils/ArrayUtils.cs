using System;

namespace Ralmetra.Reader.Native.Platforms.Utils
{
	/// <summary>
	/// Byte-wise differences between keys of equal length: DiffArrays(a, b) gives the difference
	/// that ApplyDiff turns b back into a.
	/// </summary>
	public static class ArrayUtils
	{
		public static byte[] DiffArrays(byte[] target, byte[] source)
		{
			if (target.Length != source.Length)
				throw new ArgumentException("arrays differ in length");
			var diff = new byte[target.Length];
			for (int i = 0; i < diff.Length; i++)
				diff[i] = (byte)(target[i] ^ source[i]);
			return diff;
		}

		public static byte[] ApplyDiff(byte[] source, byte[] diff)
		{
			return DiffArrays(diff, source);
		}
	}
}
