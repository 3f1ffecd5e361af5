using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Controls.Effects;
using Ralmetra.Dialogs;
using Ralmetra.Handlers;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Shelves;
using Ralmetra.Mobile.Domain.Collections;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Optional.Unsafe;
using Prism.Commands;
using Prism.Mvvm;

namespace Ralmetra.Options.Collection;

/// <summary>
/// A collection's options: pick its titles, rename it (the new name checked as a new
/// collection's is) or remove it behind an undo snack.
/// </summary>
public class MainCollectionOptionsViewModel : BindableBase, IMainCollectionOptionsViewModel
{
    private static readonly TimeSpan UndoDelay = TimeSpan.FromSeconds(4);

    private readonly IContainer _container;
    private readonly Guid _collectionId;
    private readonly Subject<Unit> _selectPublicationRequests = new Subject<Unit>();
    private readonly Subject<Unit> _optionInvoked = new Subject<Unit>();
    private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
    private bool _isChangingName;

    public MainCollectionOptionsViewModel(IContainer container, Guid collectionId)
    {
        _container = container ?? throw new ArgumentNullException(nameof(container));
        _collectionId = collectionId;
        Name = container.Resolve<IRealmFactory>()
            .UseRepository((IShelfRepository shelves) => shelves.GetShelfById(collectionId).Map(shelf => shelf.Name))
            .ValueOr(string.Empty);
        NameModel = container.Resolve<ICollectionNameEditModel>();
        NameModel.CollectionName = Name;
        _subscriptions.Add(NameModel.ResultStream.Where(result => result.HasResult).Subscribe(result => Rename(result.Result)));
        Options = new List<IMenuOption>
        {
            new MenuOption(MenuOptionKind.AddToCollection, StringResources.BookshelvesPickBooksForCollection, "collection.png",
                new DelegateCommand(() => _selectPublicationRequests.OnNext(Unit.Default)), UiId.AddToCollection),
            new MenuOption(MenuOptionKind.ChangeName, StringResources.OptionsChangeName, "edit.png",
                new DelegateCommand(() => IsChangingName = true), UiId.CollectionChangeName),
            new MenuOption(MenuOptionKind.Remove, StringResources.BookshelvesRemoveCollection, "trash.png",
                new DelegateCommand(Remove), UiId.CollectionRemove) { IsLast = true },
        };
    }

    public string Name { get; }

    public IEnumerable<IMenuOption> Options { get; }

    public ICollectionNameEditModel NameModel { get; }

    public bool IsChangingName
    {
        get => _isChangingName;
        private set
        {
            if (SetProperty(ref _isChangingName, value))
            {
                RaisePropertyChanged(nameof(IsAnimationEnabled));
            }
        }
    }

    /// <summary>
    /// The options list animates; the name entry does not.
    /// </summary>
    public bool IsAnimationEnabled => !IsChangingName;

    public IObservable<Unit> SelectPublicationRequestStream => _selectPublicationRequests;

    public IObservable<Unit> OptionInvokedStream => _optionInvoked;

    private void Rename(string name)
    {
        _container.Resolve<ICollectionService>().RenameCollection(_collectionId, name);
        _optionInvoked.OnNext(Unit.Default);
    }

    private void Remove()
    {
        _container.Resolve<IRevertActionHandler>().ShowRemoveCollectionSnack(_collectionId, UndoDelay);
        _optionInvoked.OnNext(Unit.Default);
    }

    public void Clear()
    {
        _subscriptions.Dispose();
        _selectPublicationRequests.OnCompleted();
        _optionInvoked.OnCompleted();
    }
}
