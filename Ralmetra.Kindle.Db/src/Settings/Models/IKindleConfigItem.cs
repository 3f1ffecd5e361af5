/*
 * Base for stored settings objects: persisted, change-notifying, and able to return to their
 * defaults through RestoreDefault.
 */
using System.ComponentModel;
using Ralmetra.Kindle.Db.Models;

namespace Ralmetra.Kindle.Db.Settings.Models;

public interface IKindleConfigItem : IKindlePersistedItem, INotifyPropertyChanged
{
    void RestoreDefault();
}
