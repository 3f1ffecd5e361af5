/*
 * Gathers one platform's services behind a single disposable object: wifi, GUI, screen, splash
 * screen, browser verifier and native library. It is initialised through Init.
 */
using System.Diagnostics;

namespace Ralmetra.Reader.Native
{
	public interface IPlatform : System.IDisposable
	{
		void Init(NativeConfigOverride cfg);

		IWifiConnection WifiConnection { get; }
		IPlatformDependentGUI UserInterface { get; }
		IScreen ScreenProxy { get; }
		ISplashScreen SplashScreen { get; }
		IBrowserVerifier BrowserVerifier { get; }
		INativeWrapper NativeLib { get; }

		Process getUpdaterProcess(UpdaterInfo info);

		KnownPlatforms? CssOverride { get; }
	}
}
