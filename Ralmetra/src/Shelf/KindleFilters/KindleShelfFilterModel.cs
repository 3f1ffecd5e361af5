/*
 * Bindable toggle state for a single Kindle shelf filter kind. IsActive and CanBeChanged raise
 * change notifications when set. Running the command toggles the kind in account settings, and the
 * command is enabled only while CanBeChanged is true.
 */
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Windows.Input;

namespace Ralmetra.Shelf.KindleFilters;

public class KindleShelfFilterModel : BindableBase, IKindleShelfFilterModel
{
    private readonly KindleShelfFilterKind _kind;
    private readonly ISettingsWriter _settingsWriter;
    private bool _isActive;
    private bool _canBeChanged;

    public KindleShelfFilterModel(KindleShelfFilterKind kind, ISettingsWriter settingsWriter)
    {
        _kind = kind;
        _settingsWriter = settingsWriter ?? throw new ArgumentNullException(nameof(settingsWriter));
        // ObservesCanExecute re-raises CanExecuteChanged whenever CanBeChanged notifies, so bound
        // controls enable or disable without manual calls.
        IsActiveChangedCommand = new DelegateCommand(OnIsActiveChanged, () => CanBeChanged)
            .ObservesCanExecute(() => CanBeChanged);
    }

    public bool IsActive
    {
        get => _isActive;
        set => SetProperty(ref _isActive, value);
    }

    public bool CanBeChanged
    {
        get => _canBeChanged;
        set => SetProperty(ref _canBeChanged, value);
    }

    public ICommand IsActiveChangedCommand { get; }

    /// <summary>
    /// This writes only the settings toggle; it does not change IsActive.
    /// </summary>
    private void OnIsActiveChanged() => _settingsWriter.WriteSettings(account => account.ToggleKindleFilter(_kind));
}
