/*
 * Paths of bundled font files, given relative to a Fonts folder; each property is
 * expression-bodied and returns the same literal on every read.
 */
namespace Ralmetra.Droid.Controls
{
    public static class NativeFonts
    {
        public static string MontserratBold => "Fonts/Montserrat-Bold.otf";
        
        public static string MontserratRegular => "Fonts/Montserrat-Regular.otf";

        public static string MontserratSemiBold => "Fonts/Montserrat-SemiBold.otf";

        public static string MontserratMedium => "Fonts/Montserrat-Medium.otf";

        public static string RobotoMedium => "Fonts/Roboto-Medium.ttf";

        public static string RobotoRegular => "Fonts/Roboto-Regular.ttf";

        public static string DroidSerif => "Fonts/DroidSerif.ttf";

        public static string DejaVuSerif => "Fonts/DejaVuSerif.ttf";

        public static string Inconsolata => "Fonts/Inconsolata.otf";

        public static string LiberationSerif => "Fonts/LiberationSerif.ttf";

        public static string Neuton => "Fonts/Neuton.ttf";

        /// <summary>
        /// The file name, PT.ttf, does not follow the property name.
        /// </summary>
        public static string ParatypeSans => "Fonts/PT.ttf";

        /// <summary>
        /// Points to a different file than RobotoMedium and RobotoRegular.
        /// </summary>
        public static string Roboto => "Fonts/Roboto.ttf";

        public static string Sanchez => "Fonts/Sanchez.otf";
    }
}
