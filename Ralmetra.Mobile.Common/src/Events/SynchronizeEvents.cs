using System;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Mobile.Common.Events
{
    /// <summary>
    /// What the sync tells the rest of the app through EventsHub: errors the user has to act on and
    /// changes the screens reload after.
    /// </summary>
    public static class SynchronizeEvents
    {
        /// <summary>
        /// The server refused the stored password; the user has to sign in again.
        /// </summary>
        public class WrongPasswordError
        {
            private WrongPasswordError()
            {
            }

            public static void Publish()
            {
                EventsHub.Publish(new WrongPasswordError());
            }
        }

        /// <summary>
        /// The sync could not write its files (storage access refused).
        /// </summary>
        public class UnauthorizedAccessError
        {
            private UnauthorizedAccessError()
            {
            }

            public static void Publish()
            {
                EventsHub.Publish(new UnauthorizedAccessError());
            }
        }

        /// <summary>
        /// The secure connection to the server could not be set up.
        /// </summary>
        public class SslHandshakeError
        {
            private SslHandshakeError()
            {
            }

            public static void Publish()
            {
                EventsHub.Publish(new SslHandshakeError());
            }
        }

        /// <summary>
        /// A bought publication's file is still being prepared by the server.
        /// </summary>
        public class PreparingContentError
        {
            private PreparingContentError(Guid publicationLocalId, int fileIndex)
            {
                PublicationLocalId = publicationLocalId;
                FileIndex = fileIndex;
            }

            public Guid PublicationLocalId { get; }

            public int FileIndex { get; }

            public static void Publish(Guid publicationLocalId, int fileIndex)
            {
                EventsHub.Publish(new PreparingContentError(publicationLocalId, fileIndex));
            }
        }

        /// <summary>
        /// Exporting the shelves changed how many publications a shelf holds.
        /// </summary>
        public class ShelvesExportChangedPublicationCount
        {
            private ShelvesExportChangedPublicationCount()
            {
            }

            public static void Publish()
            {
                EventsHub.Publish(new ShelvesExportChangedPublicationCount());
            }
        }

        /// <summary>
        /// Shelves from the server were written to the database.
        /// </summary>
        public class ShelvesImportedFromBackend
        {
            private ShelvesImportedFromBackend()
            {
            }

            public static void Publish()
            {
                EventsHub.Publish(new ShelvesImportedFromBackend());
            }
        }

        /// <summary>
        /// The publications' metadata (positions, ratings, reading state) are in sync.
        /// </summary>
        public class SyncMetaCompleted
        {
            private SyncMetaCompleted()
            {
            }

            public static void Publish()
            {
                EventsHub.Publish(new SyncMetaCompleted());
            }
        }

        /// <summary>
        /// Two accounts were merged into the signed-in one.
        /// </summary>
        public class AccountsMerged
        {
            private AccountsMerged()
            {
            }

            public static void Publish()
            {
                EventsHub.Publish(new AccountsMerged());
            }
        }
    }
}
