namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue
{
    /// <summary>
    ///     Use <see cref="New.GenreCountDataNew" /> instead
    /// </summary>
    public class GenreCountDataOld
    {
        public long GenreId { get; set; }

        public int Count { get; set; }
    }

    /// <summary>
    ///     Use <see cref="New.GenreCountDataNew" /> instead
    /// </summary>
    public class GenreCountData : GenreCountDataOld
    {
        public string GenreName { get; set; }
    }
}
