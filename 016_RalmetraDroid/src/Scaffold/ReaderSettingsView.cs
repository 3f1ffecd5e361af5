// SCAFFOLD (round 4 only): stands for 015's ReaderSettingsView until the viewer branch brings it in; delete with it.
namespace Ralmetra.ReaderSettings { public class ReaderSettingsView : Ralmetra.Controls.RalmetraPopupPage { } }
