/*
 * Names the text styles a store package description can use.
 */
namespace Ralmetra.Store
{
    public enum StorePackageTextAttribute
    {
        Normal,
        Bold,
        Italic,
        Strike
    }
}
