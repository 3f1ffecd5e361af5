/*
 * Returns a UIBrand for the given config and application; a null argument throws
 * ArgumentNullException. The user_brand column check runs on each call until it finds the column,
 * and the result is then kept in a static flag. Any exception while checking or reading leaves the
 * user brand null.
 */
using System;
using Ralmetra.Reader.Db;

namespace Ralmetra.AudioServices
{
    /// <summary>
    /// Picks the UI branding. A stored user brand comes first, then the Bralelor service flag, then
    /// the default.
    /// </summary>
    public static class Branding
    {
        private const string Tag = "Branding";
        private const string FreeEbooksGovBrandId = "LEKTURY";
        private const string FreeEbooksTalvoZoBrandId = "LEKTURY_T-Mobile";

        private static bool hasUserBrandColumn;
        public static UIBrand GetUIBrand(IConfig config, RalmetraApplication application)
        {
            if (config == null)
                throw new ArgumentNullException("config");

            if (application == null)
                throw new ArgumentNullException("application");

            string userBrand = null;
            try
            {
                if (!hasUserBrandColumn)
                {
                    // The column check runs against Config.Instance, not against the config
                    // argument.
                    hasUserBrandColumn = Config.Instance.ColumnExists("Config", "user_brand");
                }

                if (hasUserBrandColumn)
                {
                    userBrand = config.UserBrand;
                }
            }
            catch (Exception)
            {
            }
            // A user brand other than the two known ids falls through to the service flag and then
            // to the default.
            if (!string.IsNullOrEmpty(userBrand))
            {
                switch (config.UserBrand)
                {
                    case FreeEbooksGovBrandId:
                        return UIBrand.FreeEbooksGov;
                    case FreeEbooksTalvoZoBrandId:
                        return UIBrand.FreeEbooksTalvoZo;
                }
            }

            if (application.IsBralelorServiceAvailable)
                return UIBrand.Plus;

            return UIBrand.Default;
        }
    }
}
