/*
 * A request holding an action name, which must not be null, and optionally the Guid of the
 * document it concerns.
 */
using System;
using Optional;

namespace Ralmetra.Droid.Background
{
    public class ServiceAction
    {
        public ServiceAction(string action) {
            Action = action ?? throw new ArgumentNullException(nameof(action));
        }

        public ServiceAction(string action, Option<Guid> documentId) : this(action)
        {
            DocumentId = documentId;
        }

        public string Action { get; }

        public Option<Guid> DocumentId { get; }
    }
}
