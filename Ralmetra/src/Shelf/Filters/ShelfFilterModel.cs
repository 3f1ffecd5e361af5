/*
 * Holds one shelf filter's on/off state for binding and persists a toggle of that filter through
 * the settings writer when its command runs. The command is enabled only while CanBeChanged is
 * true, and setting IsActive alone stores nothing.
 */
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Windows.Input;

namespace Ralmetra.Shelf.Filters;

public class ShelfFilterModel : BindableBase, IShelfFilterModel
{
    private readonly ShelfFilterKind _kind;
    private readonly ISettingsWriter _settingsWriter;

    private bool _isActive;
    private bool _canBeChanged;
    public ShelfFilterModel(
        ShelfFilterKind kind,
        ISettingsWriter settingsWriter)
    {
        _kind = kind;
        _settingsWriter = settingsWriter ?? throw new ArgumentNullException(nameof(settingsWriter));

        // ObservesCanExecute re-raises CanExecuteChanged whenever CanBeChanged changes, so bound
        // controls enable or disable without manual notification.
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

    private void OnIsActiveChanged()
    {
        _settingsWriter.WriteSettings(account =>
        {
            // Flips the stored state rather than writing IsActive, so each execution inverts it.
            account.ToggleFilter(_kind);
        });
    }
}
