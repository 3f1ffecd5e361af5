// SCAFFOLD (round 4 only): stands for SwitchToPlayerRequest until the viewer branch writes it; delete with it.
namespace Ralmetra.Events.Viewer { public static partial class ViewerEvents { public class SwitchToPlayerRequest { public System.Guid EbookId { get; } public bool OpenEbookFailed { get; } } } }
