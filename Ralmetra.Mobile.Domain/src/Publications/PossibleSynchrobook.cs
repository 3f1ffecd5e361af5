/*
 * Holds an ebook id and an audiobook id as an immutable pair whose equality and hash depend only
 * on those two ids.
 */
namespace Ralmetra.Mobile.Domain.Publications
{
	public class PossibleSynchrobook
	{
		private const int HashFactor = 397;

		public PossibleSynchrobook(long remoteEbookId, long remoteAudiobookId)
		{
			RemoteEbookId = remoteEbookId;
			RemoteAudiobookId = remoteAudiobookId;
		}

		public long RemoteEbookId { get; }

		public long RemoteAudiobookId { get; }

		protected bool Equals(PossibleSynchrobook other)
		{
			return RemoteEbookId == other.RemoteEbookId && RemoteAudiobookId == other.RemoteAudiobookId;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			// Exact type match, so a derived instance never equals a base one.
			if (obj.GetType() != GetType())
			{
				return false;
			}
			return Equals((PossibleSynchrobook)obj);
		}

		public override int GetHashCode()
		{
			// Multiplying before XOR keeps swapped pairs apart: (1,2) hashes to 399, (2,1) to 795.
			return (RemoteEbookId.GetHashCode() * HashFactor) ^ RemoteAudiobookId.GetHashCode();
		}

		public static bool operator ==(PossibleSynchrobook x, PossibleSynchrobook y)
		{
			// Static object.Equals: two nulls are equal, one null is not, otherwise the override
			// decides.
			return Equals(x, y);
		}

		public static bool operator !=(PossibleSynchrobook x, PossibleSynchrobook y)
		{
			return !(x == y);
		}
	}
}
