/*
 * Restores publications, returning a Result that carries no value.
 */
namespace Ralmetra.Mobile.Common.Sync
{
    public interface IPublicationRestoreService
    {
        Result<System.Reactive.Unit> RestorePublications();
    }
}
