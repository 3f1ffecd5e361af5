/*
 * Lets the user choose whether a publication opens as text or audio, when it may have an ebook id,
 * an audiobook id or both. Initialize reads the navigation data and fills Title, Author and the
 * cover Model, either from the locally stored publication or from the passed data. A choice
 * command runs ModeChosen, which stores the choice, then opens the local publication or first buys
 * it through the add-to-shelf handler. After the viewer or player opens, the view is asked to
 * close with the chosen mode. Network or purchase failures show a retry dialog, and declining it
 * closes the view.
 */
namespace Ralmetra.Shelf.Publication.PresentationMode
{
    using Ralmetra.Core.Utils.Client;
    using Ralmetra.Dialogs;
    using Ralmetra.Events;
    using Ralmetra.Extensions;
    using Ralmetra.Mobile.Common.Data;
    using Ralmetra.Mobile.Common.Events;
    using Ralmetra.Mobile.Db.DataAccess;
    using Ralmetra.Mobile.Db.Publications;
    using Ralmetra.Mobile.Db.Publications.Models;
    using Ralmetra.Mobile.Domain.Publications;
    using Ralmetra.Mobile.IoC;
    using IContainer = Ralmetra.Mobile.IoC.IContainer;
    using Ralmetra.Mobile.Localization;
    using Ralmetra.Mobile.Sync;
    using Ralmetra.Mobile.Sync.AddToShelf;
    using Ralmetra.Mobile.UI;
    using Ralmetra.Player;
    using Ralmetra.ViewModels;
    using Optional;
    using Optional.Linq;
    using Optional.Unsafe;
    using Prism.Commands;
    using Prism.Navigation;
    using System;
    using System.ComponentModel;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Runtime.CompilerServices;
    using System.Windows.Input;

    /// <summary>
    /// Bindable state for the choice screen; the commands and the boolean flags drive the view
    /// while the selection is handled.
    /// </summary>
    public sealed class ChoosePresentationModeViewModel
        : ViewModelBase, IChoosePresentationModeViewModel, IViewModelBase, INotifyPropertyChanged, INavigationAware, INavigatedAware, IInitialize, IDestructible
    {
        private readonly IPublicationRepository _publicationRepository;
        private readonly IPublicationWriteRepository _publicationWriteRepository;
        private readonly ITrashWorkflow _trashWorkflow;
        private readonly INativeNavigationService _nativeNavigationService;
        private readonly IDialogService _dialogService;
        private readonly IConnectivity _connectivity;
        private readonly IAddToShelfHandler _addToShelfHandler;
        private readonly IRalmetraPlaybackService _playbackService;

        /// <summary>
        /// Remote ids taken from the navigation data; either may be None, and the ebook id wins
        /// wherever a single id is needed.
        /// </summary>
        private Optional.Option<long> _ebookId;
        private Optional.Option<long> _audiobookId;
        /// <summary>
        /// Set by PersistUserChoice and published by CloseViewCommand, so closing before any choice
        /// publishes None.
        /// </summary>
        private Optional.Option<PresentationMode> _choosenMode;
        private ISteadyPublicationCoverModel? _model;
        private bool _isOpeningReader;
        private bool _isOpeningPlayer;
        private bool _actionInProgress;

        /// <summary>
        /// Assigning a new subscription disposes the earlier one, so a retried purchase replaces
        /// the previous attempt.
        /// </summary>
        private readonly SerialDisposable _buySubscription = new();

        private string _title = string.Empty;
        private string _author = string.Empty;

        public ChoosePresentationModeViewModel(IContainer container)
        {
            // Fails fast on a null container before any service is resolved.
            _ = container ?? throw new ArgumentNullException(nameof(container));
            this.CloseViewCommand = new DelegateCommand(() => this.CloseView(this._choosenMode));
            this.ChooseReadModeCommand = new DelegateCommand(() => {
                this.ModeChosen(PresentationMode.Text);
            });
            this.ChooseAudioModeCommand = new DelegateCommand(() => {
                this.ModeChosen(PresentationMode.Audio);
            });
            // Both repositories come from the same RealmHolder.Instance, so reads and writes share
            // one store.
            this._publicationRepository = container.Resolve<IRealmFactory>().GetRealmRepository<IPublicationRepository>(RealmHolder.Instance);
            this._publicationWriteRepository = container.Resolve<IRealmFactory>().GetRealmRepository<IPublicationWriteRepository>(RealmHolder.Instance);
            this._trashWorkflow = container.Resolve<ITrashWorkflow>();
            this._nativeNavigationService = container.Resolve<INativeNavigationService>();
            this._dialogService = container.Resolve<IDialogService>();
            this._connectivity = container.Resolve<IConnectivity>();
            this._addToShelfHandler = container.Resolve<IAddToShelfHandler>();
            this._playbackService = container.Resolve<IRalmetraPlaybackService>();
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Without this key the ids stay None and Title, Author and Model keep their initial
            // values.
            if (!parameters.ContainsKey("ChoosePresentationMode"))
            {
                return;
            }

            ChoosePresentationMode navigationalData = parameters.GetValue<ChoosePresentationMode>("ChoosePresentationMode");

            this._ebookId = navigationalData.EbookId;
            this._audiobookId = navigationalData.AudioId;

            // The ebook id is preferred: EbookId None with AudioId 42 gives 42. ValueOrFailure
            // throws if both are None.
            long publicationId = this._ebookId.Else(this._audiobookId).ValueOrFailure();
            // A publication found locally supplies title, author and the cover model. Otherwise
            // the navigation data supplies them, and the cover is built from its URL and the id.
            this.Model = this._publicationRepository.GetPublicationByRemoteId(publicationId).Match(
                publication => {
                    this.Title = publication.Title;
                    this.Author = publication.Author;
                    return IoCContainer.Instance.Resolve<ISteadyPublicationCoverModel, IPublication>(publication);
                },
                () => {
                    this.Title = navigationalData.Title.ValueOr(string.Empty);
                    this.Author = navigationalData.Author.ValueOr(string.Empty);
                    return IoCContainer.Instance.Resolve<ISteadyPublicationCoverModel, Optional.Option<string>, long>(
                        navigationalData.CoverUrl,
                        publicationId);
                });
        }

        public ISteadyPublicationCoverModel? Model
        {
            get => this._model;
            set => this.SetProperty(ref this._model, value);
        }

        public ICommand CloseViewCommand { get; }

        public string Title
        {
            get => this._title;
            set => this.SetProperty(ref this._title, value);
        }

        public string Author
        {
            get => this._author;
            set => this.SetProperty(ref this._author, value);
        }

        public ICommand ChooseReadModeCommand { get; }

        public ICommand ChooseAudioModeCommand { get; }

        public bool IsOpeningReader
        {
            get => this._isOpeningReader;
            set => this.SetProperty(ref this._isOpeningReader, value);
        }

        public bool IsOpeningPlayer
        {
            get => this._isOpeningPlayer;
            set => this.SetProperty(ref this._isOpeningPlayer, value);
        }

        public bool ActionInProgress
        {
            get => this._actionInProgress;
            set => this.SetProperty(ref this._actionInProgress, value);
        }

        /// <summary>
        /// Leaving the page releases the cover model and drops any pending purchase, so a late
        /// result no longer opens anything.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            this.Model!.Dispose();
            _buySubscription.Disposable = Disposable.Empty;
        }

        /// <summary>
        /// With withDelay the close event is published after a one-second timer and observed on the
        /// UI thread. This follows opening a viewer or player, which ModeChosen does before
        /// closing.
        /// </summary>
        private void CloseView(Optional.Option<PresentationMode> result, bool withDelay = false)
        {
            if (withDelay)
            {
                ObservableFactory.TimerOnTask(TimeSpan.FromSeconds(1))
                    .RunInTaskObserveOnUI()
                    .Subscribe(_ => UiEvents.ChoosePresentationModeViewCloseRequested.Publish(result));
            }
            else
            {
                UiEvents.ChoosePresentationModeViewCloseRequested.Publish(result);
            }
        }

        private void ModeChosen(PresentationMode userChoice)
        {
            // Further taps are ignored once a choice is being handled.
            if (this.ActionInProgress)
            {
                return;
            }

            this.ActionInProgress = true;
            // Exactly one of the two flags is true, so the view shows progress for one mode.
            this.IsOpeningReader = userChoice == PresentationMode.Text;
            this.IsOpeningPlayer = !this.IsOpeningReader;

            // The mode is stored before the lookup, so it stays saved even if the purchase later
            // fails.
            this.PersistUserChoice(userChoice);
            // Prefers the id that matches the choice and falls back to the other. Text with ebook
            // None and audio 7 gives 7. Audio with ebook 3 and audio 7 gives 7.
            var publicationId = userChoice == PresentationMode.Text ? this._ebookId.Else(this._audiobookId)
                : this._audiobookId.Else(this._ebookId);
            // A publication already stored locally opens at once. Otherwise a purchase is started
            // with that id.
            publicationId.MatchSome(
                id => {
                    this._publicationRepository.GetPublicationByRemoteId(id)
                        .Match(
                            publication => {
                                this.OpenPublication(userChoice, publication);
                            },
                            () => {
                                this.TryToBuyPublication(id, userChoice);
                            });
                });
            // The extra Else calls only matter when both ids are None, and then ValueOrFailure
            // throws.
            AnalyticsEvents.ChosenBookFormat.Publish(
                publicationId.Else(this._ebookId).Else(this._audiobookId).ValueOrFailure(),
                userChoice);
        }

        private void TryToBuyPublication(long id, PresentationMode userChoice)
        {
            // The purchase result is handled on the UI thread, and its subscription is kept so
            // that navigation or a retry can cancel it.
            this._buySubscription.Disposable = this._addToShelfHandler.BuyPublication(id)
                .RunInTaskObserveOnUI()
                .Subscribe(res => this.HandeBuyPublicationResult(res, id, userChoice));
        }

        private void HandeBuyPublicationResult(Optional.Option<System.Reactive.Unit, AddToShelfError> res, long id, PresentationMode userChoice)
        {
            // On success the publication is expected to be stored locally by now; ValueOrFailure
            // throws with the given message if it is not.
            res.Match(
                _ => {
                    var publication = this._publicationRepository
                        .GetPublicationByRemoteId(id)
                        .ValueOrFailure("publication should be present on shelf");
                    this.OpenPublication(userChoice, publication);
                },
                error => {
                    // Network loss gets its own message, while the other known errors share the
                    // load-error text. Any other enum value throws.
                    var message = error switch
                    {
                        AddToShelfError.NoNetworkConnection => StringResources.NetworkDisconnected,
                        AddToShelfError.PublicationMissing => StringResources.LoadPublicationErrorDialogContent,
                        AddToShelfError.SyncError => StringResources.LoadPublicationErrorDialogContent,
                        AddToShelfError.UnableToBuyPublication => StringResources.LoadPublicationErrorDialogContent,
                        _ => throw new ArgumentOutOfRangeException(nameof(error), error, null)
                    };

                    // Retrying starts the purchase again with the same id and choice, and
                    // declining closes the view at once with the chosen mode.
                    this.AskForRetryLoading(message, () => this.TryToBuyPublication(id, userChoice), () => this.CloseView(userChoice.Some()));
                });
        }

        /// <summary>
        /// Builds a question dialog with an empty title and hands both callbacks to the dialog
        /// service as the answers to its two actions.
        /// </summary>
        private void AskForRetryLoading(string message, Action onAllow, Action onDisallow)
        {
            IMessageDialogModel model = MessageDialogModel.Question(
            string.Empty,
            message,
            StringResources.LoadAudioErrorPositiveAction,
            StringResources.LoadAudioErrorNegativeAction);

            this._dialogService.AskQuestion(model, onAllow, onDisallow);
        }

        private void OpenPublication(PresentationMode userChoice, IPublication publication)
        {
            // When offline, the retry action calls this method again with the same arguments. The
            // connection check therefore repeats until the user declines.
            if (!this._connectivity.IsConnected)
            {
                this.AskForRetryLoading(
                    StringResources.NetworkDisconnected,
                    () => this.OpenPublication(userChoice, publication),
                    () => this.CloseView(userChoice.Some()));
                return;
            }

            // A trashed publication is restored first so that it can be opened.
            if (publication.IsTrashed)
            {
                this._trashWorkflow.RestoreFromTrash(publication.RemoteId);
            }

            // The second argument of OpenEbook is false for a real ebook and true when the text
            // view is opened from an audio publication.
            if (publication.IsEbook && userChoice == PresentationMode.Text)
            {
                this.OpenEbook(publication.LocalId, false);
                this.CloseView(userChoice.Some(), true);
                return;
            }

            // This case is reached when text was chosen but only the audiobook was found, for
            // example when the ebook id was None.
            if (publication.IsAudio && userChoice == PresentationMode.Text)
            {
                this.OpenEbook(publication.LocalId, true);
                this.CloseView(userChoice.Some(), true);
                return;
            }

            // For audio, the ebook's local id is used if that ebook is stored and not trashed;
            // otherwise the publication's own local id is used. With ebook 3 stored and audiobook
            // 7 chosen, the player gets the local id of ebook 3.
            Guid id = this._ebookId
                .FlatMap(ebookId => this._publicationRepository.GetPublicationByRemoteId(ebookId)
                    .Where(p => !p.IsTrashed)
                    .Map(p => p.LocalId))
                .ValueOr(publication.LocalId);
            this.OpenAudiobook(id);
            this.CloseView(userChoice.Some(), true);
        }

        /// <summary>
        /// Updates the mode on the stored ebook, or on the stored audiobook if no ebook is stored.
        /// When neither is stored, the mode is saved together with both ids through the write
        /// repository.
        /// </summary>
        private void PersistUserChoice(PresentationMode presentationMode)
        {
            this._ebookId
                .FlatMap(ebookId => this._publicationRepository.GetPublicationByRemoteId(ebookId))
                .Else(() => this._audiobookId
                    .FlatMap(audioId => this._publicationRepository.GetPublicationByRemoteId(audioId)))
                .Match(
                    publication => publication.UpdatePresentationMode(presentationMode),
                    () => this._publicationWriteRepository.StoreFormOfPresentation(presentationMode, this._ebookId, this._audiobookId));

            this._choosenMode = presentationMode.Some();
        }

        /// <summary>
        /// Playback is stopped and cleared before the viewer opens.
        /// </summary>
        private void OpenEbook(Guid localId, bool openEbookFromAudio)
        {
            this._playbackService.StopAndClear();
            this._nativeNavigationService.NavigateToViewer(localId, false, false, true, openEbookFromAudio, false);
        }
        /// <summary>
        /// Playback is stopped and cleared before the player opens for the given local id.
        /// </summary>
        private void OpenAudiobook(Guid localId)
        {
            this._playbackService.StopAndClear();
            this._nativeNavigationService.NavigateToPlayer(localId, false, true, false, false);
        }
    }
}
