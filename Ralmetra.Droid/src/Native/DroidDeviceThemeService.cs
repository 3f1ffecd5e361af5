/*
 * Device theme source that always reports no theme, leaving theme choice to other code.
 */
using Ralmetra.Theme;
using Microsoft.Maui.ApplicationModel;
using Optional;
using AppTheme = Ralmetra.Theme.AppTheme;

namespace Ralmetra.Droid.Native
{
	public class DroidDeviceThemeService : IDeviceThemeService
	{
		public Option<AppTheme> DeviceTheme()
		{
			return Option.None<AppTheme>();
		}
	}
}
