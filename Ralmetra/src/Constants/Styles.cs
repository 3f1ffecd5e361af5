/*
 * Holds string keys for shared styles; nameof makes each constant's value equal its own name, so
 * renaming one changes the key that resources must define.
 */
namespace Ralmetra.Constants;

public class Styles 
{
    //TOC
    public const string TocContentLabelStyle = nameof(TocContentLabelStyle);
    public const string TocGridStyle = nameof(TocGridStyle);
    public const string TocSeparatorStyle = nameof(TocSeparatorStyle);
    public const string TocTimeLabelStyle = nameof(TocTimeLabelStyle);
    
    public const string ChapterLabelStyle = nameof(ChapterLabelStyle);
    
    public const string MenuBoxStyle = nameof(MenuBoxStyle);
    public const string MenuResultLabelStyle = nameof(MenuResultLabelStyle);
}
