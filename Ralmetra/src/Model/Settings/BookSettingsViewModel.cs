/*
 * Declares a view model that extends RxViewModel and implements IBookSettingsViewModel, adding no
 * members beyond a constructor that takes an Android Context and does nothing with it.
 */
using System.Reactive;

using Android.Content;

using ReactiveUI;

using Ralmetra.Reader.Db;
using Ralmetra.Reader.Model;
using Ralmetra.Mobile.UI.ViewModel;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Core.Epub;
using Ralmetra.Core.Utils.Diag;
using Newtonsoft.Json;
using Ralmetra.Mobile.AudioPlayer;
using Ralmetra.Mobile.Localization;


namespace Ralmetra.Model.Settings
{
    public class BookSettingsViewModel : RxViewModel, IBookSettingsViewModel
    {
        public BookSettingsViewModel(Context context) {

        }
    }
}
