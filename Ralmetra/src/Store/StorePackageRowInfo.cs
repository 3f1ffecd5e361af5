namespace Ralmetra.Store
{
    /// <summary>
    /// One line of a package's description and how it is styled.
    /// </summary>
    public class StorePackageRowInfo
    {
        public StorePackageRowInfo(string text, StorePackageTextAttribute attribute)
        {
            Text = text;
            Attribute = attribute;
        }

        public string Text { get; }
        public StorePackageTextAttribute Attribute { get; }
    }
}
