/*
 * Declares a view model that extends RxViewModel and implements ISettingsViewModel, with no fields
 * or members of its own.
 */
using Android.Content;

using ReactiveUI;

using Ralmetra.Core.Utils;
using Ralmetra.Reader.Db;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Mobile.UI.ViewModel;
using Ralmetra.Mobile.Localization;
using Ralmetra.Model.Catalogue;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Core.Epub;
using Android.App;
using Ralmetra.Core.Comm;
using Ralmetra.Reader.Model;
using Ralmetra.Mobile.AudioPlayer;
using Newtonsoft.Json;
using Ralmetra.Reader.Db.Documents;


namespace Ralmetra.Model.Settings
{
    public class SettingsViewModel : RxViewModel, ISettingsViewModel
    {
        /// <summary>
        /// The Context argument is neither stored nor used, so an instance holds no state beyond
        /// what RxViewModel provides.
        /// </summary>
        public SettingsViewModel(Context context) {

        }
    }
}
