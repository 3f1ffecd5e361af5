// Stand-in for Xamarin.Android.Google.BillingClient's Android.BillingClient.Api.SkuDetailsParams: the
// product type and ids a query asks for.
using System.Collections.Generic;

namespace Android.BillingClient.Api
{
	public partial class SkuDetailsParams : Java.Lang.Object
	{
		SkuDetailsParams(string skuType, IList<string> skus)
		{
			SkuType = skuType;
			SkusList = skus;
		}

		public string SkuType { get; }
		public IList<string> SkusList { get; }

		public static Builder NewBuilder() => new Builder();

		public partial class Builder : Java.Lang.Object
		{
			string _skuType;
			IList<string> _skus = new List<string>();

			public Builder SetType(string type)
			{
				_skuType = type;
				return this;
			}

			public Builder SetSkusList(IList<string> skusList)
			{
				_skus = new List<string>(skusList);
				return this;
			}

			public SkuDetailsParams Build() => new SkuDetailsParams(_skuType, _skus);
		}
	}
}
