// Stand-in for Xamarin.Forms.Platform.Android's effect provider: gives an element's platform
// effects the renderer's views when the core attaches them.
using Android.Views;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
	internal class EffectControlProvider : IEffectControlProvider
	{
		readonly AView _control;
		readonly ViewGroup _container;

		public EffectControlProvider(AView control, ViewGroup container)
		{
			_control = control;
			_container = container;
		}

		public void RegisterEffect(Effect effect)
		{
			if (effect is PlatformEffect platformEffect)
				platformEffect.SetViews(_container, _control);
		}

		// Sets the provider on the new element (which attaches its effects) and takes it off the old one.
		internal static void Register(IEffectControlProvider provider, object oldElement, object newElement)
		{
			if (oldElement is Element oldFormsElement && oldFormsElement.EffectControlProvider == provider)
				oldFormsElement.EffectControlProvider = null;
			if (newElement is Element newFormsElement)
				newFormsElement.EffectControlProvider = provider;
		}
	}
}
