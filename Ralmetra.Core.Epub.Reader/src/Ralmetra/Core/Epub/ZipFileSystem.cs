/*
 * Adapts an Ionic.Zip archive to IAbstractFileSystem, serving each call by looking up an entry by
 * its path. The instance owns the archive, and disposing it disposes the archive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;

namespace Ralmetra.Core.Epub {
	public class ZipFileSystem : IAbstractFileSystem, IDisposable {
		public ZipFile Zip {
			get;
			private set;
		}

		public ZipFileSystem(ZipFile zipZip) {
			Zip = zipZip;
		}

		public ZipEntry this[ string path ] {
			get {
				return Zip[ path ];
			}
		}

		#region IAbstractFileSystem Members

		public long GetFileSize( string zipPath ) {
			return Zip[zipPath].UncompressedSize;
		}

		/// <summary>
		/// A missing entry yields null instead of content.
		/// </summary>
		public byte[] GetFileContent( string path ) {
			ZipEntry entry = Zip[ path ];
			if (entry == null) {
				return null;
			}

			return entry.ExtractBytes();
		}

		public IEnumerable<string> ListAll() {
			return Zip.EntryFileNames;
		}

		public bool TestPath( string path ) {
			return Zip.ContainsEntry( path );
		}
		public Stream OpenReader( string path ) {
			return Zip[ path ].OpenReader();
		}

		#endregion

        #region IDisposable implementation
        public void Dispose()
        {
			if (Zip != null)
            {
                Zip.Dispose();
                // Clearing the property makes any later Dispose call do nothing.
                Zip = null;
            }
        }
        #endregion
    }
}
