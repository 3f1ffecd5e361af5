using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Core.Api3.Shelf.Personalization;
using Ralmetra.Core.Utils;
using Ralmetra.Core.Utils.Encryption;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.Domain.Service.Logging;
using Ralmetra.Mobile.Sync.Events.Base;
using Ralmetra.Mobile.Sync.Events.EventArgs.Client;
using Ralmetra.Mobile.Sync.Events.EventArgs.Server;
using Ralmetra.Shelf.Connection;
using Ralmetra.Shelf.Login;
using Ralmetra.Shelf.Task;
using Ralmetra.Utils;
using Ralmetra.Utils.Extensions;
using Ralmetra.Utils.Reader;
using Ralmetra.Utils.Translation;
using Ralmetra.Utils.Translation.Shelf;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Mopups.Pages;
using Mopups.Services;
using Prism.Events;
using KeySource = Ralmetra.Core.Utils.Encryption.KeySource;
using LoginPage = Ralmetra.Shelf.Login.LoginPage;

namespace Ralmetra.Shelf;

/// <summary>
/// A view that represents a bookshelf for managing and displaying books within the application.
/// </summary>
/// <remarks>
/// This class encapsulates the functionality required for a user interface
/// responsible for presenting and interacting with a collection of book items.
/// </remarks>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class BookshelfView : ContentView, IBookshelfOnBoardingTarget, System.IDisposable
{
}
