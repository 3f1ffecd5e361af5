namespace Ralmetra.Dialogs;

/// <summary>
/// One reading position offered in the choose-position dialog (this device's or the server's),
/// kept encoded as the book stores it.
/// </summary>
public sealed record PositionItem(long Position);
