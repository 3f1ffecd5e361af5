namespace Ralmetra.Mobile.Common.Reporting
{
    /// <summary>
    /// The reading position the server holds for a book version, with the local position known
    /// when the fetch began (-1 for none), so subscribers can compare the two.
    /// </summary>
    public struct RemotePositionResult
    {
        public RemotePositionResult(long versionId, long documentId, long localPosition, long remotePosition)
        {
            VersionId = versionId;
            DocumentId = documentId;
            LocalPosition = localPosition;
            RemotePosition = remotePosition;
        }

        public long VersionId { get; }

        public long DocumentId { get; }

        public long LocalPosition { get; }

        public long RemotePosition { get; }

        public override string ToString() =>
            $"VersionId: {VersionId}, DocumentId: {DocumentId}, LocalPosition: {LocalPosition}, RemotePosition: {RemotePosition}";
    }
}
