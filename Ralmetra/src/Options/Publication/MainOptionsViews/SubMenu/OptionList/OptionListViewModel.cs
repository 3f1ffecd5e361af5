using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Ralmetra.Controls.Effects;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Handlers;
using Ralmetra.Main;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Publication;
using Ralmetra.Shelf.Publication;
using Optional;
using Prism.Commands;
using Prism.Mvvm;
using static Ralmetra.Events.Options.PublicationOptionEvents;

namespace Ralmetra.Options.Publication.MainOptionsViews.SubMenu.OptionList
{
    /// <summary>
    /// The main options of a title: rate (or edit the rating), add to a collection, mark as read,
    /// share, remove the downloaded files, move to the trash (a title of the account) or remove it
    /// (a title only on this device), open it in the catalogue. Each is offered only where it
    /// applies; removing files and moving to the trash wait behind an undo snack.
    /// </summary>
    public class OptionListViewModel : BindableBase, IOptionListViewModel
    {
        private static readonly TimeSpan UndoDelay = TimeSpan.FromSeconds(4);

        private readonly IContainer _container;
        private IEnumerable<IMenuOption> _options;
        private string _title;
        private string _author;

        public OptionListViewModel(IContainer container, IPublicationModel model)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            Model = model ?? throw new ArgumentNullException(nameof(model));
            _title = model.Publication.Title;
            _author = model.Publication.Author;
            OptionSelectedCommand = new DelegateCommand<IMenuOption>(option => option.Command.Execute(null));
            _options = BuildOptions();
        }

        public PublicationSubMenuKind Kind => PublicationSubMenuKind.Main;

        public IPublicationModel Model { get; }

        public IEnumerable<IMenuOption> Options
        {
            get => _options;
            private set => SetProperty(ref _options, value);
        }

        public ICommand OptionSelectedCommand { get; }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string Author
        {
            get => _author;
            set => SetProperty(ref _author, value);
        }

        private IEnumerable<IMenuOption> BuildOptions()
        {
            var options = OptionsFor(Model.Publication).ToList();
            if (options.Any())
            {
                options.Last().IsLast = true;
            }

            return options;
        }

        private IEnumerable<IMenuOption> OptionsFor(IPublication publication)
        {
            var id = publication.LocalId;
            var ownedByAccount = !publication.IsLocalOnly && !publication.IsManual;

            if (_container.Resolve<IPublicationRatingService>().CanBeRated(id))
            {
                yield return publication.Rating.HasValue
                    ? Option(MenuOptionKind.EditRate, StringResources.OptionsEditRating, "rate.png", () => EventsHub.Publish(PublicationSubMenuKind.Rate), UiId.PublicationEditRating)
                    : Option(MenuOptionKind.Rate, StringResources.RateNow, "rate.png", () => EventsHub.Publish(PublicationSubMenuKind.Rate), UiId.PublicationAddRating);
            }

            if (!publication.IsTrashed)
            {
                yield return Option(MenuOptionKind.AddToCollection, StringResources.OptionsAddToCollection, "collection.png", SelectCollectionRequest.Publish, UiId.AddToCollection);
            }

            if (!publication.EndDate.HasValue)
            {
                yield return Option(MenuOptionKind.MarkAsRead, StringResources.OptionsMarkAsRead, "mark_as_read.png",
                    () => _container.Resolve<IPublicationMetaService>().MarkAsRead(id), UiId.PublicationMarkAsRead);
            }

            if (publication.CanBeShared())
            {
                yield return Option(MenuOptionKind.Share, StringResources.OptionsShare, "share.png", () => EventsHub.Publish(PublicationSubMenuKind.Share), UiId.PublicationShare);
            }

            if (publication.CanRemoveFiles())
            {
                yield return Option(MenuOptionKind.RemoveFiles, StringResources.OptionsRemoveFiles, "remove_files.png",
                    () => Close(() => _container.Resolve<IRevertActionHandler>().ShowRemoveFilesSnack(id, UndoDelay)), UiId.PublicationRemoveFiles);
            }

            if (ownedByAccount && !publication.IsTrashed)
            {
                yield return Option(MenuOptionKind.MoveToTrash, StringResources.BookshelvesRemoveToTrash, "trash.png",
                    () => Close(() => _container.Resolve<IRevertActionHandler>().ShowMoveToTrashSnack(id, UndoDelay)), UiId.PublicationMoveToTrash);
            }

            if (!ownedByAccount)
            {
                yield return Option(MenuOptionKind.Remove, StringResources.BookshelvesRemoveFromBookshelf, "trash.png",
                    () => Close(() => _container.Resolve<IPublicationRemoveWorkflow>().RemovePublication(id)), UiId.PublicationMoveToTrash);
            }

            if (ownedByAccount)
            {
                var remoteId = publication.RemoteId;
                var isAudio = publication.IsAudio;
                yield return Option(MenuOptionKind.OpenInCatalogue, StringResources.OptionsOpenInCatalogue, "catalogue.png",
                    () => Close(() => _container.Resolve<IMainScreenTabsController>().RequestCatalogueTab(
                        (isAudio ? Optional.Option.None<long>() : remoteId.Some(), isAudio ? remoteId.Some() : Optional.Option.None<long>()), MainScreenTab.Shelves)),
                    UiId.PublicationOpenInCatalogue);
            }
        }

        private static IMenuOption Option(MenuOptionKind kind, string title, string icon, Action action, UiId automationId) =>
            new MenuOption(kind, title, icon, new DelegateCommand(action), automationId);

        /// <summary>
        /// The options close before the chosen action runs.
        /// </summary>
        private static void Close(Action action)
        {
            PublicationOptionsCloseRequest.Publish();
            action();
        }

        /// <summary>
        /// While shown, the options follow the title (a rating or a removal changes them).
        /// </summary>
        public void OnAppear()
        {
            Model.Publication.PropertyChanged += OnPublicationChanged;
            Options = BuildOptions();
        }

        public void OnDisappear() => Model.Publication.PropertyChanged -= OnPublicationChanged;

        public void Dispose() => OnDisappear();

        private void OnPublicationChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) => Options = BuildOptions();
    }
}
