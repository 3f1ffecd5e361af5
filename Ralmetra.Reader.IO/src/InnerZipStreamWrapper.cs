/*
 * Wraps a stream for a single zip entry, passing null as the third base argument; DisposeZipFile
 * always reads false and ignores assignments.
 */
using System.IO;
using Ionic.Zip;
using System.Security.Cryptography;

namespace Ralmetra.Reader.IO
{
	public class InnerZipStreamWrapper : ZipStreamWrapper
	{

		internal InnerZipStreamWrapper (Stream inner, ZipEntry entry)
			: base (inner, entry, null)
		{
		}

		public override bool DisposeZipFile {
			get {
				return false;
			}
			set {
			}
		}

	}
}
