/*
 * Identifies one version of a document. Two ids are equal when both fields match. The hash shifts
 * the document id left 8 bits, adds the version and truncates to int, so equal ids hash alike.
 */
using System;
namespace Ralmetra.Core.Comm.Packets.Requests
{
	public class PublicationId
	{
		public long DocumentId;
		public long Version;
		public override bool Equals(object obj)
		{
			PublicationId other = obj as PublicationId;
			if (other == null)
			{
				return false;
			}
			return other.DocumentId == this.DocumentId && other.Version == this.Version;
		}
		public override int GetHashCode()
		{
			return (int)((this.DocumentId << 8) + this.Version);
		}
	}
}
