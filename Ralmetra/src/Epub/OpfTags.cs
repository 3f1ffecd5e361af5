/*
 * Element names for reading an OPF package document: package, metadata and dc:language.
 */
namespace Ralmetra.Epub;

public static class OpfTags
{
    public const string Package = @"package";
    public const string Metadata = @"metadata";
    public const string DcLanguage = @"dc:language";
}
