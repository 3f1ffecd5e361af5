using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Ralmetra.Core.Utils.Diag;
using Mono.Security.Cryptography;
using Mono.Security.X509;
using System.Text;

namespace Ralmetra.Reader.Native.Platforms.Monodroid
{
	internal class DroidCertificateManager {
		private const string CERT_ISSUER = "CN=Ralmetra Root Authority";
		private const string CERT_SERIAL = "A6EE396A1A6D5B4AB82655800A4941BE";
		private const string CERT_HASH = "A33F7501BB1E59602C9A753F1E85452D84F9BF6B";


		public DroidCertificateManager () {
		}

		internal void setupRalmetraSslCertificate (Context ctx, Int32 fileId) {
			var storePath = getStorePath ();
			if (storePath == null) {
				return;
			}
			// The check runs first so the certificate is written once per store, not on every
			// start.
			if (!isAlreadyInstalled (storePath)) {
				installCertificate (storePath, ctx, fileId);
			}
		}

		private string getStorePath () {
			try {
				var storePath = System.Environment.GetFolderPath (System.Environment.SpecialFolder.ApplicationData);
				if (!Directory.Exists (storePath)) {
					Directory.CreateDirectory (storePath);
				}
				// Each level is created in turn so the nested .mono/certs/Trust path exists before
				// files are written into it.
				storePath = Path.Combine (storePath, ".mono");
				if (!Directory.Exists (storePath)) {
					Directory.CreateDirectory (storePath);
				}
				storePath = Path.Combine (storePath, "certs");
				if (!Directory.Exists (storePath)) {
					Directory.CreateDirectory (storePath);
				}
				storePath = Path.Combine (storePath, "Trust");
				if (!Directory.Exists (storePath)) {
					Directory.CreateDirectory (storePath);
				}
				return storePath;
			} catch (Exception ex) {
				Log.Warning (this, "unable to create cert store directory: {0}", ex);
			}
			// Null tells the caller to skip installation when the directory chain cannot be
			// created.
			return null;
		}

		private bool isAlreadyInstalled (string storePath) {
			var files = Directory.GetFiles (storePath, "*.cer");
			if (files == null || files.Length == 0) {
				return false;
			}
			foreach (var f in files) {
				var file = new FileInfo (f);
				if (file.Name.EndsWith (CERT_HASH + ".cer")) {
					return true;
				}
			}
			return false;
		}

		private void installCertificate (string storePath, Context ctx, Int32 fileId) {
			try {
				using (var file = new MemoryStream()) {
					using (var inputStream = ctx.Resources.OpenRawResource (fileId)) {
						byte[] buffer = new byte[1024]; 
						int bytesRead;
						while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) > 0) {
							// The raw resource is read in 1 KB chunks into memory so the whole
							// file is available before any check runs.
							file.Write (buffer, 0, bytesRead);
						}
					}
					var data = file.ToArray ();
					// DER-encoded certificates start with the ASN.1 SEQUENCE tag 0x30; anything
					// else is treated as PEM text and decoded first.
					if (data [0] != 0x30) {
						data = PEM ("CERTIFICATE", data);
						if (data == null) {
							return;
						}
					}
					// verify if we have the right file
					var cert = new X509Certificate (data); // raise exception is not good
					// Only a certificate whose SHA-1 hash matches CERT_HASH is written; a mismatch
					// throws and is logged below, leaving the store unchanged.
					if (CryptoConvert.ToHex (cert.Hash) != CERT_HASH) {
						throw new Exception ("certificate does not match ralmetra cert hash: " + CryptoConvert.ToHex (cert.Hash));
					}
					// The file name ends with the hash so isAlreadyInstalled can find it on later
					// runs and skip reinstalling.
					var outFileName = string.Format ("tbp-{0}.cer", CERT_HASH);
					using (var f = System.IO.File.Create (System.IO.Path.Combine (storePath, outFileName))) {
						// on sauvegarde les données
						f.Write (data, 0, data.Length);
					}
					Log.Verbose (this, "certificate installed");
				}
			} catch (Exception e) {
				Log.Error ("Exception while installing ssl certificate: {0}", e);
			}
		}

		private static byte[] PEM (string type, byte[] data) {
			// http://tools.ietf.org/html/rfc1421 - Section 4.3.2.4 (Step 4: Printable Encoding)
			// PEM output is composed of base64 chars and header (-----BEGIN <TYPE>-----)
			// and footer (-----END <TYPE>-----) with a beginning/ending newline style
			// RFC1421 (page 12) requires only using LF for conversions from/to
			// printable encoding.
			// However most PEM files found (from openssl) use CRLF (Windows) 
			// and sometimes can use CR (MacOS) for some reason.
			string pem = Encoding.ASCII.GetString (data);

			// find header
			string header = String.Format ("-----BEGIN {0}-----", type);
			// If the header is absent, IndexOf returns -1 and start points into the text, so
			// decoding then fails with an exception caught by the caller.
			int start = pem.IndexOf (header) + header.Length;

			// find footer (we can ignore EOL before the footer)
			string footer = String.Format ("-----END {0}-----", type);
			int end = pem.IndexOf (footer, start);

			// base64 decode
			return Convert.FromBase64String (pem.Substring (start, (end - start)));
		}
	}
}
