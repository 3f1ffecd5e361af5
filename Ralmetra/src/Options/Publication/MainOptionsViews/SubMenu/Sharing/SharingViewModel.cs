using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Ralmetra.Catalogue;
using Ralmetra.Controls.Effects;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Ralmetra.Sharing;
using Ralmetra.Shelf.Publication;
using Optional;
using Prism.Commands;
using Prism.Mvvm;
using static Ralmetra.Events.Options.PublicationOptionEvents;

namespace Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Sharing;

/// <summary>
/// The sharing sub-menu of a title: the share targets the device has (WhatsApp, Instagram and
/// Facebook stories, a text message), copying the title's catalogue link, and more (the system's
/// choice of apps). A story is the title's story picture with the link; the others carry the
/// title, its author and the link. Once shared, the flow moves on to the next sub-menu.
/// </summary>
public class SharingViewModel : BindableBase, ISharingViewModel
{
    private readonly IContainer _container;
    private readonly IPublicationModel _model;
    private readonly ISubMenuFlow _subMenuFlow;
    private readonly IShareService _shareService;
    private readonly SerialDisposable _story = new SerialDisposable();
    private IEnumerable<IShareOption> _options;

    public SharingViewModel(IContainer container, IPublicationModel model, ISubMenuFlow subMenuFlow)
    {
        _container = container ?? throw new ArgumentNullException(nameof(container));
        _model = model ?? throw new ArgumentNullException(nameof(model));
        _subMenuFlow = subMenuFlow ?? throw new ArgumentNullException(nameof(subMenuFlow));
        _shareService = container.Resolve<IShareService>();
        OptionSelectedCommand = new DelegateCommand<IShareOption>(option => option.Command.Execute(null));
        CloseCommand = new DelegateCommand(PublicationOptionsCloseRequest.Publish);
        _options = BuildOptions();
    }

    public PublicationSubMenuKind Kind => PublicationSubMenuKind.Share;

    public ICommand OptionSelectedCommand { get; }

    public IEnumerable<IShareOption> Options
    {
        get => _options;
        private set => SetProperty(ref _options, value);
    }

    public ICommand CloseCommand { get; }

    private IEnumerable<IShareOption> BuildOptions()
    {
        var options = OptionsOnDevice().ToList();
        options.Last().IsLast = true;
        return options;
    }

    private IEnumerable<IShareOption> OptionsOnDevice()
    {
        if (_shareService.CanShareToWhatsApp())
        {
            yield return Option(ShareOptionKind.WhatsApp, "WhatsApp", "share_whatsapp.png", () => Shared(() => _shareService.ShareToWhatsApp(ShareText)), UiId.ShareByWhatsApp);
        }

        if (_shareService.CanShareToInstagramStories())
        {
            yield return Option(ShareOptionKind.InstagramStories, "Instagram", "share_instagram.png", () => ShareStory(_shareService.ShareInstagramStory), UiId.ShareByInstagram);
        }

        if (_shareService.CanShareToFacebookStories())
        {
            yield return Option(ShareOptionKind.FacebookStories, "Facebook", "share_facebook.png", () => ShareStory(_shareService.ShareFacebookStory), UiId.ShareByFacebook);
        }

        if (_shareService.CanSendMessage())
        {
            yield return Option(ShareOptionKind.Message, "Message", "share_message.png", () => Shared(() => _shareService.SendMessage(ShareText)), UiId.ShareByMessage);
        }

        yield return Option(ShareOptionKind.CopyLink, "Copy link", "share_link.png", () => Shared(() => _container.Resolve<IClipboardService>().StoreText(ShareUrl)), UiId.ShareByLink);
        yield return Option(ShareOptionKind.More, "More", "share_more.png", () => Shared(() => _shareService.ShareMessage(ShareText)), UiId.ShareMoreOptions);
    }

    private static IShareOption Option(ShareOptionKind kind, string title, string icon, Action action, UiId automationId) =>
        new ShareOption(kind, title, icon, new DelegateCommand(action), automationId);

    /// <summary>
    /// The title's page in the catalogue (the audiobook's or the e-book's).
    /// </summary>
    private string ShareUrl
    {
        get
        {
            var publication = _model.Publication;
            var remoteIds = publication.IsAudio
                ? (Optional.Option.None<long>(), publication.RemoteId.Some())
                : (publication.RemoteId.Some(), Optional.Option.None<long>());
            var catalogueAddress = _container.Resolve<ISettingsReader>().GetSettings((IAppConfig config) => config.CatalogueAddress);
            return $"https://{catalogueAddress}/{UniversalAddressType.Catalogue.ToUriPart()}{CatalogueRedirect.BookPage(remoteIds).GetUrlParams()}";
        }
    }

    private string ShareText
    {
        get
        {
            var request = ShareRequest.Create(_model);
            var heading = request.Author.Match(author => $"{request.Title} - {author}", () => request.Title);
            return $"{heading} {ShareUrl}";
        }
    }

    /// <summary>
    /// The story picture is made first; a title whose picture cannot be made is not shared.
    /// </summary>
    private void ShareStory(Action<string, string> share)
    {
        var url = ShareUrl;
        _story.Disposable = _shareService.PrepareStory(ShareRequest.Create(_model))
            .ObserveOnUI()
            .Subscribe(story => story.Match(
                    path => Shared(() => share(path, url)),
                    () => this.LogWarning($"{nameof(ShareStory)} no story picture for {_model.Publication.RemoteId}")),
                error => this.LogWarning(nameof(ShareStory), error));
    }

    private void Shared(Action share)
    {
        share();
        _subMenuFlow.NextSubMenu(Kind);
    }

    /// <summary>
    /// Shown again, the targets follow the apps now on the device.
    /// </summary>
    public void OnAppear() => Options = BuildOptions();

    /// <summary>
    /// A story still being made is dropped when the sub-menu is left.
    /// </summary>
    public void OnDisappear() => _story.Disposable = Disposable.Empty;

    public void Dispose() => _story.Dispose();
}
