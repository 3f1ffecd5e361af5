/*
 * Computes the MD5 of a string's UTF-8 bytes and returns it in BitConverter.ToString form:
 * uppercase hex pairs joined by hyphens.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Ralmetra.Core.Epub.Reader.Container;

namespace Ralmetra.Activities.WP7Epub
{
	public class AndroidHashCalculator : IMD5HashCalculator
	{
		#region IMD5HashCalculator implementation

		public string GetHashString(string s)
		{
			return BitConverter.ToString(HashAlgorithm.Create("MD5").ComputeHash(Encoding.UTF8.GetBytes(s)));
		}

		#endregion
	}
}
