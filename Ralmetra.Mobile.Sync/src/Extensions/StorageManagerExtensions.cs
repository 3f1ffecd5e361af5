/*
 * Verifies a stored file against an expected hash by streaming it through one shared MD5 instance
 * and comparing bytes. Every failure, including I/O errors, is logged as a warning and reported as
 * false rather than thrown.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using Daltevan.DownloadManager;
using Ralmetra.Core.Utils.Client.Extensions;

namespace Ralmetra.Mobile.Sync.Extensions
{
    public static class StorageManagerExtensions
    {
        /// <summary>
        /// HashAlgorithm instances are not safe for concurrent use, hence the lock around
        /// ComputeHash.
        /// </summary>
        private static readonly HashAlgorithm Hash = MD5.Create();

        private const string Tag = nameof(StorageManagerExtensions);

        public static bool CheckFileHash(
            this IStorageManager storageManager,
            string filePath,
            byte[] expectedHash)
        {
            try
            {
                if (expectedHash == null)
                {
                    // A null expected hash means no check is required, so the file passes without
                    // being opened.
                    return true;
                }

                byte[] computedHash;
                using (var fsInput = storageManager.OpenFileRead(filePath))
                {
                    lock (Hash)
                    {
                        computedHash = Hash.ComputeHash(fsInput);
                    }
                }

                // Comparing lengths first keeps the indexing into expectedHash in range; for
                // example, a 20-byte expected hash against MD5's 16 bytes fails here.
                if (computedHash.Length != expectedHash.Length)
                {
                    Tag.LogWarning($"{nameof(CheckFileHash)} hash length does not match for {filePath}");
                    return false;
                }

                // The indexed Where compares byte i with expectedHash[i], and any mismatch fails
                // the check.
                if (computedHash
                    .Where((t, i) => t != expectedHash[i])
                    .Any())
                {
                    Tag.LogWarning($"{nameof(CheckFileHash)} hash check failed for {filePath}");
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                Tag.LogWarning($"{nameof(CheckFileHash)} failed to perform hash check for {filePath}", e);
                return false;
            }
        }
    }
}
