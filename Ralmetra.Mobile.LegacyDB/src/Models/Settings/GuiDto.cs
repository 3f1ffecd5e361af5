/*
 * Settable interface settings whose FontSize and FontName start from the static defaults 14 and
 * "Droid Serif" whenever an instance is created.
 */
using Ralmetra.Mobile.Common.Data;

namespace Ralmetra.Mobile.LegacyDB.Models.Settings
{
    public class GuiDto
    {
        public static readonly int DefaultFontSize = 14;
        public static readonly string DefaultFontName = "Droid Serif";

        public bool RestoreFromTrashWithoutPrompt { get; set; }
        /// <summary>
        /// Nullable, so "not set" stays distinct from false.
        /// </summary>
        public bool? ShowOnlyUnlimitedContentInCatalogue { get; set; }

        public int FontSize { get; set; } = DefaultFontSize;
        public string FontName { get; set; } = DefaultFontName;
        public bool FontBold { get; set; }
        
        /// <summary>
        /// When ShelfView is unset, it holds the enum's zero member.
        /// </summary>
        public ShelfViewType ShelfView { get; set; } 
    }
}
