using System;
using System.Reactive.Subjects;
using System.Windows.Input;
using Ralmetra.Dialogs;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Shelves;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Prism.Commands;
using Prism.Mvvm;

namespace Ralmetra.Shelf.Collection
{
    /// <summary>
    /// The name entry of the new-collection dialog. Validation refuses an empty name, a name
    /// longer than MaxCollectionNameLength and the name of an existing collection, each with its
    /// message; an accepted name closes the dialog with it, cancel closes it with nothing.
    /// </summary>
    public class CollectionNameEditModel : BindableBase, ICollectionNameEditModel
    {
        public const int MaxCollectionNameLength = 30;

        private readonly IRealmFactory _realmFactory;
        private readonly Subject<InputDialogResult> _results = new Subject<InputDialogResult>();
        private string _collectionName;
        private string _collectionNameErrorText;
        private bool _isValidating;

        public CollectionNameEditModel(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _realmFactory = container.Resolve<IRealmFactory>();
            ValidateInputCommand = new DelegateCommand(ValidateInput);
            CancelCommand = new DelegateCommand(() => Close(new InputDialogResult(DialogResult.Negative, null)));
        }

        public IObservable<InputDialogResult> ResultStream => _results;

        public ICommand CancelCommand { get; }

        public ICommand ValidateInputCommand { get; }

        public string Placeholder => StringResources.BookshelvesNewCollectionNameHint;

        public string CollectionName
        {
            get => _collectionName;
            set
            {
                if (SetProperty(ref _collectionName, value))
                {
                    CollectionNameErrorText = null;
                }
            }
        }

        public string CollectionNameErrorText
        {
            get => _collectionNameErrorText;
            private set
            {
                if (SetProperty(ref _collectionNameErrorText, value))
                {
                    RaisePropertyChanged(nameof(HasCollectionNameError));
                }
            }
        }

        public bool HasCollectionNameError => CollectionNameErrorText != null;

        public bool IsValidating
        {
            get => _isValidating;
            private set => SetProperty(ref _isValidating, value);
        }

        private void ValidateInput()
        {
            IsValidating = true;
            var name = CollectionName;
            CollectionNameErrorText = NameError(name);
            IsValidating = false;

            if (!HasCollectionNameError)
            {
                Close(new InputDialogResult(DialogResult.Positive, name));
            }
        }

        private string NameError(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return StringResources.BookshelvesEnterCollectionName;
            }

            if (name.Length > MaxCollectionNameLength)
            {
                return string.Format(StringResources.BookshelvesCollectionNameLimitReached, MaxCollectionNameLength);
            }

            return _realmFactory.UseRepository((IShelfRepository shelves) => shelves.ShelfWithNameExist(name))
                ? StringResources.BookshelvesCollectionWithSuchNameAlreadyExists
                : null;
        }

        private void Close(InputDialogResult result)
        {
            _results.OnNext(result);
            _results.OnCompleted();
        }
    }
}
