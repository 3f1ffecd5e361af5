/*
 * Two review operations: fetching reviews or storing them.
 */
namespace Ralmetra.Mobile.Sync.Publications.Reviews;

public enum ReviewAction
{
    Fetch, Store
}
