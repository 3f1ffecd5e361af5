/*
 * Views of the publication options popup: the main list or shelves selection.
 */
namespace Ralmetra.Options.Publication
{
    public enum PublicationOptionsViewType
    {
        Main,
        ShelvesSelection
    }
}
