/*
 * Holds the rendering settings for chapter HTML: font, margins, page size, line spacing,
 * alignment, and the night-mode and highlight colors. It provides value equality, a copy method
 * and a readable summary. ConfigChangedEventArgs carries a change type for configuration-change
 * notifications. An instance is built either from a color configuration, which fixes the three
 * color strings, or by Clone through the private constructor; every other setting is a mutable
 * property assigned afterwards.
 */
using System;
using System.Text;

namespace Ralmetra.Core.Epub.Reader.Container
{
    public sealed class ConfigChangedEventArgs
    {
        public ConfigChageType Type { get; set; }
    }

    public sealed class HtmlWrapperConfig
    {
        /// <summary>
        /// Used only by Clone, which sets every property itself.
        /// </summary>
        private HtmlWrapperConfig()
        {
        }

        /// <summary>
        /// When the color config asks for defaults, fixed CSS colors are used; otherwise the three
        /// color strings come from the config's CssName values. colors must not be null, since it
        /// is read at once.
        /// </summary>
        public HtmlWrapperConfig(IEpubColorConfig colors)
        {
            UseDefaultColors = colors.UseDefault;
            if (!UseDefaultColors)
            {
                NightModeBackground = colors.ForegroundColor.CssName;
                NightModeForeground = colors.BackgroundColor.CssName;
                HighlightColor = colors.HighlightColor.CssName;
            }
            else
            {
                NightModeBackground = "black";
                NightModeForeground = "white";
                HighlightColor = "#5e9732";
            }
        }

        public int FontSize { get; set; }
        public String FontFace { get; set; }

        public bool FontBold { get; set; }

        public int TopBottomMargin { get; set; }
        public int SideMargin { get; set; }
        public Int32 PageWidth { get; set; }
        public Int32 PageHeight { get; set; }
        public Double LineSpacing { get; set; }
        public String Align { get; set; }

        public Boolean NightMode { get; set; }
        public String NightModeBackground { get; set; }
        public String NightModeForeground { get; set; }
        public String HighlightColor { get; set; }
        public Boolean UseDefaultColors { get; set; }

        /// <summary>
        /// Produces one line of label:value pairs separated by semicolons, starting with font size,
        /// face and boldness.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("font:{0}, {1}, {2}; ", FontSize, FontFace, FontBold);
            builder.AppendFormat("top margin:{0}; ", TopBottomMargin);
            builder.AppendFormat("side margin:{0}; ", SideMargin);
            builder.AppendFormat("width:{0}; ", PageWidth);
            builder.AppendFormat("height:{0}; ", PageHeight);
            builder.AppendFormat("spacing:{0}; ", LineSpacing);
            builder.AppendFormat("align:{0}; ", Align);
            builder.AppendFormat("night:{0};", NightMode);
            builder.AppendFormat("default colors:{0};", UseDefaultColors);
            builder.AppendFormat("fore color:{0};", NightModeBackground);
            builder.AppendFormat("back color:{0};", NightModeForeground);
            builder.AppendFormat("highlight color:{0}", HighlightColor);
            return builder.ToString();
        }

        /// <summary>
        /// Compares all fourteen settings, strings by ordinal equality and LineSpacing by exact
        /// double equality, so 1.5 and 1.5000001 count as different.
        /// </summary>
        public override bool Equals(object obj)
        {
            HtmlWrapperConfig config = obj as HtmlWrapperConfig;
            if (config == null)
            {
                return false;
            }

            return config.FontFace == FontFace
                && config.FontSize == FontSize
                && config.FontBold == FontBold
                && config.NightMode == NightMode
                && config.NightModeBackground == NightModeBackground
                && config.NightModeForeground == NightModeForeground
                && config.PageHeight == PageHeight
                && config.PageWidth == PageWidth
                && config.SideMargin == SideMargin
                && config.TopBottomMargin == TopBottomMargin
                && config.Align == Align
                && config.LineSpacing == LineSpacing
                && config.UseDefaultColors == UseDefaultColors
                && config.HighlightColor == HighlightColor;
        }

        public override int GetHashCode()
        {
            // Sums only the layout and font fields and leaves out colors and night mode; equal
            // configs still get equal hashes, because Equals checks all of these fields too.
            // LineSpacing is truncated, so 1.2 and 1.8 both add 1.
            return PageHeight + PageWidth + SideMargin + TopBottomMargin + FontSize
                + (FontFace == null ? 0 : FontFace.GetHashCode())
                + FontBold.GetHashCode()
                + (int)LineSpacing
                + (Align == null ? 0 : Align.GetHashCode());
        }

        /// <summary>
        /// Copies all fourteen properties into a new instance and returns it as Object, so callers
        /// must cast it back to HtmlWrapperConfig.
        /// </summary>
        public Object Clone()
        {
            return new HtmlWrapperConfig
            {
                Align = Align,
                FontFace = FontFace,
                FontSize = FontSize,
                FontBold = FontBold,
                HighlightColor = HighlightColor,
                LineSpacing = LineSpacing,
                NightMode = NightMode,
                NightModeBackground = NightModeBackground,
                NightModeForeground = NightModeForeground,
                PageHeight = PageHeight,
                PageWidth = PageWidth,
                SideMargin = SideMargin,
                TopBottomMargin = TopBottomMargin,
                UseDefaultColors = UseDefaultColors
            };
        }
    }
}
