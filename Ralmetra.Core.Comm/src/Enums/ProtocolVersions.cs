using System.Net.Sockets;
using Ralmetra.Core.Comm.Packets;
using Ralmetra.Core.Comm.Packets.Responses;
using Ralmetra.Core.Comm.Events;
using System;

namespace Ralmetra.Core.Comm.Enums
{
	/// <summary>
	/// Maps protocol versions to features; each check compares enum order, so Versions members must
	/// stay ordered by version number.
	/// </summary>
	public static class ProtocolVersions
	{
        /// <summary>
		/// Latest version of protocol supported by client.
		/// </summary>
		public static Versions LatestVersion = Versions.VERSION_20_PERMANENT_TAKEDOWN;

        /// <summary>
        /// Version which is assumed when none of version-setting action has been performed by client.
        /// </summary>
        public static Versions FallbackVersion = Versions.VERSION_9_EXT_AUTH;

        /// <summary>
        /// Looks only at LatestVersion, not at the version actually negotiated, unlike the
        /// extension methods below.
        /// </summary>
        public static bool HandlesUnlimited
        {
            get
            {
                return LatestVersion >= Versions.VERSION_8_UNLIMITED_LOAD;
            }
        }

        /// <summary>
        /// Does this version handle synchrobook to be in a sentence of unlimited?
        /// </summary>
        public static bool HandlesSynchrobooks(this Versions ver)
        {
            return ver >= Versions.VERSION_12_UNLIMITED_SYNCHROBOOK;
        }

        /// <summary>
        /// Does this version handle content downloading directly from url in document info?
        /// </summary>
        public static bool HandlesContentUrls(this Versions ver)
        {
            return ver >= Versions.VERSION_13_URL_DOCS4LOAD;
        }

        /// <summary>
        /// Does this version handle book covers to be included in initial document list?
        /// </summary>
        public static bool HandlesCoversInDocumentList(this Versions ver)
        {
            return ver >= Versions.VERSION_14_COVERS_IN_DOCLIST;
        }

        /// <summary>
        /// Does this version handle streamed downloads?
        /// </summary>
        public static bool HandlesStreamedDownloads(this Versions ver)
        {
            return ver >= Versions.VERSION_15_STREAMED_DL;
        }

        /// <summary>
        /// [DISABLED] Does this version handle KF8 files in their unchanged MOBI version?
        /// 8.0.3 enabled convert to EPUB of KF8 files in catalogue download route, which causes downloaded files to be EPUBs instead of MOBIs, 
        /// what was not handled by devices prior to 11.4 fw.
        /// </summary>
        public static bool HandlesKF8MobiFiles(this Versions ver)
        {
            // Always false for every version, whatever the version number.
            return false;
        }

        /// <summary>
        /// Does this version handle permanent takedowns?
        /// </summary>
        public static bool HandlesPermanentTakedown(this Versions ver)
        {
            return ver >= Versions.VERSION_20_PERMANENT_TAKEDOWN;
        }

        /// <summary>
        /// Does this version handle selective bookmark synchronization (per-book)?
        /// </summary>
        public static bool HandlesBookmarkSyncPerBook(this Versions ver)
        {
            return ver >= Versions.VERSION_16_BOOKMARK_SYNC;
        }

        /// <summary>
        /// Does this version handle automatic device swap?
        /// </summary>
        public static bool HandlesAutomaticDeviceSwap(this Versions ver)
        {
            return ver >= Versions.VERSION_17_AUTO_DEV_SWAP;
        }

        /// <summary>
        /// Does this version handle dictionary for sync items instead of an old synchrobook flag?
        /// </summary>
        public static bool HandlesDictForSyncItems(this Versions ver)
        {
            return ver >= Versions.VERSION_19_SYNC_ITEMS_DICT;
        }

    }
}
