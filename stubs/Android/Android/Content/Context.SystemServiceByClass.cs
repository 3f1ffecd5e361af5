// Stand-in for Mono.Android's Android.Content.Context: a system service asked for by its class.
namespace Android.Content
{
	public abstract partial class Context
	{
		Android.Views.Autofill.AutofillManager _autofillManager;

		/// <summary>The context's one autofill manager for its class; null for any other class (as for a service the device lacks).</summary>
		public Java.Lang.Object GetSystemService(Java.Lang.Class serviceClass)
		{
			if (serviceClass?.Type != typeof(Android.Views.Autofill.AutofillManager))
			{
				return null;
			}

			lock (Sync)
			{
				return _autofillManager ??= new Android.Views.Autofill.AutofillManager();
			}
		}
	}
}
