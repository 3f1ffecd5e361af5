/*
 * Names the tabs of the settings screen: main, account, sync and library.
 */
namespace Ralmetra.Reader.ControlFlow {
    public enum SettingsTab {
        MAIN,
        ACCOUNT,
        SYNC,
        LIBRARY
    }
}
