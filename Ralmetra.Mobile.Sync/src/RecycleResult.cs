namespace Ralmetra.Mobile.Sync;

/// <summary>
/// Outcome of a device recycle the server accepted: how many recycles the account has left.
/// </summary>
public class RecycleResult
{
    public RecycleResult(int recyclesLeft)
    {
        RecyclesLeft = recyclesLeft;
    }

    public int RecyclesLeft { get; }
}
