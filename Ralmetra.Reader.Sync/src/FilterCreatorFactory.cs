namespace Ralmetra.Reader.Sync
{
    /// <summary>
    /// The document list filters of a sync: those of DefaultFilterCreator.
    /// </summary>
    public static class FilterCreatorFactory
    {
        public static IFilterCreator Create() => new DefaultFilterCreator();
    }
}
