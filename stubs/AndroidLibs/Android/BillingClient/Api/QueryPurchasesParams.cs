// Stand-in for Xamarin.Android.Google.BillingClient's Android.BillingClient.Api.QueryPurchasesParams:
// the product type a purchase query asks for.
namespace Android.BillingClient.Api
{
	public partial class QueryPurchasesParams : Java.Lang.Object
	{
		QueryPurchasesParams(string productType)
		{
			ProductType = productType;
		}

		public string ProductType { get; }

		public static Builder NewBuilder() => new Builder();

		public partial class Builder : Java.Lang.Object
		{
			string _productType;

			public Builder SetProductType(string productType)
			{
				_productType = productType;
				return this;
			}

			public QueryPurchasesParams Build() => new QueryPurchasesParams(_productType);
		}
	}
}
