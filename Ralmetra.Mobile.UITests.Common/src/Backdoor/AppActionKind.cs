/*
 * Lists three app action kinds: RestartUi, Collect and DumpLiveObjects.
 */
namespace Ralmetra.Mobile.UITests.Common.Backdoor;

public enum AppActionKind
{
    RestartUi,
    Collect,
    DumpLiveObjects,
}
