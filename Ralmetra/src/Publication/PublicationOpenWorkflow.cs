using System;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Dialogs;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Samples.Models;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.UI;

namespace Ralmetra.Publication
{
    /// <summary>
    /// The app's open workflow: the reader and the player are opened through the platform's native
    /// navigation (as the choose-presentation page and the external EPUB handler open them), and an
    /// error is shown in the app's message dialog.
    /// </summary>
    public class PublicationOpenWorkflow : OpenWorkflow
    {
        private readonly IContainer _container;

        public PublicationOpenWorkflow(IContainer container) : base(container)
        {
            _container = container;
        }

        protected override void ShowError(string title, string msg) =>
            _container.Resolve<IRalmetraDialogService>()
                .ShowMessage(MessageDialogModel.Error(title, msg, StringResources.Ok))
                .RunInUIObserveOnUI()
                .Subscribe(_ => { }, e => this.LogError(nameof(ShowError), e));

        protected override void NavigateToReader(IEbook ebook) =>
            _container.Resolve<INativeNavigationService>().NavigateToViewer(ebook.LocalId);

        protected override void NavigateToReader(ISample sample) =>
            _container.Resolve<INativeNavigationService>().NavigateToViewer(sample.LocalId, isSample: true);

        protected override void NavigateToPlayer(IPublication publication) =>
            _container.Resolve<INativeNavigationService>().NavigateToPlayer(publication.LocalId);
    }
}
