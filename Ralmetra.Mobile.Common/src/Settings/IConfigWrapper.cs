/*
 * Exposes GUI settings, unlimited state, and device encryption checks, including restoring the
 * device id and getting a publication restore service from a code.
 */
using Ralmetra.Mobile.Common.Sync;

namespace Ralmetra.Mobile.Common.Settings
{
    public interface IConfigWrapper
    {
        IGuiConfigWrapper GuiSettings
        {
            get;
        }

        bool CanReadUnlimited
        {
            get;
        }

        IUnlimitedInfo GetCurrentUnlimitedState();

        bool IsCryptOk();

        bool CanCryptWithCode(string code);

        Result<bool> RestoreDeviceId(string code);
        
        IPublicationRestoreService GetPublicationRestoreService(string code);
    }
}
