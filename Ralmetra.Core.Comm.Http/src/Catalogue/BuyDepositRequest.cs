/*
 * Deposit purchase posted to "deposit/" through the DepositRequest constructor, carrying a recipe
 * string and an id given as text.
 */
namespace Ralmetra.Core.Comm.Http.Catalogue
{
    public class BuyDepositRequest : DepositRequest
    {
        public const string ARG_RECIPE = "recipe";

        public BuyDepositRequest(string host) :
            base(host, "deposit/")
        {
            Method = HttpMethod.POST;
        }

        public string Recipe
        {
            get { return GetQueryArg<string>(ARG_RECIPE); }
            set { SetQueryArg(ARG_RECIPE, value); }
        }

        /// <summary>
        /// Writes the same CATALOGUE_ARG_ID key that the Id properties elsewhere write as a long,
        /// but stores it here as a string.
        /// </summary>
        public string StringId
        {
            get { return GetQueryArg<string>(CATALOGUE_ARG_ID); }
            set { SetQueryArg(CATALOGUE_ARG_ID, value); }
        }
    }
}
