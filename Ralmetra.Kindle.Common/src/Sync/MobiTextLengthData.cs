namespace Ralmetra.Kindle.Common.Sync
{
    /// <summary>Uncompressed text lengths of a book's MOBI 6 part and, when it has one, its KF8 part.</summary>
    public sealed class MobiTextLengthData
    {
        public MobiTextLengthData(long mobi6TextLength, long? kf8TextLength)
        {
            Mobi6TextLength = mobi6TextLength;
            Kf8TextLength = kf8TextLength;
        }

        public long Mobi6TextLength { get; }

        public long? Kf8TextLength { get; }

        public override string ToString() => $"MOBI 6: {Mobi6TextLength}, KF8: {Kf8TextLength?.ToString() ?? "none"}";
    }
}
