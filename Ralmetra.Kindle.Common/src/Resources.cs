/*
 * Holds shared colours and fonts as static fields, built once when the class is first used. Colour
 * fields are set by field initialisers from packed RGB integers or hex strings, and these run
 * before the static constructor. The constructor then registers the bundled Montserrat font file
 * and resolves every font field by name. Any failure here, such as an unparsable colour string,
 * surfaces as a type initialisation error on first access.
 */
namespace Ralmetra.Kindle.Common
{
    using Xwt.Drawing;

    public static class Resources
    {
        public static Xwt.Drawing.Color GreenColor = GetColor(0x2A276);
        public static Xwt.Drawing.Color YellowColor = GetColor(0xFFDC78);
        public static Xwt.Drawing.Color DarkGreyColor = GetColor(0x353535);
        public static Xwt.Drawing.Color GreyColor = GetColor(0x6B6B6B);
        public static Xwt.Drawing.Color LightGreyColor = GetColor(0xCCCCCC);
        public static Xwt.Drawing.Color GreyWhiteColor = GetColor(0xF4F4F4);
        public static Xwt.Drawing.Color WhiteColor = GetColor(0xFFFFFF);
        public static Xwt.Drawing.Color RedColor = GetColor(0xFF3B30);
        public static Xwt.Drawing.Color OrangeColor = GetColor(0xE29C00);
        public static Xwt.Drawing.Color CoverPlaceholderColor = GetColor(0x7F7F7F);

        /// <summary>
        /// These are parsed from strings rather than integers because the packed-integer overload
        /// builds colours with no alpha channel.
        /// </summary>
        public static Xwt.Drawing.Color Black20Transparent = GetColor("#00000033");
        public static Xwt.Drawing.Color Black10Transparent = GetColor("#00000019");

        public static Font FontMontserrat11;
        public static Font FontMontserrat16;
        public static Font FontMontserrat14;
        public static Font FontMontserrat18;
        public static Font FontMontserrat24;
        public static Font FontMontserrat36;

        public static Font FontArial8Bold;
        public static Font FontArial10;
        public static Font FontArial11;
        public static Font FontArial12;
        public static Font FontArial14;
        public static Font FontArial14Bold;
        public static Font FontArial16;
        public static Font FontArial16Bold;
        public static Font FontArial18;
        public static Font FontArial18Bold;
        public static Font FontArial24;
        public static Font FontArial24Bold;

        static Resources()
        {
            // Registration must come first so that the Montserrat names below resolve to the
            // bundled face.
            Font.RegisterFontFromFile("Content/Montserrat-SemiBold.ttf");

            FontMontserrat11 = Font.FromName("Montserrat SemiBold 11");
            FontMontserrat14 = Font.FromName("Montserrat SemiBold 14");
            FontMontserrat16 = Font.FromName("Montserrat SemiBold 16");
            FontMontserrat18 = Font.FromName("Montserrat SemiBold 18");
            FontMontserrat24 = Font.FromName("Montserrat SemiBold 24");
            FontMontserrat36 = Font.FromName("Montserrat SemiBold 36");

            FontArial8Bold = Font.FromName("Arial Bold 8");
            FontArial10 = Font.FromName("Arial 10");
            FontArial11 = Font.FromName("Arial 11");
            FontArial12 = Font.FromName("Arial 12");
            FontArial14 = Font.FromName("Arial 14");
            FontArial14Bold = Font.FromName("Arial Bold 14");
            FontArial16 = Font.FromName("Arial 16");
            FontArial16Bold = Font.FromName("Arial Bold 16");
            FontArial18 = Font.FromName("Arial 18");
            FontArial18Bold = Font.FromName("Arial Bold 18");
            FontArial24 = Font.FromName("Arial 24");
            FontArial24Bold = Font.FromName("Arial Bold 24");
        }

        private static Xwt.Drawing.Color GetColor(long hex)
        {
            // Splits a 0xRRGGBB value by integer division. For 0x353535: r = 0x35 (53), g =
            // (0x353535 - 0x350000) / 0x100 = 0x35, and b is the remaining 0x35. Each channel is
            // then divided by 256.0 to give the fractional component the Xwt constructor takes.
            var r = hex / 0x10000;
            var g = (hex - r * 0x10000) / 0x100;
            var b = hex - r * 0x10000 - g * 0x100;
            return new Xwt.Drawing.Color(r / 256.0, g / 256.0, b / 256.0);
        }

        private static Xwt.Drawing.Color GetColor(string hex)
        {
            // An unparsable string throws here, and because this runs during static
            // initialisation, the error aborts loading of the whole class.
            if (Xwt.Drawing.Color.TryParse(hex, out var color))
            {
                return color;
            }
            else
            {
                throw new System.ArgumentOutOfRangeException(nameof(hex));
            }
        }
    }
}
