/*
 * Names the seven sub-screens of device setup, one per step view model on the setup host.
 */
namespace Ralmetra.Shelf.Kindle
{
    public enum KindleSubMenuKind
    {
        ConnectDevice,
        PickDirectory,
        SerialNumber,
        ActivateDevice,
        RecycleDevice,
        CheckConnection,
        AddDevice
    }
}
