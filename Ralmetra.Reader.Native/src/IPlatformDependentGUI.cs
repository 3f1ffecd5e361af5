/*
 * Lets callers ask whether a wifi screen exists and show it.
 */
namespace Ralmetra.Reader.Native
{
	public interface IPlatformDependentGUI
	{
		bool HasWifiScreen { get; }

		void ShowWifiScreen(params object[] p);
	}
}
